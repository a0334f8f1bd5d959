/*
 * Translates principals in both directions between the framework's User/Group classes and the
 * SOAP-side UserPrincipal/GroupPrincipal types. It picks the conversion by runtime type: users are
 * tested first and everything else is treated as a group.
 */
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Framework.UserDirectory
{
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal static class UserDirectoryUtil
    {
        internal static EltenoPrincipal ConvertPrincipal(ServerPrincipal principal)
        {
            if (principal == null)
                return null;

            var user = principal as User;
            if (user != null)
                return ConvertUser(user);

            // Any non-null principal that is not a User must be a Group, or this cast throws
            // InvalidCastException.
            return ConvertGroup((Group)(object)principal);
        }

        internal static ServerPrincipal ConvertPrincipal(EltenoPrincipal principal)
        {
            if ((object)principal == null)
                return null;

            var user = (object)principal as UserPrincipal;
            if ((object)user != null)
                return ConvertUser(user);

            return ConvertGroup((GroupPrincipal)(object)principal);
        }

        /// <summary>
        /// All six server-side fields are copied, and null input gives null.
        /// </summary>
        internal static User ConvertUser(UserPrincipal user)
        {
            return user != null ? new User(user.guid, user.name, user.domainName, user.compositeName, user.displayName, user.email) : null;
        }
        internal static Group ConvertGroup(GroupPrincipal group)
        {
            return group != null ? new Group(group.guid, group.name, group.domainName, group.compositeName, group.displayName, group.email) : null;
        }

        /// <summary>
        /// Only the id and name go outward, so domain, composite name, display name and email are
        /// not carried back. A null user is not checked here; ConvertPrincipal screens out null
        /// first.
        /// </summary>
        internal static UserPrincipal ConvertUser(User user)
        {
            var userPrincipal = new UserPrincipal();
            userPrincipal.guid = user.Id;
            userPrincipal.name = user.Name;
            return userPrincipal;
        }

        internal static GroupPrincipal ConvertGroup(Group group)
        {
            var groupPrincipal = new GroupPrincipal();
            groupPrincipal.guid = group.Id;
            groupPrincipal.name = group.Name;
            groupPrincipal.immutableSpecified = false;
            return groupPrincipal;
        }

    }
}
