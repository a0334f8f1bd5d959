using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Scripting
{
    /// <summary>
    /// A script language and version: IronPython 2.0.2, IronPython 2.7 or JavaScript. Scripts are
    /// stored with the name and the version of their language.
    /// </summary>
    [NotPersisted]
    [ApiVersion("3.3.0")]
    public sealed class ScriptLanguage : IEquatable<ScriptLanguage>
    {
        private const string IronPythonName = "IronPython";
        private const string JavaScriptName = "JavaScript";

        /// <summary>
        /// IronPython 2.0.2.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static readonly ScriptLanguage IronPython202 = new ScriptLanguage(IronPythonName, "2.0.2", "2.0.2");

        /// <summary>
        /// IronPython 2.7.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static readonly ScriptLanguage IronPython27 = new ScriptLanguage(IronPythonName, "2.7", "2.7");

        /// <summary>
        /// JavaScript, which has no version.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static readonly ScriptLanguage JavaScript = new ScriptLanguage(JavaScriptName, string.Empty, string.Empty);

        private readonly string language;
        private readonly string version;
        private readonly string displayVersion;

        private ScriptLanguage(string language, string version, string displayVersion)
        {
            this.language = language;
            this.version = version;
            this.displayVersion = displayVersion;
        }

        /// <summary>
        /// Gets the IronPython version new scripts are written in.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static ScriptLanguage DefaultIronPythonVersion
        {
            get { return IronPython27; }
        }

        /// <summary>
        /// Gets all IronPython versions, oldest first.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static IEnumerable<ScriptLanguage> AllIronPythonVersions
        {
            get { return new[] { IronPython202, IronPython27 }; }
        }

        /// <summary>
        /// Gets the name of the language, as stored with a script.
        /// </summary>
        [ApiVersion("3.3.0")]
        public string Language
        {
            get { return language; }
        }

        /// <summary>
        /// Gets the version of the language, as stored with a script; empty for JavaScript.
        /// </summary>
        [ApiVersion("3.3.0")]
        public string Version
        {
            get { return version; }
        }

        /// <summary>
        /// Gets the version as shown to the user.
        /// </summary>
        [ApiVersion("3.3.0")]
        public string DisplayVersion
        {
            get { return displayVersion; }
        }

        /// <summary>
        /// Gets the language stored under the name and version. Scripts stored without a language
        /// are IronPython 2.0.2 scripts, and IronPython stored without a version is 2.0.2 as well;
        /// an unknown language or version gets an instance of its own.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static ScriptLanguage GetInstance(string languageName, string languageVersion)
        {
            languageName = languageName ?? string.Empty;
            languageVersion = languageVersion ?? string.Empty;
            if (languageName.Length == 0 || (languageName == IronPythonName && languageVersion.Length == 0))
            {
                return IronPython202;
            }

            if (languageName == JavaScriptName)
            {
                return JavaScript;
            }

            foreach (ScriptLanguage ironPython in AllIronPythonVersions)
            {
                if (languageName == ironPython.language && languageVersion == ironPython.version)
                {
                    return ironPython;
                }
            }

            return new ScriptLanguage(languageName, languageVersion, languageVersion);
        }

        /// <summary>
        /// Tells whether this is a version of IronPython.
        /// </summary>
        [ApiVersion("3.3.0")]
        public bool IsIronPython()
        {
            return language == IronPythonName;
        }

        /// <summary>
        /// Tells whether the other is the same language, in any version.
        /// </summary>
        [ApiVersion("3.3.0")]
        public bool IsSameLanguageAs(ScriptLanguage other)
        {
            return other != null && language == other.language;
        }

        /// <summary>
        /// Gets the language and version as shown to the user, like "IronPython 2.7".
        /// </summary>
        [ApiVersion("3.3.0")]
        public string GetDisplayString()
        {
            return displayVersion.Length == 0 ? language : language + " " + displayVersion;
        }

        /// <inheritdoc />
        public bool Equals(ScriptLanguage other)
        {
            return other != null && language == other.language && version == other.version;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as ScriptLanguage);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(language) ^ StringComparer.Ordinal.GetHashCode(version);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return GetDisplayString();
        }
    }
}
