using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Internal;
using System;
using System.Reflection;

namespace Elteno.Dxp.Loader
{
    /// <summary>
    /// Wraps the <see cref="Starter.Starter.WindowsSplash"/> for use with the internal Login APIs.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class StarterSplash : ISafeWindowHandle
    {
        private readonly object splash;

        public StarterSplash(object splash)
        {
            this.splash = splash;
        }

        /// <summary>
        /// Falls back to IntPtr.Zero when the splash has no GetSplashWindowPtr method.
        /// </summary>
        public IntPtr SafeWindowHandle => InvokeIfExist("GetSplashWindowPtr", IntPtr.Zero);

        public IntPtr Handle => SafeWindowHandle;

        public void SetProgressMessage(string message)
        {
            // A missing method is silently skipped, so the message is simply not shown.
            splash.GetType().GetMethod("SetProgressMessage")?.Invoke(splash, new object[] { message });
        }

        public void CloseFirstSplash()
        {
            splash.GetType().GetMethod("CloseFirstSplash")?.Invoke(splash, new object[] { });
        }

        #region Support patched starter

        /// <summary>
        /// Gets the currently displayed progress message, or <see cref="string.Empty"/> if
        /// the splash window does not support reading it back.
        /// </summary>
        /// <returns>The current progress message.</returns>
        public string GetProgressMessage()
        {
            return InvokeIfExist("GetProgressMessage", string.Empty);
        }

        /// <summary>
        /// Calls a public parameterless method by name, or returns defaultValue if it is absent; a
        /// result of another type makes the cast throw.
        /// </summary>
        private T InvokeIfExist<T>(string methodName, T defaultValue)
        {
            MethodInfo method = splash.GetType().GetMethod(methodName);

            return method == null
                ? defaultValue
                : (T)method.Invoke(splash, new object[] { });
        }
        #endregion //Support patched starter
    }
}
