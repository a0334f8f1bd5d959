/*
 * Holds typed name/value settings that are parsed from text and pushed into a CxxSettingsService.
 * Parse reads one setting per line in the form name:type:value. It matches the type against the
 * available data types without regard to case, converts the value, and builds the setting through
 * the CxxSettingsCreator visitor. Set dispatches through the CxxSettingsSetter visitor to the
 * typed setter for the setting's data type. Both visitors reject the Undefined and Binary types
 * with InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using log4net;

namespace Elteno.Dxp.Data.Cxx {

	internal class CxxSetting {
		private readonly string name;
		private readonly object value;
		private readonly DataType dataType;

		/// <summary>
		/// Each visit unboxes Value to one exact CLR type, so Set relies on Value holding that type
		/// for its DataType; an Integer setting must hold a boxed int, and any other boxed type
		/// throws InvalidCastException.
		/// </summary>
		private class CxxSettingsSetter : IDataTypeVisitor {
			private readonly CxxSetting setting;
			private readonly CxxSettingsService service;

			public CxxSettingsSetter(CxxSettingsService service, CxxSetting setting) {
				this.setting = setting;
				this.service = service;
			}

			public void VisitUndefined() {
				throw new InvalidOperationException("Undefined data type not supported.");
			}

			public void VisitString() {
				this.service.SetSettingString(this.setting.Name, (string)this.setting.Value);
			}

			public void VisitInteger() {
				this.service.SetSettingInt(this.setting.Name, (int)this.setting.Value);
			}
			
			public void VisitReal() {
				this.service.SetSettingDouble(this.setting.Name, (double)this.setting.Value);
			}
			
			/// <summary>
			/// Date, DateTime and Time all carry a DateTime value, but each goes to its own service
			/// setter.
			/// </summary>
			public void VisitDate() {
				this.service.SetSettingDate(this.setting.Name, (DateTime)this.setting.Value);
			}
			
			public void VisitDateTime() {
				this.service.SetSettingDateTime(this.setting.Name, (DateTime)this.setting.Value);
			}
			
			public void VisitTime() {
				this.service.SetSettingTime(this.setting.Name, (DateTime)this.setting.Value);
			}
			
			public void VisitCurrency() {
				this.service.SetSettingDecimal(this.setting.Name, (decimal)this.setting.Value);
			}
			
			public void VisitBinary() {
				throw new InvalidOperationException("Binary data type not supported.");
			}
			
			public void VisitBoolean() {
				this.service.SetSettingBool(this.setting.Name, (bool)this.setting.Value);
			}
			
			public void VisitLongInteger() {
				this.service.SetSettingLong(this.setting.Name, (long)this.setting.Value);
			}

			public void VisitTimeSpan() {
				this.service.SetSettingTimeSpan(this.setting.Name, (TimeSpan)this.setting.Value);
			}

			public void VisitSingleReal() {
				this.service.SetSettingFloat(this.setting.Name, (float)this.setting.Value);
			}
		}

		/// <summary>
		/// Pairs the parsed name and value with the DataType of the visited branch; the value
		/// itself passes through unchanged.
		/// </summary>
		private class CxxSettingsCreator : IDataTypeVisitor<CxxSetting> {
			private readonly object value;
			private readonly string name;

			public CxxSettingsCreator(string name, object value) {
				this.value = value;
				this.name = name;
			}
			
			public CxxSetting VisitUndefined() {
				throw new InvalidOperationException("Undefined data type not supported.");
			}
			
			public CxxSetting VisitString() {
				return new CxxSetting(this.name, this.value, DataType.String);
			}
			
			public CxxSetting VisitInteger() {
				return new CxxSetting(this.name, this.value, DataType.Integer);
			}
			
			public CxxSetting VisitReal() {
				return new CxxSetting(this.name, this.value, DataType.Real);
			}
			
			public CxxSetting VisitDate() {
				return new CxxSetting(this.name, this.value, DataType.Date);
			}
			
			public CxxSetting VisitDateTime() {
				return new CxxSetting(this.name, this.value, DataType.DateTime);
			}
			
			public CxxSetting VisitTime() {
				return new CxxSetting(this.name, this.value, DataType.Time);
			}
			
			public CxxSetting VisitCurrency() {
				return new CxxSetting(this.name, this.value, DataType.Currency);
			}
			
			public CxxSetting VisitBinary() {
				throw new InvalidOperationException("Binary data type not supported.");
			}
			
			public CxxSetting VisitBoolean() {
				return new CxxSetting(this.name, this.value, DataType.Boolean);
			}
			
			public CxxSetting VisitLongInteger() {
				return new CxxSetting(this.name, this.value, DataType.LongInteger);
			}

			public CxxSetting VisitTimeSpan() {
				return new CxxSetting(this.name, this.value, DataType.TimeSpan);
			}
			public CxxSetting VisitSingleReal() {
				return new CxxSetting(this.name, this.value, DataType.SingleReal);
			}
		}

		/// <summary>
		/// The constructor is private, so instances come only from CxxSettingsCreator during Parse.
		/// </summary>
		private CxxSetting(string name, object value, DataType dataType) {
			this.name = name;
			this.value = value;
			this.dataType = dataType;
		}

		public string Name => this.name;
		public object Value => this.value;
		public DataType DataType => this.dataType;

		private static readonly ILog Log = LogManager.GetLogger(typeof (CxxSetting));

		/// <summary>
		/// This is a lazy iterator, so nothing is parsed until the result is enumerated; null,
		/// empty or whitespace input yields no settings.
		/// </summary>
		public static IEnumerable<CxxSetting> Parse(string settings) {
			if (string.IsNullOrWhiteSpace(settings)) {
				yield break;
			}

			// Empty lines are dropped, and both Unix and Windows line endings separate entries.
			string[] settingStrings = settings.Split(new string[] {"\n", "\r\n"}, StringSplitOptions.RemoveEmptyEntries);
			foreach (string setting in settingStrings) {
				// Empty pieces are removed, and exactly three must remain; "Threads:Integer:4"
				// gives name, type and value, while a value that itself contains ':' or a line
				// with a missing part gives another count and is skipped.
				string[] settingsValue = setting.Split(new char[] {':'}, StringSplitOptions.RemoveEmptyEntries);
				if (settingsValue.Length != 3) {
					continue;
				}
				// Every available type is compared against the type text, and a debug message is
				// written for each type that does not match, so even a valid line logs several of
				// these messages.
				foreach (DataType dataType in DataType.AvailableDataTypes) {
					if (string.Equals(settingsValue[1], dataType.ToString(), StringComparison.InvariantCultureIgnoreCase) == false) {
						if (Log.IsDebugEnabled) {
							Log.DebugFormat("Invalid data type '{0}'", settingsValue[1]);
						}
						continue;
					}

                    // A value that cannot be converted to the matched type skips this line without
                    // an error.
                    if (!dataType.TryConvertValue(settingsValue[2], out object value_obj))
                    {
                        if (Log.IsDebugEnabled)
                        {
                            Log.DebugFormat("Unable to convert value '{0}' to data type '{1}'", settingsValue[2], dataType);
                        }
                        continue;
                    }
                    CxxSetting cxxSetting;
					// The creator throws for Undefined and Binary; that error is logged and the
					// line is skipped, so the rest of the input still parses.
					try {
						cxxSetting = dataType.Accept(new CxxSettingsCreator(settingsValue[0], value_obj));
					} catch (InvalidOperationException e) {
						Log.Error("Failed to create setting", e);
						continue;
					}
					
					yield return cxxSetting;
				}
			}
		}

		/// <summary>
		/// The setter has to run on a live service; each call writes this one setting.
		/// </summary>
		internal void Set(CxxSettingsService service) {
			CxxSettingsSetter setter = new CxxSettingsSetter(service, this);
			this.DataType.Accept(setter);
		}
	}
}
