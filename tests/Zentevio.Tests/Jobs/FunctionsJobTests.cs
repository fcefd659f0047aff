/*
 * Runs jobs whose commands call functions, each on an app from TestApp.WithBackendAsync, checking
 * the outcome in the database or in view model state: a profile save, approving an activity, the
 * whole team fund lifecycle across a keeper and a player, a refused call, and card payments for a
 * fee and a shop order. OpenGroupAsync is the shared setup, also used by the administration tests.
 */
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Activities;
using Zentevio.Core.ViewModels.Finance;
using Zentevio.Core.ViewModels.Profile;
using Zentevio.Core.ViewModels.Shell;
using Zentevio.Core.ViewModels.Shop;
using Zentevio.Core.ViewModels.TeamFund;
using Zentevio.Tests.Support;

namespace Zentevio.Tests.Jobs;

/// <summary>Jobs that go through the project's Cloud Functions, here the backend stand-in.</summary>
public class FunctionsJobTests
{
    /// <summary>Seeds group g1 (plan klub, team t1) with the signed-in user as a member and opens it in the shell.</summary>
    internal static async Task<string> OpenGroupAsync(TestApp app, string email, Member member)
    {
        // The closing wait on Teams lets callers rely on t1 being loaded before they act.
        var uid = await app.SignUpAsync(email);
        await app.Seed("teams/t1", new Team { Name = "U12" });
        var session = await app.OpenGroupAsync(uid, member, new Group { Name = "FC Test", Plan = GroupPlan.klub });
        await TestApp.Until(() => session.Teams.Count == 1);
        return uid;
    }

    [Fact]
    public async Task Saving_the_profile_writes_the_users_document()
    {
        using var app = await TestApp.WithBackendAsync();
        var uid = await app.SignUpAsync("anna@example.dk");
        var profile = app.Get<ProfileViewModel>();
        (profile.Name, profile.Nickname, profile.PhoneNumber) = (" Anna Holm ", "Annie", "12 34 56 78");
        // The name's surrounding spaces are trimmed on save, and the email comes from the sign-up,
        // not the form.
        await profile.SaveCommand.ExecuteAsync(null);

        Assert.Null(profile.ErrorMessage);
        var user = (await app.Db.Document($"users/{uid}").GetSnapshotAsync()).ConvertTo<AppUser>();
        Assert.Equal(("Anna Holm", "Annie", "12 34 56 78", "anna@example.dk"), (user.Name, user.Nickname, user.PhoneNumber, user.Email));
        Assert.NotEqual(default, user.CreatedAt);
    }

    [Fact]
    public async Task A_moderator_approves_a_pending_activity()
    {
        using var app = await TestApp.WithBackendAsync();
        var uid = await OpenGroupAsync(app, "leder@example.dk", new Member { Name = "Lea", Title = "leader" });
        await app.Db.Document("groups/g1/activities/a1").SetAsync(new Activity { Title = "Træning", ApprovalStatus = ActivityApprovalStatus.pending });
        var activities = app.Get<ActivitiesViewModel>();
        await TestApp.Until(() => activities.VisibleActivities.Count == 1);
        // The approve command takes no parameter and works on SelectedActivity.
        activities.SelectedActivity = activities.VisibleActivities[0];

        await activities.ApproveActivityCommand.ExecuteAsync(null);
        Assert.Null(activities.ErrorMessage);
        // Approval reaches the session with IsPendingApproval off and ApprovedBy set to the
        // moderator's uid.
        await TestApp.Until(() => app.Get<ShellViewModel>().Session.Activities.Single() is { IsPendingApproval: false, ApprovedBy: var by } && by == uid);
    }

    [Fact]
    public async Task The_team_fund_follows_setup_settings_fines_withdrawals_claims_confirmations_and_cancellations()
    {
        using var app = await TestApp.WithBackendAsync();
        using var player = new TestApp(app);
        await UiThread.RunAsync(async () =>
        {
            await OpenGroupAsync(app, "kasserer@example.dk", new Member { Name = "Karen", IsAdmin = true });
            var playerUid = await OpenGroupAsync(player, "pia@example.dk",
                new Member { Name = "Pia", TeamMemberships = [new TeamMembership { TeamId = "t1" }] });
            var keeper = app.Get<TeamFundViewModel>();
            keeper.RefreshTeams();
            // Karen keeps the fund as admin; Pia's membership of t1 makes her the one team member
            // listed.
            await TestApp.Until(() => keeper.HasLoadedConfig && keeper.TeamMembers.Count == 1);

            // Amounts are minor units: 10_000 starts the balance, then fines of 2_500 and 1_000
            // and a withdrawal of 3_000.
            await keeper.SetupAsync(false, 10_000, " ", "Karen");
            await keeper.UpdateSettingsAsync(true, "4242", "Karen");
            await keeper.CreateFineAsync(playerUid, "For sent", 2_500);
            await keeper.CreateFineAsync(playerUid, "Glemt tøj", 1_000);
            await keeper.RecordEntryAsync("withdrawal", "Bolde", 3_000);

            var own = player.Get<TeamFundViewModel>();
            own.RefreshTeams();
            await TestApp.Until(() => own.Fines.Count == 2);
            var late = own.Fines.Single(f => f.Reason == "For sent");
            // Pia claims the late fine; the keeper sees it as paymentClaimed before confirming it.
            await own.ClaimPaidAsync(late.Id);
            await TestApp.Until(() => keeper.Fines.Any(f => f is { Reason: "For sent", Status: "paymentClaimed" }));
            await keeper.ConfirmPaidAsync(late.Id);
            // Cancelling the clothes fine removes it from the list, leaving nothing outstanding.
            await keeper.CancelFineAsync(keeper.Fines.Single(f => f.Reason == "Glemt tøj").Id);

            // Entries are the opening 10_000, the withdrawal of -3_000 and the confirmed 2_500, so
            // balance and entry sum are both 9_500, and TotalPaidMinor counts only the confirmed
            // fine.
            await TestApp.Until(() => keeper.Fines.Count == 1 && keeper.Config?.OutstandingMinor == 0 && keeper.Entries.Count == 3);
            Assert.Equal((true, 9_500, 2_500, "4242", "Karen"),
                (keeper.Config!.Enabled, keeper.Config.BalanceMinor, keeper.Config.TotalPaidMinor, keeper.Config.MobilePayBoxId, keeper.Config.KeeperName));
            Assert.Equal(("Pia", "paid"), (keeper.Fines[0].MemberName, keeper.Fines[0].Status));
            Assert.Equal(9_500, keeper.Entries.Sum(e => e.AmountMinor));
            Assert.Null(keeper.ErrorMessage);
        });
    }

