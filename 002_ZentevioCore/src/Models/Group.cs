/*
 * Firestore-mapped group record that also works out which plan is in force and which paid features
 * follow from it. EffectivePlan reads Plan and PlanExpiresAt together. AllowsShop and
 * AllowsAdvancedEconomy both derive from it, so a missing, free or lapsed plan turns both off.
 */
using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

[FirestoreData]
public sealed class Group
{
    [FirestoreDocumentId] public string Id { get; set; } = string.Empty;

    [FirestoreProperty("name")] public string Name { get; set; } = string.Empty;

    [FirestoreProperty("logoURL")] public string? LogoUrl { get; set; }

    [FirestoreProperty("createdBy")] public string CreatedBy { get; set; } = string.Empty;

    [FirestoreProperty("createdAt")] public Timestamp CreatedAt { get; set; }

    // Colour for the initials circle shown when there is no logo.
    [FirestoreProperty("accentColorHex")] public string AccentColorHex { get; set; } = string.Empty;

    [FirestoreProperty("category")] public GroupCategory Category { get; set; }

    // Free-form sub-type within the category; suggestions come from
    // GroupCategorySubtypes.
    [FirestoreProperty("subtype")] public string Subtype { get; set; } = string.Empty;

    [FirestoreProperty("isPublic")] public bool? IsPublic { get; set; }

    [FirestoreProperty("inviteCode")] public string InviteCode { get; set; } = string.Empty;

    [FirestoreProperty("isAdultsOnly")] public bool? IsAdultsOnly { get; set; }

    [FirestoreProperty("bannerImageURL")] public string? BannerImageUrl { get; set; }

    [FirestoreProperty("featureConfiguration")] public Dictionary<string, string>? FeatureConfiguration { get; set; }

    [FirestoreProperty("teamScopedVisibilityEnabled")] public bool TeamScopedVisibilityEnabled { get; set; }

    [FirestoreProperty("plan")] public GroupPlan? Plan { get; set; }

    /// <summary>
    /// Null means a paid plan never lapses. See EffectivePlan.
    /// </summary>
    [FirestoreProperty("planExpiresAt")] public Timestamp? PlanExpiresAt { get; set; }

    public GroupPlan EffectivePlan
    {
        get
        {
            // A plan counts only when it is set, is not free, and either has no expiry or expires
            // now or later in UTC. For example, a paid plan whose expiry was an hour ago yields
            // free.
            if (Plan is not (null or GroupPlan.free) &&
                (PlanExpiresAt is not { } expiresAt || expiresAt.ToDateTime() >= DateTime.UtcNow))
            {
                return Plan!.Value;
            }

            return GroupPlan.free;
        }
    }

    /// <summary>
    /// Both flags use the same test, so any non-free plan in force enables both.
    /// </summary>
    public bool AllowsShop => EffectivePlan != GroupPlan.free;
    public bool AllowsAdvancedEconomy => EffectivePlan != GroupPlan.free;
}
