/*
 * Drives the login view model to check email sign-up, refused sign-ins and Google sign-in, judging
 * each step by the error text, the signed-in user and the last navigation route. The class shares
 * the onboarding collection with the onboarding tests, so xUnit does not run them in parallel with
 * each other.
 */
using Zentevio.Core.Navigation;
using Zentevio.Core.ViewModels.Login;
using Zentevio.Tests.Support;

namespace Zentevio.Tests.Jobs;

[Collection(TestApp.Onboarding)]
public class LoginTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so the shared onboarding state is reset before
    /// each one.
    /// </summary>
    public LoginTests() => TestApp.ResetOnboarding();

    [Fact]
    public async Task Account_is_created_signed_into_and_refused_with_the_danish_reason()
    {
        using var app = new TestApp();
        var login = app.Get<LoginViewModel>();
        // Switches the form to account creation, so the command below registers a new account
        // instead of signing in to an existing one.
        login.ToggleAuthModeCommand.Execute(null);
        (login.Email, login.Password) = ("anna@example.dk", "hemmelig1");
        await login.SignInWithEmailCommand.ExecuteAsync(null);
        Assert.Null(login.ErrorMessage);
        // A new account has no profile yet.
        Assert.Equal(Routes.ProfileCompletion, app.Navigation.Last.Route);
        // The uid is kept so the last sign-in can be shown to reach this same account rather than
        // a new one.
        var uid = app.Auth.CurrentUser!.Uid;
        await app.Auth.SignOutAsync();

        login = app.Get<LoginViewModel>();
        (login.Email, login.Password) = ("anna@example.dk", "forkert1");
        await login.SignInWithEmailCommand.ExecuteAsync(null);
        Assert.Equal("Forkert adgangskode.", login.ErrorMessage);
        // With the address emptied, the empty-address text replaces the password text, and neither
        // failed attempt leaves a user signed in.
        login.Email = "";
        await login.SignInWithEmailCommand.ExecuteAsync(null);
        Assert.Equal("Indtast en emailadresse.", login.ErrorMessage);
        Assert.False(app.Auth.IsSignedIn);

        (login.Email, login.Password) = ("anna@example.dk", "hemmelig1");
        await login.SignInWithEmailCommand.ExecuteAsync(null);
        Assert.Null(login.ErrorMessage);
        Assert.Equal(uid, app.Auth.CurrentUser!.Uid);
    }

    [Fact]
    public async Task Google_sign_in_takes_the_account_from_the_google_token()
    {
        using var app = new TestApp();
        var login = app.Get<LoginViewModel>();
        // The account comes from app.Google, so the signed-in user must carry its email, and as a
        // new account it lands on profile completion.
        await login.SignInWithGoogleCommand.ExecuteAsync(null);
        Assert.Null(login.ErrorMessage);
        Assert.Equal(app.Google.Email, app.Auth.CurrentUser!.Email);
        Assert.Equal(Routes.ProfileCompletion, app.Navigation.Last.Route);
    }
}
