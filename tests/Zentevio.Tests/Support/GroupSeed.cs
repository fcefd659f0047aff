using Zentevio.Core.Models;
using Zentevio.Core.Stores;
using Zentevio.Core.ViewModels.Shell;

namespace Zentevio.Tests.Support;

/// <summary>Seeds group g1 and its members, and opens it as the shell does.</summary>
public static class GroupSeed
{
    public const string GroupId = "g1";

    /// <summary>Writes a member document of g1 under the given id (the user's uid for a user).</summary>
    public static Task AddMemberAsync(this TestApp app, string uid, Member member)
    {
        member.UserId = member.IsDependent ? string.Empty : uid;
        return app.Db.Document($"groups/{GroupId}/members/{uid}").SetAsync(member);
    }

    /// <summary>Makes the signed-in user a member of g1, opens it and waits until the session has the group and its members.</summary>
    public static async Task<GroupSessionStore> OpenGroupAsync(this TestApp app, Member me, int memberCount = 1)
    {
        var uid = app.Auth.CurrentUser!.Uid;
        await app.Db.Document($"groups/{GroupId}").SetAsync(new Group { Name = "FC Test" });
        await app.AddMemberAsync(uid, me);
        var shell = app.Get<ShellViewModel>();
        shell.Initialize(new Group { Id = GroupId });
        await TestApp.Until(() => shell.Session.Group is not null && shell.Session.Members.Count >= memberCount
            && shell.Session.Members.Any(m => m.Uid == uid));
        return shell.Session;
    }
}
