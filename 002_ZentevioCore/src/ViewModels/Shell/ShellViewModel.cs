/*
 * Exposes shell state for one group: the selected sidebar destination, pending conversation, post
 * and activity ids, and a role title combining the group's category with the current user's role.
 * Initialize starts the shared session store with the group id and current user uid, and every
 * store property change raises a RoleTitle change notification.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.Navigation;
using Zentevio.Core.Permissions;
using Zentevio.Core.Stores;

namespace Zentevio.Core.ViewModels.Shell;

public partial class ShellViewModel : ObservableObject
{
    private readonly IAuthService _authService;
    private readonly ILocalizationService _localization;

    public GroupSessionStore Session { get; }

    [ObservableProperty] private SidebarDestination _selectedDestination;

    [ObservableProperty] private string? _pendingConversationId;
    [ObservableProperty] private string? _pendingPostId;
    [ObservableProperty] private string? _pendingActivityId;

    public ShellViewModel(IAuthService authService, ILocalizationService localization, GroupSessionStore session)
    {
        _authService = authService;
        _localization = localization;
        Session = session;

        // This fires on any session property, so RoleTitle is re-announced even for unrelated
        // changes, and the handler is never removed.
        Session.PropertyChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(RoleTitle));
        };
    }

    /// <summary>
    /// Rebuilt from the session members on every read, with no caching.
    /// </summary>
    public GroupPermissions Permissions => GroupPermissions.For(Session.Members, _authService.CurrentUser?.Uid);

    public string RoleTitle
    {
        get
        {
            var group = Session.Group;
            if (group is null) return string.Empty;

            // A non-empty Subtype is shown instead of the category's display name.
            var category = string.IsNullOrEmpty(group.Subtype)
                ? GroupCategoryDisplay.Name(group.Category)
                : group.Subtype;

            var member = Permissions.CurrentMember;
            // With no matching member, only the category is returned, without the " · " separator.
            if (member is null) return category;

            var memberRole = member.IsAdmin
                ? _localization.GetString("Sidebar_RoleAdmin", "Admin")
                : MemberTitleName(member.Title);

            return $"{category} · {memberRole}";
        }
    }

    public void Initialize(Group group)
    {
        // A null or empty id skips Start, leaving the session untouched.
        if (!string.IsNullOrEmpty(group.Id))
        {
            Session.Start(group.Id, _authService.CurrentUser?.Uid);
        }
    }

    /// <summary>
    /// Matching is case-sensitive, and any unrecognized title falls back to the plain member label.
    /// </summary>
    private string MemberTitleName(string title) => title switch
    {
        "treasurer" => _localization.GetString("MemberTitle_Treasurer", "Kasserer"),
        "coach" => _localization.GetString("MemberTitle_Coach", "Træner"),
        "teamLeader" => _localization.GetString("MemberTitle_TeamLeader", "Holdleder"),
        "leader" => _localization.GetString("MemberTitle_Leader", "Leder"),
        _ => _localization.GetString("Sidebar_RoleMember", "Medlem")
    };
}
