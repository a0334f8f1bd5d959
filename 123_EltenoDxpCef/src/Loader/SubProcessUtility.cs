using System;

namespace Elteno.Dxp.Cef.Loader
{
    /// <summary>
    /// Reads the command line that CEF starts a child process with.
    /// </summary>
    internal static class SubProcessUtility
    {
        private const string TypeSwitch = "--type=";

        /// <summary>
        /// Gets the process type from the first --type= switch; "--type=gpu-process" gives Gpu.
        /// </summary>
        public static SubProcessType GetProcessType(string[] args)
        {
            foreach (var arg in args ?? new string[0])
            {
                if (arg == null || !arg.StartsWith(TypeSwitch, StringComparison.Ordinal))
                    continue;

                switch (arg.Substring(TypeSwitch.Length))
                {
                    case "renderer":
                        return SubProcessType.Renderer;
                    case "gpu-process":
                        return SubProcessType.Gpu;
                    case "utility":
                        return SubProcessType.Utility;
                    default:
                        return SubProcessType.Other;
                }
            }

            return SubProcessType.None;
        }
    }
}
