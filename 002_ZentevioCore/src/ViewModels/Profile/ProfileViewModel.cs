/*
 * Backs a profile screen. LoadAsync fills the editable fields from the signed-in user's Firestore
 * document at users/{uid}. The generated Save, SetLanguage and SignOut commands push changes back
 * out. Save and SignOut share IsBusy, so neither starts while the other runs; LoadAsync ignores
 * that flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Functions;

namespace Zentevio.Core.ViewModels.Profile;

public partial class ProfileViewModel : ObservableObject
{
    private readonly IFirestoreService _firestore;
    private readonly IFunctionsService _functions;
    private readonly IAuthService _authService;
    private readonly ILocalizationService _localization;
    private readonly IAppFlowCoordinator _appFlowCoordinator;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _nickname = string.Empty;

    [ObservableProperty]
    private string _phoneNumber = string.Empty;

    [ObservableProperty]
    private string _email = string.Empty;

    [ObservableProperty]
    private string _languageTag = string.Empty;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isLoading = true;

    /// <summary>
    /// This is not observable and nothing here edits it. It is read on load and sent back unchanged
    /// on save, so updateProfile keeps the stored sharing choice.
    /// </summary>
    private bool _shareContactInfoWithMembers;

    public ProfileViewModel(
        IFirestoreService firestore,
        IFunctionsService functions,
        IAuthService authService,
        ILocalizationService localization,
        IAppFlowCoordinator appFlowCoordinator)
    {
        _firestore = firestore;
        _functions = functions;
        _authService = authService;
        _localization = localization;
        _appFlowCoordinator = appFlowCoordinator;
    }

    public IReadOnlyList<string> SupportedLanguageTags => _localization.SupportedLanguageTags;

    public async Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            var uid = _authService.CurrentUser?.Uid;
            // With no signed-in user, the document read is skipped and every field below resets to
            // its empty default.
            var user = uid != null
                ? await _firestore.GetDocumentAsync<Models.AppUser>($"users/{uid}")
                : null;

            Name = user?.Name ?? string.Empty;
            Nickname = user?.Nickname ?? string.Empty;
            PhoneNumber = user?.PhoneNumber ?? string.Empty;
            // A stored Email of "" falls through to the auth account's email; only a non-empty
            // stored value wins.
            Email = user?.Email is { Length: > 0 } email ? email : _authService.CurrentUser?.Email ?? string.Empty;
            LanguageTag = _localization.LanguageTag;
            _shareContactInfoWithMembers = user?.ShareContactInfoWithMembers ?? false;
        }
        finally
        {
            // This runs even if the read throws, so the view leaves its loading state while the
            // exception still reaches the caller.
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        var trimmedName = Name.Trim();
        // A name of "   " trims to length 0 and is ignored without setting ErrorMessage.
        if (IsBusy || trimmedName.Length == 0)
            return;

        IsBusy = true;
        ErrorMessage = null;
        try
        {
            await _functions.CallAsync<UpdateProfileRequest, UpdateProfileResponse>(
                "updateProfile",
                new UpdateProfileRequest(
                    Name: trimmedName,
                    Nickname: string.IsNullOrWhiteSpace(Nickname) ? null : Nickname.Trim(),
                    PhoneNumber: string.IsNullOrWhiteSpace(PhoneNumber) ? null : PhoneNumber.Trim(),
                    Address: null,
                    ContactEmail: string.IsNullOrWhiteSpace(Email) ? null : Email.Trim(),
                    ShareContactInfoWithMembers: _shareContactInfoWithMembers));
        }
        catch (Exception ex)
        {
            // The failure is surfaced through ErrorMessage instead of propagating.
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task SetLanguageAsync(string tag)
    {
        // This is set before the await, so the UI shows the new tag even if saving it fails.
        LanguageTag = tag;
        await _localization.SetLanguageTagAsync(tag, _authService.CurrentUser?.Uid);
    }

    [RelayCommand]
    private async Task SignOutAsync()
    {
        if (IsBusy)
            return;

        IsBusy = true;
        try
        {
            await _authService.SignOutAsync();
            // This runs after sign-out completes, so the coordinator resolves from the signed-out
            // state.
            await _appFlowCoordinator.ResolveAndNavigateAsync();
        }
        finally
        {
            IsBusy = false;
        }
    }
}
