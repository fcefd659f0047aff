/*
 * Firestore-mapped request from a user to join a group. It stores the group name and the user's
 * name and avatar next to their IDs, so a request can be displayed without loading the group or
 * user.
 */
using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

[FirestoreData]
public sealed class JoinRequest
{
    [FirestoreDocumentId] public string Id { get; set; } = string.Empty;

    [FirestoreProperty("groupId")] public string GroupId { get; set; } = string.Empty;

    [FirestoreProperty("groupName")] public string GroupName { get; set; } = string.Empty;

    [FirestoreProperty("userId")] public string UserId { get; set; } = string.Empty;

    [FirestoreProperty("userName")] public string UserName { get; set; } = string.Empty;

    [FirestoreProperty("avatarURL")] public string? AvatarUrl { get; set; }

    [FirestoreProperty("requestedAt")] public Timestamp RequestedAt { get; set; }
}
