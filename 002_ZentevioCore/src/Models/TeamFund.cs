using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// A team's fine box: the single document groups/{g}/teams/{t}/fineBox/config, written by the
/// server. Amounts are in øre.
/// </summary>
[FirestoreData]
public sealed class TeamFundConfig
{
    [FirestoreProperty("enabled")] public bool Enabled { get; set; }

    [FirestoreProperty("balanceMinor")] public long BalanceMinor { get; set; }

    [FirestoreProperty("totalPaidMinor")] public long TotalPaidMinor { get; set; }

    [FirestoreProperty("outstandingMinor")] public long OutstandingMinor { get; set; }

    [FirestoreProperty("mobilePayBoxId")] public string? MobilePayBoxId { get; set; }

    [FirestoreProperty("keeperName")] public string? KeeperName { get; set; }
}

/// <summary>
/// One posting in the fine box; the amount may be negative.
/// </summary>
[FirestoreData]
public sealed class TeamFundEntry
{
    [FirestoreProperty("note")] public string Note { get; set; } = string.Empty;

    [FirestoreProperty("amountMinor")] public long AmountMinor { get; set; }

    [FirestoreProperty("createdAt")] public Timestamp CreatedAt { get; set; }

    public string AmountDisplay => TeamFundFormatting.Money(AmountMinor);

    public string CreatedDisplay => CreatedAt.ToDateTime().ToLocalTime().ToString("dd. MMM yyyy");
}

/// <summary>
/// A fine on a team member. MemberId is the member's document id (Member.Uid), not the account id.
/// </summary>
[FirestoreData]
public sealed class TeamFine
{
    [FirestoreDocumentId] public string Id { get; set; } = string.Empty;

    [FirestoreProperty("memberId")] public string MemberId { get; set; } = string.Empty;

    [FirestoreProperty("memberName")] public string MemberName { get; set; } = string.Empty;

    [FirestoreProperty("reason")] public string Reason { get; set; } = string.Empty;

    [FirestoreProperty("amountMinor")] public long AmountMinor { get; set; }

    /// <summary>
    /// Kept as the stored string: unpaid, paymentClaimed, paid or cancelled.
    /// </summary>
    [FirestoreProperty("status")] public string Status { get; set; } = string.Empty;

    [FirestoreProperty("createdAt")] public Timestamp CreatedAt { get; set; }

    public string AmountDisplay => TeamFundFormatting.Money(AmountMinor);

    public string StatusDisplay => Status switch
    {
        "unpaid" => "Ikke betalt",
        "paymentClaimed" => "Afventer bekræftelse",
        "paid" => "Betalt",
        "cancelled" => "Annulleret",
        _ => Status,
    };
}

public static class TeamFundFormatting
{
    /// <summary>Øre to kroner in the current culture, e.g. 123450 gives "1.234,50 kr." in da-DK.</summary>
    public static string Money(long minor) => $"{minor / 100m:N2} kr.";
}
