// Stands in for the project's Cloud Functions: children (dependents) and their guardians.
using System.Text.Json;
using Google.Cloud.Firestore;
using Zentevio.Core.Models;

namespace FirebaseBackend.Functions;

/// <summary>
/// A child lives once in the top-level dependents collection (guardianUserIds) and has a member document in
/// each group it is enrolled in, whose id is the child's id, so enrolling twice finds the first.
/// </summary>
public static class MemberFunctions
{
    public static void Map(FunctionTable table)
    {
        table.Add("addDependentToGroup", AddDependentToGroupAsync);
        table.Add("removeGuardian", RemoveGuardianAsync);
    }

    /// <summary>
    /// Any member may enrol a child: a new one with the caller as its guardian, or one of the caller's
    /// existing children (existingDependentId). Returns the child's id.
    /// </summary>
    private static async Task<object?> AddDependentToGroupAsync(CallContext context, JsonElement data)
    {
        var groupId = data.String("groupId");
        await context.RequireMemberAsync(groupId);
        Dependent child;
        if (data.OptionalString("existingDependentId") is { } existingId)
        {
            child = await context.RequireAsync<Dependent>($"dependents/{existingId}", "Barnet findes ikke.");
            if (!child.GuardianUserIds.Contains(context.Uid))
            {
                throw CallableException.Denied("tilføje dette barn");
            }
        }
        else
        {
            child = new Dependent
            {
                Name = data.OptionalString("name") ?? throw CallableException.Invalid("Skriv barnets navn."),
                BirthDate = data.Field("birthDateMillis") is { ValueKind: JsonValueKind.Number }
                    ? Timestamp.FromDateTimeOffset(DateTimeOffset.FromUnixTimeMilliseconds(data.Long("birthDateMillis")))
                    : null,
                GuardianUserIds = [context.Uid],
                CreatedAt = CallContext.Now,
            };
            child.Id = (await context.Db.Collection("dependents").AddAsync(child)).Id;
        }

        var member = context.Db.Document($"groups/{groupId}/members/{child.Id}");
        if ((await member.GetSnapshotAsync()).Exists)
        {
            throw new CallableException("ALREADY_EXISTS", $"{child.Name} er allerede med i gruppen.");
        }
        await member.SetAsync(new Member
        {
            Name = child.Name,
            AvatarUrl = child.AvatarUrl,
            JoinedAt = CallContext.Now,
            DependentId = child.Id,
            GuardianUserIds = child.GuardianUserIds,
            LinkedUserId = child.LinkedUserId,
        });
        return new { success = true, dependentId = child.Id };
    }

    /// <summary>
    /// Takes the guardian off the child and off its member document in every group. A guardian of the child
    /// or a moderator of the group may.
    /// </summary>
    private static async Task<object?> RemoveGuardianAsync(CallContext context, JsonElement data)
    {
        var groupId = data.String("groupId");
        var dependentId = data.String("dependentId");
        var guardianId = data.String("guardianUserId");
        var caller = await context.RequireMemberAsync(groupId);
        var child = await context.RequireAsync<Dependent>($"dependents/{dependentId}", "Barnet findes ikke.");
        var inGroup = (await context.Db.Document($"groups/{groupId}/members/{dependentId}").GetSnapshotAsync()).Exists;
        if (!child.GuardianUserIds.Contains(context.Uid) && !(caller.IsModerator && inGroup))
        {
            throw CallableException.Denied("fjerne en forælder fra dette barn");
        }
        if (!child.GuardianUserIds.Contains(guardianId))
        {
            throw CallableException.NotFound("Personen er ikke forælder til barnet.");
        }

        var guardians = child.GuardianUserIds.Where(id => id != guardianId).ToList();
        await context.Db.Document($"dependents/{dependentId}").UpdateAsync("guardianUserIds", guardians);
        foreach (var group in await context.Db.Collection("groups").GetSnapshotAsync())
        {
            var member = context.Db.Document($"groups/{group.Id}/members/{dependentId}");
            if ((await member.GetSnapshotAsync()).Exists)
            {
                await member.UpdateAsync("guardianUserIds", guardians);
            }
        }
        return new { };
    }
}
