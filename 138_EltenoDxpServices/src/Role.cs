using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Services
{
    /// <summary>
    /// Represents a user role managed by the server.
    /// </summary>
    internal class Role
    {
        /// <summary>
        /// Role representing an administrator.
        /// </summary>
        /// <remarks>
        /// Built-in role.
        /// </remarks>
        public static Role Administrator { get; } = new Role("Administrator");

        /// <summary>
        /// Role representing a user managing deployments.
        /// </summary>
        /// <remarks>
        /// Built-in role.
        /// </remarks>
        public static Role DeploymentAdministrator { get; } = new Role("Deployment Administrator");

        /// <summary>
        /// Role representing a user that is allowed to access the diagnistics page with the admin console.
        /// </summary>
        /// <remarks>
        /// Built-in role.
        /// </remarks>
        public static Role DiagnosticsAdministrator { get; } = new Role("Diagnostics Administrator");

        /// <summary>
        /// Role representing a user managing the library.
        /// </summary>
        /// <remarks>
        /// Built-in role.
        /// </remarks>
        public static Role LibraryAdministrator { get; } = new Role("Library Administrator");

        /// <summary>
        /// Role representing a user managing the web player.
        /// </summary>
        /// <remarks>
        /// Built-in role.
        /// </remarks>
        public static Role WebPlayerAdministrator { get; } = new Role("Web Player Administrator");

        /// <summary>
        /// Role representing a user allowed to execute automatic updates.
        /// </summary>
        /// <remarks>
        /// Built-in role.
        /// </remarks>
        public static Role ScheduledUpdatesExecutor { get; } = new Role("Scheduled Updates Users");

        /// <summary>
        /// Role representing a user managing scheduling and routing.
        /// </summary>
        /// <remarks>
        /// Built-in role.
        /// </remarks>
        public static Role SchedulingAndRoutingAdministrator { get; } = new Role("Scheduling and Routing Administrator");

        /// <summary>
        /// Role representing a user that is allowed to use TSAS.
        /// </summary>
        /// <remarks>
        /// Built-in role.
        /// </remarks>
        public static Role TsasUsersExecutor { get; } = new Role("Automation Services Users");

        /// <summary>
        /// Role representing a user allowed to author scripts.
        /// </summary>
        /// <remarks>
        /// Built-in role.
        /// </remarks>
        public static Role ScriptAuthorAdministrator { get; } = new Role("Script Author");

        /// <summary>
        /// Role representing a user allowed to add custom query references in information links.
        /// </summary>
        /// <remarks>
        /// Built-in role.
        /// </remarks>
        public static Role CustomQueryAuthor { get; } = new Role("Custom Query Author");

        /// <summary>
        /// Keyed by the exact display text, so lookups in TryGetRole are case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, Role> Roles = new Dictionary<string, Role>
            {
                { Administrator.Value, Administrator },
                { DeploymentAdministrator.Value, DeploymentAdministrator },
                { DiagnosticsAdministrator.Value, DiagnosticsAdministrator },
                { LibraryAdministrator.Value, LibraryAdministrator },
                { WebPlayerAdministrator.Value, WebPlayerAdministrator },
                { ScheduledUpdatesExecutor.Value, ScheduledUpdatesExecutor },
                { SchedulingAndRoutingAdministrator.Value, SchedulingAndRoutingAdministrator },
                { TsasUsersExecutor.Value, TsasUsersExecutor },
                { ScriptAuthorAdministrator.Value, ScriptAuthorAdministrator},
                { CustomQueryAuthor.Value, CustomQueryAuthor}
            };

        private Role(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The string presentation of the role.
        /// </summary>
        public string Value { get; }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // A Role equals another Role only by reference, and a string when its text matches
            // Value exactly.
            var role = obj as Role;
            if (role != null)
            {
                return Equals(role);
            }

            // Any other type becomes null here, and null never matches.
            return Equals(obj as string);
        }

        /// <summary>
        /// Compares this role with a string for equality.
        /// </summary>
        public bool Equals(string other)
        {
            if (string.IsNullOrEmpty(other))
            {
                return false;
            }

            // Ordinal, so "administrator" does not match "Administrator".
            return Value.Equals(other, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Compares two roles for equality.
        /// </summary>
        public bool Equals(Role other)
        {
            // Instances come only from the private constructor used for the static built-in roles,
            // so reference equality matches equality by value.
            return ReferenceEquals(this, other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Hashes Value ordinally so that the hash agrees with the string comparison in Equals.
            return Value.GetHashCodeOrdinal();
        }
        
        /// <inheritdoc />
        public override string ToString()
        {
            return Value;
        }

        /// <summary>
        /// Maps a string to a <see cref="Role"/>.
        /// </summary>
        /// <param name="roleText">The string to map</param>
        /// <param name="role">The correct <see cref="Role"/> for the specified string.</param>
        /// <returns>True if mapping was successful.</returns>
        public static bool TryGetRole(string roleText, out Role role)
        {
            // Null or empty text gives false with a null role instead of reaching the dictionary
            // lookup.
            if (string.IsNullOrEmpty(roleText))
            {
                role = null;
                return false;
            }

            return Roles.TryGetValue(roleText, out role);
        }

        /// <remarks>
        /// This method is used for testing purposes only and should not be used otherwise.
        /// </remarks>
        /// <returns>All roles.</returns>
        internal static Role[] GetAllRolesForTest()
        {
            return Roles.Values.ToArray();
        }
    }
}
