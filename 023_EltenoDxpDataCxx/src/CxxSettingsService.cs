namespace Elteno.Dxp.Data.Cxx
{
    using System;
    using System.Globalization;
    using log4net;
    using Elteno.Dxp.Data.Cxx.Internal;
    using Elteno.Dxp.Data.Formats.Stdf;

    /// <summary>
    /// Cxx settings service.
    /// </summary>
    internal sealed class CxxSettingsService
    {
        #region Fields

        private static readonly ILog Log = LogManager.GetLogger(typeof(CxxSettingsService));
        private readonly CxxSession session;

        #endregion

        #region Constructors and Destructors

        public CxxSettingsService(CxxSession session)
        {
            this.session = session;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Removes the setting on the CXX side
        /// </summary>
        /// <param name="setting">Setting to remove.</param>
        public void RemoveSetting(string setting)
        {
            NativeMethods.Instance.SettingsServiceRemoveSetting(session.Handle, setting);
            // The format string is missing the closing quote after the name, and this affects only
            // the log text.
            Log.DebugFormat("Removed setting '{0}", setting);
        }

        /// <summary>
        /// Sets a bool setting on the CXX side.
        /// </summary>
        /// <param name="setting">Setting.</param>
        /// <param name="value">Value.</param>
        public void SetSettingBool(string setting, bool value)
        {
            NativeMethods.Instance.SettingsServiceSetBool(session.Handle, setting, value);
            Log.DebugFormat("Applied bool setting '{0}'='{1}'", setting, value);
        }

        /// <summary>
        /// Sets a double setting on the CXX side.
        /// </summary>
        /// <param name="setting">Setting.</param>
        /// <param name="value">Value.</param>
        public void SetSettingDouble(string setting, double value)
        {
            NativeMethods.Instance.SettingsServiceSetDouble(session.Handle, setting, value);
            Log.DebugFormat("Applied double setting '{0}'='{1}'", setting, value);
        }

        /// <summary>
        /// Sets a float setting on the CXX side.
        /// </summary>
        /// <param name="setting">Setting.</param>
        /// <param name="value">Value.</param>
        public void SetSettingFloat(string setting, float value)
        {
            NativeMethods.Instance.SettingsServiceSetFloat(session.Handle, setting, value);
            Log.DebugFormat("Applied float setting '{0}'='{1}'", setting, value);
        }

        /// <summary>
        /// Sets a long setting on the CXX side.
        /// </summary>
        /// <param name="setting">Setting.</param>
        /// <param name="value">Value.</param>
        public void SetSettingLong(string setting, long value)
        {
            NativeMethods.Instance.SettingsServiceSetLong(session.Handle, setting, value);
            Log.DebugFormat("Applied long setting '{0}'='{1}'", setting, value);
        }

        /// <summary>
        /// Sets a decimal setting on the CXX side.
        /// </summary>
        /// <param name="setting">Setting.</param>
        /// <param name="value">Value.</param>
        public void SetSettingDecimal(string setting, decimal value)
        {
            DecimalStruct valueStruct;
            valueStruct.Value = value;

            NativeMethods.Instance.SettingsServiceSetDecimal(session.Handle, setting, valueStruct);
            Log.DebugFormat("Applied decimal setting '{0}'='{1}'", setting, value);
        }

        /// <summary>
        /// Sets a date setting on the CXX side.
        /// </summary>
        /// <param name="setting">Setting.</param>
        /// <param name="value">Value.</param>
        public void SetSettingDate(string setting, DateTime value)
        {
            // Dates are sent as DateTime ticks reinterpreted as ulong.
            NativeMethods.Instance.SettingsServiceSetDate(session.Handle, setting, (ulong)value.Ticks);
            Log.DebugFormat("Applied date setting '{0}'='{1}'", setting, value);
        }

        /// <summary>
        /// Sets a string setting on the CXX side.
        /// </summary>
        /// <param name="setting">Setting.</param>
        /// <param name="value">Value.</param>
        public void SetSettingString(string setting, string value)
        {
            NativeMethods.Instance.SettingsServiceSetString(session.Handle, setting, value);
            Log.DebugFormat("Applied string setting '{0}'='{1}'", setting, value);
        }

        /// <summary>
        /// Sets a int setting on the CXX side.
        /// </summary>
        /// <param name="setting">Setting.</param>
        /// <param name="value">Value.</param>
        public void SetSettingInt(string setting, int value)
        {
            NativeMethods.Instance.SettingsServiceSetInt(session.Handle, setting, value);
            Log.DebugFormat("Applied int setting '{0}'='{1}'", setting, value);
        }

        /// <summary>
        /// Sets a DateTime setting on the CXX side.
        /// </summary>
        /// <param name="setting">Setting.</param>
        /// <param name="value">Value.</param>
        public void SetSettingDateTime(string setting, DateTime value)
        {
            NativeMethods.Instance.SettingsServiceSetDateTime(session.Handle, setting, (ulong)value.Ticks);
            Log.DebugFormat("Applied datetime setting '{0}'='{1}'", setting, value);
        }

        /// <summary>
        /// Sets a DateTime/Time setting on the CXX side.
        /// </summary>
        /// <param name="setting">Setting.</param>
        /// <param name="value">Value.</param>
        public void SetSettingTime(string setting, DateTime value)
        {
            NativeMethods.Instance.SettingsServiceSetTime(session.Handle, setting, (ulong)value.Ticks);
            Log.DebugFormat("Applied time setting '{0}'='{1}'", setting, value);
        }

        /// <summary>
        /// Sets a TimeSpan setting on the CXX side.
        /// </summary>
        /// <param name="setting">Setting.</param>
        /// <param name="value">Value.</param>
        public void SetSettingTimeSpan(string setting, TimeSpan value)
        {
            // Goes through the same native time entry as SetSettingTime, sending the span's ticks.
            // A negative span wraps to a huge ulong.
            NativeMethods.Instance.SettingsServiceSetTime(session.Handle, setting, (ulong)value.Ticks);
            Log.DebugFormat("Applied timespan setting '{0}'='{1}'", setting, value);
        }

        /// <summary>
        /// Gets a description of the settings service.
        /// </summary>
        /// <returns>
        /// A description of the settings service.
        /// </returns>
        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "SettingsService");
        }

        #endregion
    }
}
