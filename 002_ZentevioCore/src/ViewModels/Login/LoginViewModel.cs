/*
 * Drives the sign-in screen for email/password and Google authentication. IsSignUpMode chooses
 * between the sign-up and sign-in calls and switches the button texts. After authentication
 * succeeds, the flow coordinator decides where to navigate. IsBusy ignores new attempts while one
 * is running.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zentevio.Core.Abstractions;

namespace Zentevio.Core.ViewModels.Login;

public partial class LoginViewModel : ObservableObject {
    private readonly IAuthService _authService;
    private readonly IAppFlowCoordinator _appFlowCoordinator;

    public LoginViewModel(IAuthService authService, IAppFlowCoordinator appFlowCoordinator) {
        _authService = authService;
        _appFlowCoordinator = appFlowCoordinator;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SignInButtonLabel), nameof(ToggleModeLabel))]
    private bool _isSignUpMode;

    [ObservableProperty]
    private string _email = string.Empty;

    [ObservableProperty]
    private string _password = string.Empty;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isBusy;

    public string SignInButtonLabel => IsSignUpMode ? "Opret konto" : "Log ind";
    public string ToggleModeLabel => IsSignUpMode ? "Har du allerede en konto? Log ind" : "Ny bruger? Opret konto";

    [RelayCommand]
    private void ToggleAuthMode() {
        IsSignUpMode = !IsSignUpMode;
        // Clears any error from the other mode so it does not stay on screen after switching.
        ErrorMessage = null;
    }

    [RelayCommand]
    private async Task SignInWithEmailAsync() {
        // Both commands share this guard, so while one sign-in is running, repeated taps and the
        // Google sign-in are ignored.
        if (IsBusy) {
            return;
        }
        IsBusy = true;
        ErrorMessage = null;
        try {
            if (IsSignUpMode) {
                await _authService.SignUpWithEmailPasswordAsync(Email, Password);
            } else {
                await _authService.SignInWithEmailPasswordAsync(Email, Password);
            }
            // Navigation runs only after authentication succeeds, and a failure in either step
            // ends up in ErrorMessage.
            await _appFlowCoordinator.ResolveAndNavigateAsync();
        } catch (Exception ex) {
            ErrorMessage = ex.Message;
        } finally {
            // Runs on every outcome so the form becomes usable again.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task SignInWithGoogleAsync() {
        if (IsBusy) {
            return;
        }
        IsBusy = true;
        ErrorMessage = null;
        try {
            // Same guard, error handling and navigation as the email path, without using the mode
            // flag.
            await _authService.SignInWithGoogleAsync();
            await _appFlowCoordinator.ResolveAndNavigateAsync();
        } catch (Exception ex) {
            ErrorMessage = ex.Message;
        } finally {
            IsBusy = false;
        }
    }
}
