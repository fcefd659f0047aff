using Google.Cloud.Firestore;
using Zentevio.Core.Models;
using Zentevio.Core.Stores;
using Zentevio.Core.ViewModels.Shell;

namespace Zentevio.Tests.Support;

/// <summary>Seeds group g1 with the signed-in user as a member and opens it as the shell does.</summary>
public static class OpenGroup
{
    public static async Task<GroupSessionStore> OpenGroupAsync(this TestApp app, string uid, Member me, Group? group = null)
    {
        me.UserId = uid;
        await app.Db.Document("groups/g1").SetAsync(group ?? new Group { Name = "FC Test" });
        await app.Db.Document($"groups/g1/members/{uid}").SetAsync(me);
        var shell = app.Get<ShellViewModel>();
        shell.Initialize(new Group { Id = "g1" });
        await TestApp.Until(() => shell.Session.Group is not null && shell.Session.Members.Any(m => m.Uid == uid));
        return shell.Session;
    }

    /// <summary>Writes a document under groups/g1, as another client or the server would.</summary>
    public static Task Seed(this TestApp app, string path, object value) =>
        app.Db.Document($"groups/g1/{path}").SetAsync(value);

    public static Timestamp InDays(double days) => Timestamp.FromDateTime(DateTime.UtcNow.AddDays(days));
}
