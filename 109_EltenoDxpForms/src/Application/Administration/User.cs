using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using ZalviniaUserPrincipal = Elteno.Dxp.Services.ZalviniaSoapServices.UserPrincipal;

namespace Elteno.Dxp.Forms.Application.Administration
{
    /// <summary>
    /// A single user in the administration system.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [System.Diagnostics.DebuggerDisplay("User {Name}")]
    internal class User : IPrincipal
    {
        #region member variables

        /// <summary>
        /// Only the ZalviniaUserPrincipal constructor sets these flags; users built from a name alone
        /// are disabled, unlocked and not fixed.
        /// </summary>
        private readonly bool enabledField;
        private readonly bool lockedField;
        private readonly bool isFixedUser;
        private readonly Principal principal;
        #endregion

        #region constructors

        /// <summary>
        /// Creates a new User instance with the default domain.
        /// </summary>
        /// <param name="name">The user name.</param>
        /// <exception cref="ArgumentException">If <paramref name="name"/> contains an illegal character.</exception>
        public User(string name)
        {
            // Any name validation, and the ArgumentException for illegal characters, happens
            // inside Principal.
            principal = new Principal(name);
        }

        /// <summary>
        /// Creates a new User instance with the default domain.
        /// </summary>
        /// <param name="name">The user name.</param>
        /// <param name="id">The identifier of the user in the ZALVINIA.</param>
        /// <exception cref="ArgumentException">If <paramref name="name"/> contains an illegal character.</exception>
        public User(string name, string id)
        {
            principal = new Principal(name, id);
        }

        /// <summary>
        /// Creates a new User instance filled with data from given UserPrincipal.
        /// </summary>
        /// <param name="user">A UserPrincipal object to create the User from.</param>
        public User(ZalviniaUserPrincipal user)
        {
            principal = new Principal(user);
            enabledField = user.enabled;
            lockedField = user.locked;
            this.isFixedUser = user.@fixed;
        }
        #endregion

        /// <summary>
        /// Gets a boolean indicating if the user is enabled or not.
        /// </summary>
        public bool Enabled
        {
            get { return enabledField; }
        }

        /// <summary>
        /// Gets a boolean indicating if the user is locked or not.
        /// </summary>
        public bool Locked
        {
            get { return lockedField; }
        }

        /// <summary>
        /// Gets a boolean indicating if the user is system user or not.
        /// </summary>
        public bool Fixed
        {
            get { return isFixedUser; }
        }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        /// <exception cref="ArgumentException"> If <paramref name="value"/> contains an illegal character.</exception>
        public string Name
        {
            get { return principal.Name; }
            set { principal.Name = value; }
        }

        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        public string Id
        {
            get { return principal.Id; }
            set { principal.Id = value; }
        }

        /// <summary>
        /// Gets or sets the domain.
        /// </summary>
        /// <exception cref="ArgumentNullException"> If <paramref name="value"/> is null or empty.</exception>
        public string DomainName
        {
            get { return principal.DomainName; }
            set { principal.DomainName = value; }
        }

        /// <summary>
        /// Gets or sets the user principal name,
        /// which is the concatenation of the <see cref="Name"/> and the <see cref="DomainName"/>.
        /// </summary>
        /// <exception cref="ArgumentException"> If <paramref name="value"/> is not in the expected form.</exception>
        public string UserFriendlyCompositeName
        {
            get { return principal.UserFriendlyCompositeName; }
            set { principal.UserFriendlyCompositeName = value; }
        }

        /// <summary>
        /// Gets the domain-qualified name of the user with the format &lt;user&gt;@&lt;domain&gt;.
        /// </summary>
        public string CompositeName
        {
            // Built from the parts on every call; Name "ann" and DomainName "corp" give
            // "ann@corp". Unlike UserFriendlyCompositeName it always uses this form and cannot be
            // set.
            get { return principal.Name + "@" + principal.DomainName; }
        }

