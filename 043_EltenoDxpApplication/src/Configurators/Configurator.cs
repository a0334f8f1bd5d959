/*
 * Defines the base for configurators, which change a document and gather issues, and the exception
 * raised for invalid configurator settings. The one-argument Apply creates a fresh issue
 * collection, runs the filtered Apply inside a single document transaction with
 * ConfiguratorFilter.All, and returns the collected issues. The filtered Apply hands work to the
 * subclass's ApplyCore only when the filter admits that configurator.
 */
using System.Runtime.Serialization;
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Configurators
{
	internal abstract class Configurator
	{
		protected abstract void ApplyCore(Document document, ConfigurationIssueCollection issues);
		internal abstract void ValidateSettings();

		public ConfigurationIssueCollection Apply(Document document)
		{
			var issues = new ConfigurationIssueCollection();
			document.Transactions.ExecuteTransaction(() => Apply(document, issues, ConfiguratorFilter.All));
			return issues;
		}

		public void Apply(Document document, ConfigurationIssueCollection issues, ConfiguratorFilter configuratorFilter)
		{
			// Every bit of this configurator's Filter must be set in the caller's filter, so a
			// filter that shares only some of those bits skips it.
			if ((configuratorFilter & Filter) == Filter)
			{
				ApplyCore(document, issues);
			}
		}

		protected virtual ConfiguratorFilter Filter
		{
			get { return ConfiguratorFilter.GeneralPurpose; }
		}

		protected string ValidateAndNormalizeAtom(string propertyName, string propertyValue, System.Collections.Generic.List<string> allowedValues)
		{
			// Matching ignores case, and the returned value uses the allowed list's spelling, so
			// "TRUE" against {"True"} yields "True"; no match throws.
			var matchingValue = allowedValues.Find((t) => t.Equals(propertyValue, StringComparison.OrdinalIgnoreCase));
			if (matchingValue == null)
				throw new ConfiguratorSettingsException(this.GetType(), Localization.Format("Unrecognized value for {0}: {1}", propertyName, propertyValue));
			return matchingValue;
		}
	}
	
	[Serializable]
	internal sealed class ConfiguratorSettingsException : Exception, ISerializable
	{
		private readonly Type type;

		public ConfiguratorSettingsException()
			: base() { }

		public ConfiguratorSettingsException(string message)
			: base(message) { }

		public ConfiguratorSettingsException(string message, Exception exception)
			: base(message, exception) { }

		public ConfiguratorSettingsException(Type configuratorType, string message)
			: base(message)
		{
			this.type = configuratorType;
		}

		private ConfiguratorSettingsException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The key must match the one written in GetObjectData, or deserialization loses the
			// configurator type.
			this.type = (Type)info.GetValue("configuratorType", typeof(Type));
		}

		public Type ConfiguratorType
		{
			get { return this.type; }
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("configuratorType", this.ConfiguratorType);
		}
	}
}
