using System.Net;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.HttpClient {
    /// <summary>
    /// An authentication information object
    /// </summary>
    [FriendVisible(false)]
    internal sealed class AuthenticationInfo {
        private AuthenticationTarget target;
        private AuthenticationSchemes preferredScheme;
        private AuthenticationSchemes supportedSchemes;

        /// <summary>
        /// Gets or sets the supported schemes.
        /// </summary>
        /// <value>
        /// The supported schemes.
        /// </value>
        public AuthenticationSchemes SupportedSchemes {
            get {
                return supportedSchemes;
            }
            set {
                supportedSchemes = value;
            }
        }

        /// <summary>
        /// Gets or sets the preferred scheme.
        /// </summary>
        /// <value>
        /// The preferred scheme.
        /// </value>
        public AuthenticationSchemes PreferredScheme {
            get {
                return preferredScheme;
            }
            set {
                preferredScheme = value;
            }
        }

        /// <summary>
        /// Gets the target.
        /// </summary>
        /// <value>
        /// The target.
        /// </value>
        public AuthenticationTarget Target {
            get {
                return target;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationInfo"/> class.
        /// </summary>
        /// <param name="target">The target.</param>
        public AuthenticationInfo(AuthenticationTarget target) {
            // Rejects values that are not defined members of AuthenticationTarget before anything
            // is stored, so Target never holds an undefined number.
            Robustness.ValidateEnum("target", typeof(AuthenticationTarget), target);
            this.target = target;
            // Both scheme sets start as None; a new instance names no scheme until a caller
            // assigns SupportedSchemes and PreferredScheme.
            supportedSchemes = AuthenticationSchemes.None;
            preferredScheme = AuthenticationSchemes.None;
        }
    }
}
