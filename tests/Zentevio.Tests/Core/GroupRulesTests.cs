/*
 * Checks in memory which plan is in force for a Group and which features follow from its plan and
 * category.
 */
using Google.Cloud.Firestore;
using Zentevio.Core.Models;

namespace Zentevio.Tests.Core;

public class GroupRulesTests
{
    /// <summary>
    /// No plan reads as free. A paid plan counts only while PlanExpiresAt lies ahead, and with no
    /// expiry it stays in force, as the klub case shows. Shop and advanced economy are on exactly
    /// when the effective plan is not free.
    /// </summary>
    [Theory]
    [InlineData(null, null, GroupPlan.free)]
    [InlineData(GroupPlan.free, null, GroupPlan.free)]
    [InlineData(GroupPlan.klub, null, GroupPlan.klub)]
    [InlineData(GroupPlan.forening, 1, GroupPlan.forening)]
    [InlineData(GroupPlan.forening, -1, GroupPlan.free)]
    public void Paid_plan_counts_until_it_expires_and_gates_shop_and_economy(GroupPlan? plan, int? expiresInHours, GroupPlan effective)
    {
        var group = new Group
        {
            Plan = plan,
            PlanExpiresAt = expiresInHours is { } h ? Timestamp.FromDateTime(DateTime.UtcNow.AddHours(h)) : null,
        };
        Assert.Equal(effective, group.EffectivePlan);
        Assert.Equal(effective != GroupPlan.free, group.AllowsShop);
        Assert.Equal(effective != GroupPlan.free, group.AllowsAdvancedEconomy);
    }

    /// <summary>
    /// All six capabilities come as one block, all on or all off. The category extension and Group
    /// agree, and an unknown category gets none.
    /// </summary>
    [Theory]
    [InlineData(GroupCategory.sportsClub, true)]
    [InlineData(GroupCategory.other, false)]
    [InlineData((GroupCategory)99, false)]
    public void Only_sports_clubs_have_the_club_capabilities(GroupCategory category, bool on)
    {
        var expected = new GroupCapabilities(on, on, on, on, on, on);
        Assert.Equal(expected, category.Capabilities());
        Assert.Equal(expected, new Group { Category = category }.Capabilities());
    }
}
