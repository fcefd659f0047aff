/*
 * Caches byte arrays under string keys in two tiers: a size-limited memory cache, backed by one
 * file per key on disk. GetBytes checks memory first, then disk, and copies disk hits into memory.
 * Store writes to memory at once and writes the file on a background task. Prefetch downloads keys
 * that are absolute URLs and not yet cached, then passes them through Store so later GetBytes
 * calls find them.
 */
using System.Security.Cryptography;
using System.Text;
using Zentevio.Core.Abstractions;
using Microsoft.Extensions.Caching.Memory;

namespace Zentevio.Data.Firebase.Media;

/// <summary>
/// Two-tier cache for downloaded bytes: memory (<c>IMemoryCache</c>) for the session, and a
/// directory under local application data (<c>%LOCALAPPDATA%\Zentevio\ImageCache</c>, keyed by a
/// SHA256 of the source string) that survives restarts.
/// </summary>
public sealed class ImageCache : IImageCache
{
    private readonly IMemoryCache _memoryCache;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly string _directory;

    public ImageCache(IMemoryCache memoryCache, IHttpClientFactory httpClientFactory)
    {
        _memoryCache = memoryCache;
        _httpClientFactory = httpClientFactory;
        _directory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Zentevio",
            "ImageCache");
        // The directory is created once here, and FilePath writes rely on it already existing.
        Directory.CreateDirectory(_directory);
    }

    public byte[]? GetBytes(string key)
    {
        if (_memoryCache.TryGetValue<byte[]>(key, out var memoryHit))
        {
            return memoryHit;
        }

        var path = FilePath(key);
        if (!File.Exists(path))
        {
            return null;
        }

        var bytes = File.ReadAllBytes(path);
        _memoryCache.Set(key, bytes, MemoryCacheEntryOptions());
        return bytes;
    }

    public void Store(string key, byte[] data)
    {
        _memoryCache.Set(key, data, MemoryCacheEntryOptions());
        _ = Task.Run(() => File.WriteAllBytes(FilePath(key), data));
    }

    public void Prefetch(IReadOnlyList<string> keys)
    {
        if (keys.Count == 0)
        {
            return;
        }

        _ = Task.Run(async () =>
        {
            var client = _httpClientFactory.CreateClient();
            foreach (var key in keys)
            {
                // GetBytes also copies a disk hit into memory. Keys that are not absolute URIs
                // cannot be downloaded, so they are skipped.
                if (GetBytes(key) is not null || !Uri.TryCreate(key, UriKind.Absolute, out _))
                {
                    continue;
                }

                // A failed download only skips that key, and the loop carries on with the
                // remaining keys.
                try
                {
                    var bytes = await client.GetByteArrayAsync(key);
                    Store(key, bytes);
                }
                catch
                {
                    // Prefetch is best-effort.
                }
            }
        });
    }

    /// <summary>
    /// The shared memory cache has a SizeLimit, and such a cache rejects entries that have no Size.
    /// Giving each entry a size of 1 turns the limit into an entry count.
    /// </summary>
    private static MemoryCacheEntryOptions MemoryCacheEntryOptions() => new() { Size = 1 };

    private string FilePath(string key)
    {
        // SHA-256 yields 32 bytes, so every file name is 64 lowercase hex characters, whatever
        // characters the key contains.
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))).ToLowerInvariant();
        return Path.Combine(_directory, hash);
    }
}
