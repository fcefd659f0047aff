using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Tests.Support;

namespace Zentevio.Tests.Jobs;

/// <summary>What the app keeps on this device: the push channel, onboarding flags and cached images.</summary>
[Collection(TestApp.Onboarding)]
public class DeviceTests
{
    public DeviceTests() => TestApp.ResetOnboarding();

    [Fact]
    public async Task Registering_for_push_stores_the_channel_uri_on_the_user()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        await app.Db.Document($"users/{uid}").SetAsync(new AppUser { Name = "Anna" });
        await app.Get<IPushService>().RegisterForPushAsync();
        var user = (await app.Db.Document($"users/{uid}").GetSnapshotAsync()).ConvertTo<AppUser>();
        Assert.StartsWith("https://", Assert.Single(user.PushTokens));
    }

    [Fact]
    public void Onboarding_state_keeps_the_welcome_flag_and_a_normalised_invite_across_instances()
    {
        using (var first = new TestApp())
        {
            first.Get<IOnboardingLocalState>().MarkWelcomeSeen();
            first.Get<IOnboardingLocalState>().CapturePendingInvite(" ab12 ");
        }

        using var second = new TestApp();
        var state = second.Get<IOnboardingLocalState>();
        Assert.True(state.HasSeenWelcome);
        Assert.Equal("AB12", state.PendingInviteCode);
    }

    [Fact]
    public async Task Image_cache_returns_stored_bytes_from_memory_and_after_a_restart_from_disk()
    {
        var key = $"http://127.0.0.1:0/{Guid.NewGuid():N}.png";
        byte[] bytes = [1, 2, 3];
        using (var first = new TestApp())
        {
            first.Get<IImageCache>().Store(key, bytes);
            Assert.Equal(bytes, first.Get<IImageCache>().GetBytes(key));
            // The file is written in the background; a restart comes after it is on disk.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zentevio", "ImageCache");
            await TestApp.Until(() => Directory.GetFiles(folder).Any(f => new FileInfo(f).Length == bytes.Length));
        }

        // A new app has an empty memory cache, so the bytes come from the file.
        using var second = new TestApp();
        Assert.Equal(bytes, second.Get<IImageCache>().GetBytes(key));
    }
}
