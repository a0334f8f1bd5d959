using System;
using System.Linq;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    /// <summary>
    /// A closed set of three instances with a private constructor, so reference equality is the
    /// same as value equality.
    /// </summary>
    internal class TargetFramework
    {
        public static readonly TargetFramework NetFramework = new TargetFramework("NETFRAMEWORK");
        public static readonly TargetFramework NetCore = new TargetFramework("NETCORE");
        public static readonly TargetFramework Any = new TargetFramework("ANY");

        private readonly string frameworkStr;

        private TargetFramework(string framework)
        {
            this.frameworkStr = framework;
        }

        /// <summary>
        /// Always NetFramework in this build.
        /// </summary>
        public static TargetFramework MyFramework { get { return NetFramework;}}

        public static TargetFramework Parse(string framework)
        {
            // Case-insensitive, so "netcore" and "NetCore" both parse. A null argument throws
            // NullReferenceException.
            switch (framework.ToUpperInvariant())
            {
                case "NETFRAMEWORK":
                    return NetFramework;
                case "NETCORE":
                    return NetCore;
                case "ANY":
                    return Any;
                default:
                    throw new ArgumentException("Unknown value for TargetFramework: " + framework);
            }
        }
        
        public override string ToString()
        {
            return frameworkStr;
        }

        /// <summary>
        /// Reference comparison. It is safe only because instances are never created outside the
        /// three statics.
        /// </summary>
        public bool Equals(TargetFramework other)
        {
            return this == other;
        }

        /// <summary>
        /// Checks whether or not two TargetFramework are compatible. 
        /// Any.IsCompatible(Any) = true
        /// Any.IsCompatible(X) = true
        /// X.IsCompatible(Any) = true
        /// X.IsCompatible(X) = true
        /// X.IsCompatible(Y) = false
        /// </summary>
        /// <param name="framework">The other TargetFramework to check against.</param>
        /// <returns>True if compatible</returns>
        public bool IsCompatible(TargetFramework framework)
        {
            if (this == Any || framework == Any || this.Equals(framework))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the default target framework which should be used for client retrival of nodes and elements
        /// if nothing else is specified.
        /// </summary>
        /// <returns>TargetFramework.Any</returns>
        public static TargetFramework GetDefaultFrameworkForElements()
        {
            return Any;
        }

        /// <summary>
        /// Gets the default target framework which should be used if it is not specified in a pkdesc file.
        /// Files written by newer version of Elteno Builder will have a specific targetframework node in
        /// them and will not need this. Target Framework values will be the same as what is
        /// written to the manifest files when a pkg is built.
        /// This was introduced in Elteno 7.14 so only when when building clients for this version or newer will
        /// a pkdesc ever not include the target framework.
        /// </summary>
        /// <returns>The default target framework for the input target platform</returns>
        public static TargetFramework GetDefaultFrameworkForPkdescFile(IntendedPlatform platform)
        {
            // The default is netcore if building for linux, any if building for universal
            // and netframework otherwise.
            if (platform.Equals(IntendedPlatform.Linux)) return NetCore;
            // Any platform other than Linux or Universal defaults to NetFramework.
            if (platform.Equals(IntendedPlatform.Universal)) return Any;
            return NetFramework;
        }
    }
}
