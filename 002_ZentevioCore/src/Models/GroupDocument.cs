/*
 * Firestore-mapped record for a file stored for a group: where it lives, who uploaded it, when,
 * its type and its size, plus a readable size label.
 */
using Google.Cloud.Firestore;

namespace Zentevio.Core.Models;

[FirestoreData]
public sealed class GroupDocument
{
    [FirestoreDocumentId] public string Id { get; set; } = string.Empty;

    [FirestoreProperty("groupId")] public string GroupId { get; set; } = string.Empty;

    [FirestoreProperty("fileName")] public string FileName { get; set; } = string.Empty;

    [FirestoreProperty("url")] public string Url { get; set; } = string.Empty;

    [FirestoreProperty("contentType")] public string ContentType { get; set; } = string.Empty;

    [FirestoreProperty("sizeBytes")] public long SizeBytes { get; set; }

    [FirestoreProperty("uploadedBy")] public string UploadedBy { get; set; } = string.Empty;

    [FirestoreProperty("uploadedByName")] public string UploadedByName { get; set; } = string.Empty;

    [FirestoreProperty("uploadedAt")] public Timestamp UploadedAt { get; set; }

    [FirestoreProperty("folderId")] public string? FolderId { get; set; }

    /// <summary>
    /// Below 1024 the size shows in bytes, otherwise in whole kilobytes with culture-dependent
    /// separators. For example, 2048 gives "2 KB". There is no MB step, so 5,242,880 bytes shows as
    /// 5120 KB.
    /// </summary>
    public string SizeDisplay => SizeBytes >= 1024
        ? $"{SizeBytes / 1024.0:N0} KB"
        : $"{SizeBytes} B";
}
