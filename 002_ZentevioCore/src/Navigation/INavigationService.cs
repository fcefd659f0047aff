/*
 * Route-based navigation contract: go to a route, optionally with a parameter, or go back.
 */
namespace Zentevio.Core.Navigation;

public interface INavigationService
{
    void NavigateTo(string route, object? parameter = null);
    void GoBack();
    bool CanGoBack { get; }
}
