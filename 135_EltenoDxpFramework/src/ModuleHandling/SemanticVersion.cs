using System;
using System.Globalization;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    /// <summary>
    /// A version of the form major.minor.patch with an optional pre-release label, e.g. "6.0.5" or
    /// "6.0.0-preview.3", as used for the folders of installed .NET runtimes.
    /// </summary>
    internal sealed class SemanticVersion : IEquatable<SemanticVersion>
    {
        private readonly string text;

        private SemanticVersion(string text, int major, int minor, int patch, string preRelease)
        {
            this.text = text;
            this.SemanticVersionTuple = (major, minor, patch);
            this.PreRelease = preRelease;
        }

        /// <summary>
        /// Gets the major, minor and patch numbers, which order versions.
        /// </summary>
        public (int Major, int Minor, int Patch) SemanticVersionTuple { get; }

        /// <summary>
        /// Gets the pre-release label, or null for a release.
        /// </summary>
        public string PreRelease { get; }

        /// <summary>
        /// Parses a version such as "6.0.5" or "6.0.0-preview.3". A missing minor or patch number
        /// counts as 0; a part that is not a number throws <see cref="FormatException"/>.
        /// </summary>
        public static SemanticVersion Create(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            int dash = text.IndexOf('-');
            string numbers = dash >= 0 ? text.Substring(0, dash) : text;
            string preRelease = dash >= 0 ? text.Substring(dash + 1) : null;
            string[] parts = numbers.Split('.');
            int major = int.Parse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture);
            int minor = parts.Length > 1 ? int.Parse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture) : 0;
            int patch = parts.Length > 2 ? int.Parse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture) : 0;
            return new SemanticVersion(text, major, minor, patch, preRelease);
        }

        /// <summary>
        /// Tells whether a runtime of this version can serve code built for <paramref name="other"/>:
        /// the major and minor numbers must match, and a pre-release cannot serve a release. Any
        /// version is compatible with null.
        /// </summary>
        public bool IsCompatible(SemanticVersion other)
        {
            if (other == null)
            {
                return true;
            }

            return this.SemanticVersionTuple.Major == other.SemanticVersionTuple.Major
                && this.SemanticVersionTuple.Minor == other.SemanticVersionTuple.Minor
                && (this.PreRelease == null || other.PreRelease != null);
        }

        public static bool operator ==(SemanticVersion left, SemanticVersion right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SemanticVersion left, SemanticVersion right)
        {
            return !Equals(left, right);
        }

        public bool Equals(SemanticVersion other)
        {
            return !ReferenceEquals(other, null)
                && this.SemanticVersionTuple.Equals(other.SemanticVersionTuple)
                && string.Equals(this.PreRelease, other.PreRelease, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SemanticVersion);
        }

        public override int GetHashCode()
        {
            return this.SemanticVersionTuple.GetHashCode();
        }

        /// <summary>
        /// Returns the version as it was given, so it names the runtime folder it was read from.
        /// </summary>
        public override string ToString()
        {
            return this.text;
        }
    }
}
