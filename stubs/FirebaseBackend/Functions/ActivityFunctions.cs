// Stands in for the project's Cloud Functions: activities.
using System.Text.Json;
using Zentevio.Core.Models;

namespace FirebaseBackend.Functions;

public static class ActivityFunctions
{
    public static void Map(FunctionTable table) => table.Add("approveActivity", ApproveActivityAsync);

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
