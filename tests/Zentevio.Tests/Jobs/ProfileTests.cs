/*
 * Checks that the profile view model fills its fields from the seeded user record and the
 * signed-in account, and that choosing a language updates both the view model and the shared
 * localization service.
 */
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Profile;
using Zentevio.Tests.Support;

namespace Zentevio.Tests.Jobs;

public class ProfileTests
{
    [Fact]
    public async Task My_profile_loads_with_the_account_email_as_fallback_and_the_language_is_changed()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync("anna@example.dk");
        // The record is written without an email, so the address asserted below is the one the
        // account was created with.
        await app.Db.Document($"users/{uid}").SetAsync(new AppUser { Name = "Anna Jensen", Nickname = "Søs", PhoneNumber = "12345678" });
        var profile = app.Get<ProfileViewModel>();
        await profile.LoadAsync();
        Assert.Equal(("Anna Jensen", "Søs", "12345678", "anna@example.dk", "da-DK", false),
            (profile.Name, profile.Nickname, profile.PhoneNumber, profile.Email, profile.LanguageTag, profile.IsLoading));

        // The view model and the singleton localization service must both report the new tag,
        // moved from the starting da-DK.
        await profile.SetLanguageCommand.ExecuteAsync("en-US");
        Assert.Equal("en-US", profile.LanguageTag);
        Assert.Equal("en-US", app.Get<ILocalizationService>().LanguageTag);
    }
}
