/*
 * Drives the shell's sidebar header through changes to the group and the membership, checking that
 * it joins the group's subtype or category with the member's role in Danish.
 */
using System.Globalization;
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Shell;
using Zentevio.Tests.Support;

namespace Zentevio.Tests.Jobs;

public class ShellTests
{
    [Fact]
    public async Task The_sidebar_header_shows_the_subtype_or_category_and_the_members_role()
    {
        // Pinned to Danish because every header text asserted here is Danish.
        CultureInfo.CurrentCulture = new CultureInfo("da-DK");
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        var session = await app.OpenGroupAsync(uid, new Member { Name = "Anna", Title = "treasurer" }, new Group { Name = "FC Test", Subtype = "Fodbold" });
        var shell = app.Get<ShellViewModel>();
        Assert.Equal("Fodbold · Kasserer", shell.RoleTitle);

        // The replaced group has no subtype, so the header shows the category instead; the member
        // then becomes an admin titled coach, and the admin role wins over the title.
        await app.Db.Document("groups/g1").SetAsync(new Group { Name = "FC Test", Category = GroupCategory.sportsClub });
        await app.Seed($"members/{uid}", new Member { Name = "Anna", UserId = uid, Title = "coach", IsAdmin = true });
        await TestApp.Until(() => shell.RoleTitle == "Sportsklub · Admin");
        // With neither a title nor the admin flag, the role reads as a plain member.
        await app.Seed($"members/{uid}", new Member { Name = "Anna", UserId = uid });
        await TestApp.Until(() => shell.RoleTitle == "Sportsklub · Medlem");
    }
}
