/*
 * Checks the finance screen for two roles over the same three fees: a treasurer lists all of them
 * and toggles a manual fee paid and back, while a plain member sees only the fee whose MemberId is
 * their uid.
 */
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Finance;
using Zentevio.Tests.Support;
using static Zentevio.Tests.Support.OpenGroup;

namespace Zentevio.Tests.Jobs;

public class EconomyTests
{
    /// <summary>
    /// Bo's cup fee is tied to activity a1, where Bo waits unapproved; the card fee carries a
    /// payment provider; the third fee belongs to the signed-in user.
    /// </summary>
    private static async Task SeedFees(TestApp app, string uid)
    {
        await app.Seed("membershipFees/cup", new MembershipFee { MemberId = "bo", Amount = 200, DueDate = InDays(3), ActivityId = "a1" });
        await app.Seed("membershipFees/card", new MembershipFee { MemberId = "bo", Amount = 300, DueDate = InDays(2), PaymentProvider = "stripe" });
        await app.Seed("membershipFees/mine", new MembershipFee { MemberId = uid, Amount = 500, DueDate = InDays(1) });
        await app.Seed("activities/a1/attendees/bo", new ActivityAttendee { UserName = "Bo", IsApproved = false });
    }

    [Fact]
    public async Task A_finance_manager_sees_every_fee_and_marks_a_manual_fee_paid_and_unpaid()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        await SeedFees(app, uid);
        await app.OpenGroupAsync(uid, new Member { Name = "Anna", Title = "treasurer" });
        var finance = app.Get<FinanceViewModel>();
        await TestApp.Until(() => finance.Fees.Count == 3);
        // The list keeps cup, card, mine, which is not due-date order (due in 3, 2 and 1 days).
        Assert.Equal(["cup", "card", "mine"], finance.Fees.Select(f => f.Id));

        // Toggling the card fee leaves it unpaid, while the manual cup fee becomes paid with a
        // PaidAt and approves Bo's attendance on a1.
        await finance.TogglePaidCommand.ExecuteAsync(finance.Fees[1]);
        await finance.TogglePaidCommand.ExecuteAsync(finance.Fees[0]);
        await TestApp.Until(() => finance.Fees[0].IsPaid);
        Assert.NotNull(finance.Fees[0].PaidAt);
        Assert.False(finance.Fees[1].IsPaid);
        var attendee = app.Db.Document("groups/g1/activities/a1/attendees/bo");
        Assert.True((await attendee.GetSnapshotAsync()).ConvertTo<ActivityAttendee>().IsApproved);

        // Toggling again reverts it and clears PaidAt.
        await finance.TogglePaidCommand.ExecuteAsync(finance.Fees[0]);
        await TestApp.Until(() => !finance.Fees[0].IsPaid);
        Assert.Null(finance.Fees[0].PaidAt);
        Assert.Null(finance.ErrorMessage);
    }

    [Fact]
    public async Task A_member_sees_only_their_own_fees()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        await SeedFees(app, uid);
        await app.OpenGroupAsync(uid, new Member { Name = "Anna" });
        var finance = app.Get<FinanceViewModel>();
        await TestApp.Until(() => finance.MyFees.Count == 1);
        Assert.Equal("mine", finance.MyFees[0].Id);
        Assert.False(finance.IsFinanceManager);
        // Without a finance role Fees stays empty.
        Assert.Empty(finance.Fees);
    }
}
