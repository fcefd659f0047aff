/*
 * Seeds three teams, plus a child and another member on one of them, and gives that team a fine
 * box with a balance, an entry and fines. On a UI-thread context it then checks what a guardian
 * sees in the team fund view model: which teams are offered, the chosen team's config, entries and
 * own fines, and how the amounts are formatted.
 */
using System.Globalization;
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.TeamFund;
using Zentevio.Tests.Support;
using static Zentevio.Tests.Support.OpenGroup;

namespace Zentevio.Tests.Jobs;

public class TeamFundTests
{
    /// <summary>
    /// Gives a member one membership on the given team, with no role set.
    /// </summary>
    private static List<TeamMembership> On(string teamId) => [new TeamMembership { TeamId = teamId }];

    [Fact]
    public async Task A_guardian_sees_own_and_childrens_teams_and_the_chosen_teams_box_entries_and_own_fines()
    {
        CultureInfo.CurrentCulture = new CultureInfo("da-DK");
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        await app.Seed("teams/t1", new Team { Name = "U10" });
        await app.Seed("teams/t2", new Team { Name = "U12" });
        await app.Seed("teams/t3", new Team { Name = "U14" });
        // Karl lists the signed-in user as guardian and is on t2, so U12 is offered although Anna
        // is only on t1; nobody is on t3, so U14 is left out.
        await app.Seed("members/kid", new Member { Name = "Karl", GuardianUserIds = [uid], TeamMemberships = On("t2") });
        await app.Seed("members/ole", new Member { Name = "Ole", TeamMemberships = On("t2") });
        await app.Seed("teams/t2/fineBox/config", new TeamFundConfig { Enabled = true, BalanceMinor = 123450, KeeperName = "Ole" });
        await app.Seed("teams/t2/fineBoxEntries/e1", new TeamFundEntry { Note = "Indbetaling", AmountMinor = 5000 });
        // Only f1 is expected in the list, because f2 belongs to another member and f3 is
        // cancelled.
        await app.Seed("teams/t2/fineBoxFines/f1", new TeamFine { MemberId = "kid", Reason = "For sent", AmountMinor = 2500, Status = "unpaid" });
        await app.Seed("teams/t2/fineBoxFines/f2", new TeamFine { MemberId = "ole", Status = "unpaid" });
        await app.Seed("teams/t2/fineBoxFines/f3", new TeamFine { MemberId = "kid", Status = "cancelled" });
        var session = await app.OpenGroupAsync(uid, new Member { Name = "Anna", TeamMemberships = On("t1") });
        await TestApp.Until(() => session.Teams.Count == 3 && session.Members.Count == 3);

        // The body runs on UiThread, so the listener updates the view model posts are applied one
        // at a time on that context.
        await UiThread.RunAsync(async () =>
        {
            using var fund = app.Get<TeamFundViewModel>();
            fund.RefreshTeams();
            Assert.Equal(["U10", "U12"], fund.AccessibleTeams.Select(t => t.Name));
            // The first accessible team, t1, is selected at the start; it has no fine-box config,
            // so Config stays null once loading ends.
            Assert.Equal("t1", fund.SelectedTeam!.Id);
            await TestApp.Until(() => fund.HasLoadedConfig);
            Assert.Null(fund.Config);

            fund.SelectedTeam = fund.AccessibleTeams[1];
            await TestApp.Until(() => fund.Config is not null && fund.Entries.Count == 1 && fund.Fines.Count == 1);
            // Amounts are stored in minor units: 123450 shows as 1.234,50 kr. and 5000 as 50,00
            // kr. in the Danish culture.
            Assert.Equal(("1.234,50 kr.", "Ole"), (TeamFundFormatting.Money(fund.Config!.BalanceMinor), fund.Config.KeeperName));
            Assert.Equal(("Indbetaling", "50,00 kr."), (fund.Entries[0].Note, fund.Entries[0].AmountDisplay));
            fund.SelectedFine = fund.Fines.Single();
            Assert.Equal(("f1", "25,00 kr.", "Ikke betalt"), (fund.SelectedFine.Id, fund.SelectedFine.AmountDisplay, fund.SelectedFine.StatusDisplay));
            // On this unpaid fine of the guardian's child, claiming is allowed and confirming is
            // not.
            Assert.True(fund.MayClaimSelected);
            Assert.False(fund.MayConfirmSelected);
        });
    }
}
