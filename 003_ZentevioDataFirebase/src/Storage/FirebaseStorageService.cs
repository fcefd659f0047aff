/*
 * Uploads a stream to a storage bucket over REST as a multipart/related request. It then polls the
 * object's resource until its scanStatus reads clean and returns a download URL carrying the
 * object's token. One ID token is fetched per call and authorizes both the upload and every poll.
 * DeleteAsync removes an object and treats one that is already missing as success. Both paths
 * URL-encode the storage path so it fits in a single URL segment.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Zentevio.Core.Abstractions;

namespace Zentevio.Data.Firebase.Storage;

/// <summary>
/// Uploads to Firebase Storage via the REST API at <see cref="Config.FirebaseOptions.StorageBaseUrl"/>,
/// then polls the object's metadata until the server-side scan marks it clean.
/// </summary>
public sealed class FirebaseStorageService : IStorageService
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// Combined with PollInterval, this allows at least 40 × 500 ms = 20 seconds of waiting, plus
    /// request time, before UploadAsync times out.
    /// </summary>
    private const int MaxPollAttempts = 40;

    private readonly HttpClient _http;
    private readonly IAuthService _authService;
    private readonly string _bucket;
    private readonly string _host;

    public FirebaseStorageService(
        HttpClient http,
        IAuthService authService,
        Config.FirebaseOptions options)
    {
        _http = http;
        _authService = authService;
        _bucket = options.StorageBucket;
        _host = options.StorageBaseUrl.TrimEnd('/');
    }

    public async Task<string> UploadAsync(
        string storagePath,
        Stream content,
        string contentType,
        string uploadedBy,
        CancellationToken ct = default)
    {
        var idToken = await _authService.GetIdTokenAsync();

        // The object is written with customMetadata.scanStatus = "pending"; a server-side scan
        // flips it to "clean" once the image passes.
        var metadataJson = JsonContent(new
        {
            name = storagePath,
            contentType,
            customMetadata = new { uploadedBy, scanStatus = "pending" },
        });
        // The boundary is "zentevio-" followed by a GUID's 32 hex digits, which makes it unlikely
        // to appear inside the content.
        var boundary = $"zentevio-{Guid.NewGuid():N}";
        using var multipart = new MultipartContent("related", boundary);
        // The JSON metadata part goes first, followed by the file bytes labelled with the caller's
        // content type.
        multipart.Add(metadataJson);
        multipart.Add(new StreamContent(content)
        {
            Headers = { ContentType = new MediaTypeHeaderValue(contentType) },
        });

        using var uploadRequest = new HttpRequestMessage(
            HttpMethod.Post,
            $"{_host}/v0/b/{_bucket}/o?uploadType=multipart")
        {
            Content = multipart,
        };
        uploadRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", idToken);
        using var uploadResponse = await _http.SendAsync(uploadRequest, ct);
        // A non-success upload status throws HttpRequestException before any polling starts.
        uploadResponse.EnsureSuccessStatusCode();

        // Poll the object's resource until the scan flips scanStatus to "clean"; only then is a
        // download URL returned.
        var encodedPath = Uri.EscapeDataString(storagePath);
        for (var attempt = 0; attempt < MaxPollAttempts; attempt++)
        {
            // The delay comes before each poll, so the first check happens 500 ms after the
            // upload. Cancelling the token aborts the wait.
            await Task.Delay(PollInterval, ct);
            using var pollRequest = new HttpRequestMessage(
                HttpMethod.Get,
                $"{_host}/v0/b/{_bucket}/o/{encodedPath}");
            pollRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", idToken);
            using var pollResponse = await _http.SendAsync(pollRequest, ct);
            // A failing poll response throws at once rather than counting as an attempt that is
            // not ready.
            pollResponse.EnsureSuccessStatusCode();
            await using var pollStream = await pollResponse.Content.ReadAsStreamAsync(ct);
            using var pollJson = await JsonDocument.ParseAsync(pollStream, cancellationToken: ct);
            var metadata = pollJson.RootElement;
            // Any of these counts as not ready: a missing metadata object, a missing scanStatus,
            // or any value other than "clean", such as "pending".
            var scanStatus = metadata.TryGetProperty("metadata", out var meta) &&
                             meta.TryGetProperty("scanStatus", out var status)
                ? status.GetString()
                : null;
            if (scanStatus != "clean")
            {
                continue;
            }

            // The downloadTokens string is copied verbatim into the token query parameter of the
            // returned media URL.
            var token = metadata.GetProperty("downloadTokens").GetString()!;
            return $"{_host}/v0/b/{_bucket}/o/{encodedPath}?alt=media&token={token}";
        }

        throw new TimeoutException(
            $"Upload to '{storagePath}' never reached scanStatus=clean after {MaxPollAttempts} polls.");
    }

    public async Task DeleteAsync(string storagePath, CancellationToken ct = default)
    {
        var idToken = await _authService.GetIdTokenAsync();
        var encodedPath = Uri.EscapeDataString(storagePath);
        using var request = new HttpRequestMessage(
            HttpMethod.Delete,
            $"{_host}/v0/b/{_bucket}/o/{encodedPath}");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", idToken);
        using var response = await _http.SendAsync(request, ct);
        // A 404 means the object is already gone, so repeated deletes return quietly. Other
        // failure statuses still throw.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return;
        }

        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Serializes the anonymous metadata object to UTF-8 JSON labelled application/json, for use as
    /// the first multipart part.
    /// </summary>
    private static HttpContent JsonContent(object value) =>
        new StringContent(JsonSerializer.Serialize(value), Encoding.UTF8, "application/json");
}
