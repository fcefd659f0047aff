using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

/// <summary>
/// How often a group member owes their membership fee.
/// </summary>
[FirestoreData(ConverterType = typeof(FirestoreEnumNameConverter<MembershipFeeFrequency>))]
public enum MembershipFeeFrequency
{
    weekly,
    monthly,
    yearly,
}
