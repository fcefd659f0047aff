/*
 * Holds the route names as string constants. Because nameof makes each value equal its own
 * identifier, Routes.CreateGroup is "CreateGroup", and renaming a constant also changes its
 * string.
 */
namespace Zentevio.Core.Navigation;

public static class Routes
{
    public const string Login = nameof(Login);
    public const string Shell = nameof(Shell);
    public const string Welcome = nameof(Welcome);
    public const string ProfileCompletion = nameof(ProfileCompletion);
    public const string OnboardingChoice = nameof(OnboardingChoice);
    public const string CreateGroup = nameof(CreateGroup);
    public const string CreateFirstTeam = nameof(CreateFirstTeam);
    public const string JoinGroup = nameof(JoinGroup);
    public const string BrowsePublicGroups = nameof(BrowsePublicGroups);
    public const string GroupReady = nameof(GroupReady);
}
