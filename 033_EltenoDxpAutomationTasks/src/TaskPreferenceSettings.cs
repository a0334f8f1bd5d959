/*
 * Reads free-form name/value pairs placed directly in the preferences section, returning a caller
 * default when a name is missing or its value is empty.
 */
using System.Configuration;
using System.Text;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks
{
	internal class TaskPreferenceSettings : ConfigurationSection
	{
		private TaskPreferenceSettings()
		{ }

		[ConfigurationProperty("", IsDefaultCollection = true)]
		public NameValueConfigurationCollection Settings => (NameValueConfigurationCollection)this[string.Empty];

		public string GetPreference(string name, string defaultValue)
		{
			Robustness.ValidateArgumentNotNull(nameof(name), name);
			var element = Settings[name];
			if (element == null || string.IsNullOrEmpty(element.Value))
			{
				return defaultValue;
			}
			return element.Value;
		}

		/// <summary>
		/// Builds "name=value, " for each entry, leaving a trailing separator, for example "a=1,
		/// b=2, "; no entries give an empty string.
		/// </summary>
		public string GetAllKeyValuesForLogging()
		{
			StringBuilder builder = new StringBuilder();
			foreach (NameValueConfigurationElement element in Settings)
			{
				builder.AppendFormat("{0}={1}, ", element.Name, element.Value);
			}
			return builder.ToString();
		}
	}
}
