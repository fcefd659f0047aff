/*
 * Options for narrowing a member list by role, or All.
 */
namespace Zentevio.Core.ViewModels.Members;

public enum MemberRoleFilter
{
    All,
    Admins,
    Moderators,
    Guardians,
    Children,
}
