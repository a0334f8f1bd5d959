using System;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    /// <summary>
    /// This class defines an enum with the compatible modules that can be used with the target framework.
    /// </summary>
    class TargetFramework
    {
        /// <summary>
        /// Instances are compared by reference, so these three must stay the only instances. Parse
        /// always returns one of them.
        /// </summary>
        public static readonly TargetFramework NetFramework = new TargetFramework("NETFRAMEWORK");
        public static readonly TargetFramework NetCore = new TargetFramework("NETCORE");
        public static readonly TargetFramework Any = new TargetFramework("ANY");

        private readonly string frameworkStr;

        private TargetFramework(string framework)
        {
            frameworkStr = framework;
        }

        /// <summary>
        /// The framework of the executing client.
        /// </summary>
        public static TargetFramework MyFramework => NetFramework;

        /// <summary>
        /// Parse a string and return the corresponding TargetFramework.
        /// </summary>
        public static TargetFramework Parse(string framework)
        {
            // Parsing ignores case. A null string throws NullReferenceException and an unknown
            // value throws ArgumentException.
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

        public bool Equals(TargetFramework other)
        {
            return this == other;
        }

        /// <summary>
        /// Returns true if the given TargetFramework can be used together with this TargetFramework.
        /// </summary>
        public bool IsCompatible(TargetFramework framework)
        {
            // ANY on either side is compatible with everything, for example NetCore with Any.
            // Otherwise both sides must be the same instance.
            if (this == Any || framework == Any || Equals(framework))
            {
                return true;
            }

            return false;
        }

        public static TargetFramework GetDefaultFrameworkForElements()
        {
            return Any;
        }

        /// <summary>
        /// Linux maps to NetCore, Universal to Any, and every other platform to NetFramework.
        /// </summary>
        public static TargetFramework GetDefaultFrameworkForPkdescFile(IntendedPlatform platform)
        {
            if (platform.Equals(IntendedPlatform.Linux))
            {
                return NetCore;
            }
            else
            {
                if (platform.Equals(IntendedPlatform.Universal))
                {
                    return Any;
                }
                else
                {
                    return NetFramework;
                }
            }
        }

        internal bool IsCompatible(ServerModule module)
        {
            return IsCompatible(module.TargetFramework);
        }
    }
}