        /// <summary>
        /// Gets or sets the display name of the user, e.g. full name or nickname.
        /// </summary>
        public string DisplayName
        {
            get { return principal.DisplayName; }
            set { principal.DisplayName = value; }
        }

        /// <summary>
        /// Gets or sets the email of the user.
        /// </summary>
        public string Email
        {
            get { return principal.Email; }
            set { principal.Email = value; }
        }

        /// <summary>
        /// Gets <c>DisplayName</c> and <c>UserFriendlyCompositeName</c> of the user in suitable type
        /// </summary>
        public string UserAndDisplayName
        {
            // A whitespace-only display name counts as missing. DisplayName "Ann Lee" gives "Ann
            // Lee (ann@corp)"; with no display name only the composite name is returned.
            get { return !string.IsNullOrWhiteSpace(DisplayName) ? Localization.FormatInvariant("{0} ({1})", DisplayName, UserFriendlyCompositeName) : UserFriendlyCompositeName; }
        }

        /// <summary>
        /// Gets a boolean that is false for users and true for groups.
        /// </summary>
        public bool IsGroup
        {
            // A user never has members, so the containment checks below always return false.
            get { return false; }
        }

        /// <summary>
        /// Gets a boolean that is true for users and false for groups.
        /// </summary>
        public bool IsUser
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this principal should be hidden from non-privileged users.
        /// </summary>
        public bool Hidden
        {
            get { return principal.Hidden; }
            set { principal.Hidden = value; }
        }

        #region IPrincipal Members

        /// <summary>
        /// Gets a value indicating whether the current user contains the specified
        /// user, group or principal among his descendants or himself in their unique context.
        /// </summary>
        /// <param name="item">
        /// The user, group or principal to check.
        /// </param>
        /// <returns>
        /// Current implementation always returns false for a <see cref="User"/>.
        /// </returns>
        public bool ContainsById(IPrincipal item)
        {
            // A user has no descendants, so this is false even when item is this same user.
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the current user contains the specified
        /// user, group or principal among his descendants in their unique context.
        /// </summary>
        /// <param name="item">
        /// The user or group to check.
        /// </param>
        /// <returns>
        /// Current implementation always returns false for a <see cref="User"/>.
        /// </returns>
        public bool ContainsBelowById(IPrincipal item)
        {
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the current user is equal to the specified user or principal in their unique context.
        /// </summary>
        /// <param name="other">
        /// The user or principal to be compared with the current user.
        /// </param>
        /// <returns>
        /// True if the specified user object is equal to the current user object; otherwise, false.
        /// </returns>
        public bool EqualsById(IPrincipal other)
        {
            // Equality is decided by identifier, so two User objects with different names but the
            // same Id count as equal.
            return principal.EqualsById(other);
        }

        /// <summary>
        /// Gets a value indicating whether the current user is equal to the specified user or principal in their unique context.
        /// </summary>
        /// <param name="id">
        /// The Id of the user or principal to be compared with the current user.
        /// </param>
        /// <returns>
        /// True if the specified Id is equal to the Id of the current user object; otherwise, false.
        /// </returns>
        public bool EqualsById(string id)
        {
            return principal.EqualsById(id);
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Gets an enumerator being able to enumerate an empty sequence.
        /// </summary>
        /// <returns>
        /// An empty enumerator object.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumeration goes to the wrapped Principal, and its documented result is an empty
            // sequence of members.
            return principal.GetEnumerator();
        }

        #endregion

        #region IEnumerable<IPrincipal> Members

        /// <summary>
        /// Gets an enumerator being able to enumerate an empty sequence.
        /// </summary>
        /// <returns>
        /// An enumerator object not allowing enumeration.
        /// </returns>
        public IEnumerator<IPrincipal> GetEnumerator()
        {
            return principal.GetEnumerator();
        }

        #endregion
    }
}
