// Stands in for the project's Cloud Functions: activities.
using System.Text.Json;
using Google.Cloud.Firestore;
using Grpc.Core;
using Zentevio.Core.Models;

namespace FirebaseBackend.Functions;

public static class ActivityFunctions
{
    public static void Map(FunctionTable table) => table.Add("approveActivity", ApproveActivityAsync);

    /// <summary>
    /// The trigger on duty sign-ups (…/duties/{dutyId}/signups/{uid}): after every sign-up and cancellation
    /// the duty's signupCount is the number of documents in its signups collection. Runs until stopped.
    /// </summary>
    public static FirestoreChangeListener CountDutySignups(FirestoreDb db)
    {
        var duties = new Dictionary<string, DocumentReference>();
        return db.CollectionGroup("signups").Listen(signups =>
        {
            var counts = new Dictionary<string, int>();
            foreach (var signup in signups)
            {
                if (signup.Reference.Parent.Parent is { Parent.Id: "duties" } duty)
                {
                    duties[duty.Path] = duty;
                    counts[duty.Path] = counts.GetValueOrDefault(duty.Path) + 1;
                }
            }
            foreach (var (path, duty) in duties.ToList())
            {
                try
                {
                    duty.UpdateAsync("signupCount", counts.GetValueOrDefault(path)).GetAwaiter().GetResult();
                }
                catch (RpcException error) when (error.StatusCode == StatusCode.NotFound)
                {
                    // The duty is deleted; it keeps no count.
                    duties.Remove(path);
                }
            }
        });
    }

    /// <summary>
    /// Publishes a pending activity: approvalStatus approved, approvedBy, approvedAt. Only a moderator of the
    /// activity's team (or of the club, for a club activity) may.
    /// </summary>
    private static async Task<object?> ApproveActivityAsync(CallContext context, JsonElement data)
    {
        var groupId = data.String("groupId");
        var path = $"groups/{groupId}/activities/{data.String("activityId")}";
        var activity = await context.RequireAsync<Activity>(path, "Aktiviteten findes ikke.");
        await context.RequireModeratorAsync(groupId, activity.TeamId, "godkende denne aktivitet");
        await context.Db.Document(path).UpdateAsync(new Dictionary<string, object>
        {
            ["approvalStatus"] = ActivityApprovalStatus.approved,
            ["approvedBy"] = context.Uid,
            ["approvedAt"] = CallContext.Now,
        });
        return null;
    }
}