    [Fact]
    public async Task A_refusing_function_puts_its_message_into_the_error_message()
    {
        using var app = await TestApp.WithBackendAsync();
        // Pia only belongs to t1 with no role, so the function refuses her fine.
        var uid = await OpenGroupAsync(app, "pia@example.dk", new Member { Name = "Pia", TeamId = "t1" });
        var fund = app.Get<TeamFundViewModel>();
        fund.RefreshTeams();

        // The view model both rethrows the refusal and keeps its message in ErrorMessage.
        await Assert.ThrowsAsync<FunctionsCallException>(() => fund.CreateFineAsync(uid, "Selvbøde", 100));
        Assert.Equal("Du har ikke rettighed til at give bøder på dette hold.", fund.ErrorMessage);
    }

    [Fact]
    public async Task Paying_a_fee_starts_the_card_payment_and_the_fee_stays_unpaid()
    {
        using var app = await TestApp.WithBackendAsync();
        var uid = await OpenGroupAsync(app, "pia@example.dk", new Member { Name = "Pia" });
        await app.Db.Document("groups/g1/membershipFees/f1").SetAsync(new MembershipFee { MemberId = uid, MemberName = "Pia", Amount = 300 });
        var finance = app.Get<FinanceViewModel>();
        await TestApp.Until(() => finance.MyFees.Count == 1);

        // Preparing returns the intent's client secret and connected account.
        var intent = await finance.PrepareCardPaymentAsync(finance.MyFees[0]);
        Assert.StartsWith("pi_", intent!.Value.ClientSecret);
        Assert.StartsWith("acct_", intent.Value.ConnectedAccountId);
        // A successful card outcome only moves the phase to Processing; after half a second the
        // fee is still unpaid.
        finance.HandleCardPaymentOutcome(true, null!);
        await Task.Delay(500);
        Assert.Equal(PaymentPhase.Processing, finance.PaymentPhase);
        Assert.False(finance.MyFees[0].IsPaid);

        // Only the payment provider's webhook marks it paid; here the test stands in for it.
        await app.Db.Document("groups/g1/membershipFees/f1").UpdateAsync("isPaid", true);
        // The phase follows the fee document once isPaid turns true.
        await TestApp.Until(() => finance.PaymentPhase == PaymentPhase.Paid);
    }

    [Fact]
    public async Task Checking_out_creates_a_pending_order_and_starts_the_card_payment()
    {
        using var app = await TestApp.WithBackendAsync();
        var uid = await OpenGroupAsync(app, "pia@example.dk", new Member { Name = "Pia" });
        await app.Db.Document("groups/g1/products/p1").SetAsync(new ShopProduct { Name = "Trøje", Price = 249.5, Active = true });
        var shop = app.Get<ShopViewModel>();
        await TestApp.Until(() => shop.Products.Count == 1);

        var intent = await shop.PrepareCheckoutAsync(shop.Products[0]);
        Assert.StartsWith("pi_", intent!.Value.ClientSecret);
        // Checkout leaves the phase at Processing and one pending order holding the buyer, total
        // and a single line of quantity 1.
        shop.HandleCheckoutOutcome(true, null);
        Assert.Equal(PaymentPhase.Processing, shop.PaymentPhase);
        var order = Assert.Single(await app.Db.Collection("groups/g1/orders").GetSnapshotAsync()).ConvertTo<Order>();
        Assert.Equal((uid, "Pia", 249.5, OrderPaymentStatus.PENDING), (order.UserId, order.BuyerName, order.TotalAmount, order.PaymentStatus));
        Assert.Equal(("p1", "Trøje", 1), (order.Items[0].ProductId, order.Items[0].ProductName, order.Items[0].Quantity));
    }
}
