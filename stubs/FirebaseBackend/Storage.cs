// Stands in for Firebase Storage's REST API (/v0/b/{bucket}/o): multipart upload, object resource, media download, delete.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace FirebaseBackend;

/// <summary>The objects of every bucket, in memory. Each upload is scanned shortly after it lands.</summary>
public sealed class ObjectStore(TimeSpan scanDelay)
{
    private readonly ConcurrentDictionary<(string Bucket, string Name), StoredObject> _objects = new();

    private sealed record StoredObject(string Bucket, string Name, string ContentType, byte[] Bytes,
        Dictionary<string, string> Metadata, string DownloadToken, DateTime Created, long Generation);

    internal void Map(WebApplication app)
    {
        app.MapPost("/v0/b/{bucket}/o", UploadAsync);
        app.MapGet("/v0/b/{bucket}/o/{**name}", Get);
        app.MapDelete("/v0/b/{bucket}/o/{**name}", Delete);
    }

    /// <summary>
    /// uploadType=multipart: a JSON part (name, contentType, customMetadata or metadata), then the bytes. The
    /// object starts with scanStatus "pending" whatever the client sent; only the scan makes it "clean".
    /// </summary>
    private async Task<IResult> UploadAsync(string bucket, HttpRequest request)
    {
        if (Caller.FromBearer(request) is null)
        {
            return Error(401, "Du skal være logget ind for at uploade.");
        }
        if (request.Query["uploadType"] != "multipart"
            || !MediaTypeHeaderValue.TryParse(request.ContentType, out var mediaType)
            || !mediaType.MediaType.Equals("multipart/related", StringComparison.OrdinalIgnoreCase)
            || HeaderUtilities.RemoveQuotes(mediaType.Boundary).Value is not { Length: > 0 } boundary)
        {
            return Error(400, "Uploaden skal være multipart/related med uploadType=multipart.");
        }

        // Each part is read before the next is asked for: moving on skips what is left of the current one.
        var reader = new MultipartReader(boundary, request.Body);
        if (await reader.ReadNextSectionAsync() is not { } metadataSection)
        {
            return Error(400, "Uploaden mangler metadata.");
        }
        using var metadataJson = await JsonDocument.ParseAsync(metadataSection.Body);
        if (await reader.ReadNextSectionAsync() is not { } mediaSection)
        {
            return Error(400, "Uploaden mangler indhold.");
        }
        var resource = metadataJson.RootElement;
        var name = resource.Field("name")?.GetString();
        if (string.IsNullOrEmpty(name))
        {
            return Error(400, "Uploaden mangler et navn.");
        }
        var metadata = new Dictionary<string, string>();
        foreach (var key in new[] { "metadata", "customMetadata" })
        {
            if (resource.Field(key) is { ValueKind: JsonValueKind.Object } custom)
            {
                foreach (var entry in custom.EnumerateObject())
                {
                    metadata[entry.Name] = entry.Value.ToString();
                }
            }
        }
        metadata["scanStatus"] = "pending";
        using var bytes = new MemoryStream();
        await mediaSection.Body.CopyToAsync(bytes);
        var contentType = resource.Field("contentType")?.GetString() ?? mediaSection.ContentType ?? "application/octet-stream";

        var stored = new StoredObject(bucket, name, contentType, bytes.ToArray(), metadata,
            Guid.NewGuid().ToString(), DateTime.UtcNow, DateTime.UtcNow.Ticks);
        _objects[(bucket, name)] = stored;
        _ = ScanAsync(stored);
        return Results.Json(Resource(stored));
    }

    /// <summary>With alt=media the bytes, against the object's download token; otherwise its resource, for a signed-in caller.</summary>
    private IResult Get(string bucket, HttpContext context)
    {
        var found = _objects.TryGetValue((bucket, ObjectName(context)), out var stored);
        if (context.Request.Query["alt"] == "media")
        {
            return !found ? Error(404, "Filen findes ikke.")
                : context.Request.Query["token"] != stored!.DownloadToken ? Error(403, "Linket til filen er ikke gyldigt.")
                : Results.Bytes(stored.Bytes, stored.ContentType);
        }
        return Caller.FromBearer(context.Request) is null ? Error(401, "Du skal være logget ind.")
            : found ? Results.Json(Resource(stored!))
            : Error(404, "Filen findes ikke.");
    }

    private IResult Delete(string bucket, HttpContext context) =>
        Caller.FromBearer(context.Request) is null ? Error(401, "Du skal være logget ind.")
        : _objects.TryRemove((bucket, ObjectName(context)), out _) ? Results.NoContent()
        : Error(404, "Filen findes ikke.");

    /// <summary>The scan passes every file: after a short while it marks the object clean, unless it was replaced or deleted.</summary>
    private async Task ScanAsync(StoredObject stored)
    {
        await Task.Delay(scanDelay);
        _objects.TryUpdate((stored.Bucket, stored.Name),
            stored with { Metadata = new(stored.Metadata) { ["scanStatus"] = "clean" } }, stored);
    }

    /// <summary>
    /// The object's name is one escaped path segment ("groups%2Fg1%2Fgallery%2Fx.jpg"); it is read from the raw
    /// request target, since the server decodes the rest of the path but leaves %2F alone.
    /// </summary>
    private static string ObjectName(HttpContext context)
    {
        var target = context.Features.Get<IHttpRequestFeature>()!.RawTarget;
        var path = target.Split('?')[0];
        return Uri.UnescapeDataString(path[(path.IndexOf("/o/", StringComparison.Ordinal) + 3)..]);
    }

    private static object Resource(StoredObject stored) => new
    {
        name = stored.Name,
        bucket = stored.Bucket,
        generation = stored.Generation.ToString(),
        contentType = stored.ContentType,
        size = stored.Bytes.Length.ToString(),
        md5Hash = Convert.ToBase64String(MD5.HashData(stored.Bytes)),
        timeCreated = stored.Created.ToString("O"),
        updated = stored.Created.ToString("O"),
        metadata = stored.Metadata,
        downloadTokens = stored.DownloadToken,
    };

    private static IResult Error(int code, string message) => Results.Json(new { error = new { code, message } }, statusCode: code);
}
