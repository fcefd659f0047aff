// Stands in for the project's Cloud Functions: creating a group and joining one with its invite code.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Google.Cloud.Firestore;
using Zentevio.Core.Functions;
using Zentevio.Core.Models;

namespace FirebaseBackend.Functions;

public static class OnboardingFunctions
{
    /// <summary>Invite codes leave out 0/O and 1/I, which are easily mistaken for each other.</summary>
    private const string CodeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    public static void Map(FunctionTable table)
    {
        table.Add("createGroup", CreateGroupAsync);
        table.Add("previewGroupInvite", PreviewGroupInviteAsync);
        table.Add("joinGroupWithInviteCode", JoinGroupWithInviteCodeAsync);
    }

    /// <summary>
    /// Creates groups/{gid} with a unique invite code, the caller's member document as admin (named as in
    /// users/{uid}) and sets users/{uid}.activeGroupId. The group's id comes from the caller and the creation
    /// token, so a repeated call with the same token answers with the group already made.
    /// </summary>
    private static async Task<object?> CreateGroupAsync(CallContext context, JsonElement data)
    {
        var name = data.OptionalString("name") ?? throw CallableException.Invalid("Giv gruppen et navn.");
        if (!Enum.TryParse<GroupCategory>(data.OptionalString("category"), out var category) || !Enum.IsDefined(category))
        {
            throw CallableException.Invalid("Vælg en gyldig gruppetype.");
        }
        var token = data.String("creationToken");
        var groupId = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes($"{context.Uid}/{token}")))[..20];

        var existing = await context.GetAsync<Group>($"groups/{groupId}");
        if (existing != null)
        {
            return new CreateGroupResponse(groupId, existing.InviteCode);
        }

        string inviteCode;
        do
        {
            inviteCode = RandomNumberGenerator.GetString(CodeLetters, 6);
        }
        while (await FindByInviteCodeAsync(context, inviteCode) != null);

        var user = await context.GetAsync<AppUser>($"users/{context.Uid}");
        await context.Db.Document($"groups/{groupId}").SetAsync(new Dictionary<string, object?>
        {
            ["name"] = name,
            ["category"] = category,
            ["subtype"] = data.OptionalString("subtype") ?? string.Empty,
            ["isAdultsOnly"] = data.Field("isAdultsOnly") is not null && data.Bool("isAdultsOnly"),
            ["inviteCode"] = inviteCode,
            ["createdBy"] = context.Uid,
            ["createdAt"] = CallContext.Now,
        });
        await AddMemberAsync(context, groupId, user?.Name ?? context.Name ?? string.Empty, user?.AvatarUrl, isAdmin: true);
        return new CreateGroupResponse(groupId, inviteCode);
    }

    /// <summary>The group behind an invite code, for the join screen to show before joining.</summary>
    private static async Task<object?> PreviewGroupInviteAsync(CallContext context, JsonElement data)
    {
        var group = await RequireByInviteCodeAsync(context, data);
        return new PreviewGroupInviteResponse(new PreviewGroupInviteGroup(
            group.Id, group.Name, group.Category.ToString(), group.Subtype, group.AccentColorHex, group.LogoUrl ?? string.Empty));
    }

    /// <summary>
    /// Makes the caller a member of the group behind the code (named and pictured as sent) and sets their
    /// activeGroupId. A caller who is already a member keeps the membership as it is.
    /// </summary>
    private static async Task<object?> JoinGroupWithInviteCodeAsync(CallContext context, JsonElement data)
    {
        var group = await RequireByInviteCodeAsync(context, data);
        if (await context.GetAsync<Member>($"groups/{group.Id}/members/{context.Uid}") == null)
        {
            await AddMemberAsync(context, group.Id, data.String("userName"), data.OptionalString("userAvatarURL"), isAdmin: false);
        }
        else
        {
            await SetActiveGroupAsync(context, group.Id);
        }
        return new JoinGroupWithInviteCodeResponse(group.Id);
    }

    /// <summary>The member document's id is the user's uid; the group becomes the user's active group.</summary>
    private static async Task AddMemberAsync(CallContext context, string groupId, string name, string? avatarUrl, bool isAdmin)
    {
        await context.Db.Document($"groups/{groupId}/members/{context.Uid}").SetAsync(new Dictionary<string, object?>
        {
            ["name"] = name,
            ["userId"] = context.Uid,
            ["avatarURL"] = avatarUrl,
            ["isAdmin"] = isAdmin,
            ["joinedAt"] = CallContext.Now,
        });
        await SetActiveGroupAsync(context, groupId);
    }

    private static Task SetActiveGroupAsync(CallContext context, string groupId) =>
        context.Db.Document($"users/{context.Uid}").SetAsync(
            new Dictionary<string, object> { ["activeGroupId"] = groupId }, SetOptions.MergeAll);

    private static async Task<Group> RequireByInviteCodeAsync(CallContext context, JsonElement data) =>
        await FindByInviteCodeAsync(context, (data.OptionalString("inviteCode") ?? string.Empty).ToUpperInvariant())
        ?? throw CallableException.NotFound("Invitationskoden er ikke gyldig. Tjek koden og prøv igen.");

    private static async Task<Group?> FindByInviteCodeAsync(CallContext context, string inviteCode) =>
        inviteCode.Length == 0
            ? null
            : (await context.Db.Collection("groups").WhereEqualTo("inviteCode", inviteCode).GetSnapshotAsync())
                .Documents.Select(d => d.ConvertTo<Group>()).FirstOrDefault();
}
