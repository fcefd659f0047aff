/*
 * Firestore-mapped fee owed by one group member, with display helpers for amount, due date and
 * status. StatusDisplay checks IsPaid before IsOverdue, and IsOverdue is itself false once paid,
 * so a paid fee never shows as overdue.
 */
using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

[FirestoreData]
public sealed class MembershipFee
{
    [FirestoreDocumentId] public string Id { get; set; } = string.Empty;

    [FirestoreProperty("groupId")] public string GroupId { get; set; } = string.Empty;

    [FirestoreProperty("memberId")] public string MemberId { get; set; } = string.Empty;

    [FirestoreProperty("memberName")] public string MemberName { get; set; } = string.Empty;

    [FirestoreProperty("amount")] public double Amount { get; set; }

    [FirestoreProperty("dueDate")] public Timestamp DueDate { get; set; }

    [FirestoreProperty("isPaid")] public bool IsPaid { get; set; }

    [FirestoreProperty("frequency")] public MembershipFeeFrequency? Frequency { get; set; }

    [FirestoreProperty("paidAt")] public Timestamp? PaidAt { get; set; }

    [FirestoreProperty("activityId")] public string? ActivityId { get; set; }

    [FirestoreProperty("createdBy")] public string CreatedBy { get; set; } = string.Empty;

    [FirestoreProperty("paymentProvider")] public string? PaymentProvider { get; set; }

    [FirestoreProperty("createdAt")] public Timestamp CreatedAt { get; set; }

    /// <summary>
    /// Overdue starts at UTC midnight after the due date's UTC day. A fee due at 15:00 UTC turns
    /// overdue at 00:00 UTC the next day, not 24 hours later.
    /// </summary>
    public bool IsOverdue => !IsPaid && DateTime.UtcNow >= DueDate.ToDateTime().Date.AddDays(1);
    /// <summary>
    /// Amount is a double, shown rounded to whole kroner with the current culture's separators.
    /// </summary>
    public string AmountDisplay => $"{Amount:N0} kr.";
    /// <summary>
    /// Converted to the device's local time before formatting, so the shown day can differ from the
    /// UTC day IsOverdue uses. The month name follows the current culture.
    /// </summary>
    public string DueDateDisplay => DueDate.ToDateTime().ToLocalTime().ToString("dd. MMM yyyy");
    public string StatusDisplay => IsPaid ? "Betalt" : IsOverdue ? "Forfalden" : "Ikke betalt";
}
