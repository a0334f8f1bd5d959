using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    /// <summary>
    /// An object containing information about a user.
    /// </summary>
    [ApiVersion("10.4.0")]
    public sealed class UserContext
    {
        /// <summary>
        /// User roles.
        /// </summary>
        [ApiVersion("10.4.0")]
        public enum Role
        {
            /// <summary>
            /// Administrator role.
            /// </summary>
            [ApiVersion("10.4.0")]
            Administrator,
            /// <summary>
            /// Deployment administrator role.
            /// </summary>
            [ApiVersion("10.4.0")]
            DeploymentAdministrator,
            /// <summary>
            /// Diagnostics administrator role.
            /// </summary>
            [ApiVersion("10.4.0")]
            DiagnosticsAdministrator,
            /// <summary>
            /// Library administrator role.
            /// </summary>
            [ApiVersion("10.4.0")]
            LibraryAdministrator,
            /// <summary>
            /// Scheduled updates executor role.
            /// </summary>
            [ApiVersion("10.4.0")]
            ScheduledUpdatesExecutor,
            /// <summary>
            /// Scheduling and routing administrator role.
            /// </summary>
            [ApiVersion("10.4.0")]
            SchedulingAndRoutingAdministrator,
            /// <summary>
            /// TSAS users executor role.
            /// </summary>
            [ApiVersion("10.4.0")]
            AutomationServicesExecutor,
            /// <summary>
            /// Script author administrator role.
            /// </summary>
            [ApiVersion("10.4.0")]
            ScriptAuthorAdministrator,
            /// <summary>
            /// Custom query administrator role.
            /// </summary>
            [ApiVersion("10.4.0")]
            CustomQueryAuthor,
        }


        private readonly EltenoPrincipal principal;

        internal UserContext(EltenoPrincipal principal)
        {
            // Throws on a null principal, so every member below can dereference principal without
            // a check.
            Robustness.ValidateArgumentNotNull("principal", principal);

            this.principal = principal;
        }

        /// <summary>
        /// Gets the domain of the user.
        /// </summary>
        [ApiVersion("10.4.0")]
        public string Domain
        {
            get
            {
                return principal.Domain;
            }
        }

        /// <summary>
        /// Gets the username.
        /// </summary>
        [ApiVersion("10.4.0")]
        public string Username
        {
            get
            {
                return principal.EltenoIdentity.Name;
            }
        }

        /// <summary>
        /// Gets the display name of the user.
        /// </summary>
        [ApiVersion("10.4.0")]
        public string DisplayName
        {
            get
            {
                return principal.EltenoIdentity.DisplayName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this user is known to the Elteno.Services.Security.AclService.
        /// True means the user was authenticated. False means guest or anonymous.
        /// </summary>
        [ApiVersion("10.4.0")]
        public bool IsAuthenticated
        {
            get
            {
                return principal.Identity.IsAuthenticated;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user is a member of the specified role.
        /// </summary>
        [ApiVersion("10.4.0")]
        public bool IsInRole(Role role)
        {
            return principal.IsInRole(ToInternal(role));
        }

        /// <summary>
        /// Gets the collection of groups to which the user belongs.
        /// This list is not necessarily complete.
        /// Currently only local groups - that is, groups that the Elteno.Services.Security.AclService knows about - are listed.
        /// </summary>
        /// <remarks>
        /// Example: If 'user A' belongs to 'group B', which is a member of 'group C',
        /// and 'group C' is a member of 'group D', then the groups 'B', 'C', and 'D'
        /// appear in the 'user A' user property 'Groups' in the administration module.
        /// In this case, however, only 'group B' and 'group C' are listed here,
        /// because only 'group B' and 'group C' are considered to be local groups.
        /// </remarks>
        [ApiVersion("10.4.0")]
        public ICollection<string> Groups
        {
            get
            {
                return principal.Groups;
            }
        }

        /// <summary>
        /// Maps the public role enum onto the internal Services.Role. The names match except
        /// AutomationServicesExecutor, which maps to TsasUsersExecutor.
        /// </summary>
        internal static Dxp.Services.Role ToInternal(Role role)
        {
            switch (role)
            {
                case Role.Administrator:
                    return Dxp.Services.Role.Administrator;
                case Role.DeploymentAdministrator:
                    return Dxp.Services.Role.DeploymentAdministrator;
                case Role.DiagnosticsAdministrator:
                    return Dxp.Services.Role.DiagnosticsAdministrator;
                case Role.LibraryAdministrator:
                    return Dxp.Services.Role.LibraryAdministrator;
                case Role.ScheduledUpdatesExecutor:
                    return Dxp.Services.Role.ScheduledUpdatesExecutor;
                case Role.SchedulingAndRoutingAdministrator:
                    return Dxp.Services.Role.SchedulingAndRoutingAdministrator;
                case Role.AutomationServicesExecutor:
                    return Dxp.Services.Role.TsasUsersExecutor;
                case Role.ScriptAuthorAdministrator:
                    return Dxp.Services.Role.ScriptAuthorAdministrator;
                case Role.CustomQueryAuthor:
                    return Dxp.Services.Role.CustomQueryAuthor;
                default:
                    // A value outside the listed cases, such as a cast integer or a role added to
                    // the enum without a case here, throws rather than mapping to some other role.
                    throw new EnumNotImplementedException<Role>(role, "UserContext.ToInternal()");
            }
        }
    }
}
