/*
 * Base for formats that turn a member's caption and unique name into display values, with equality
 * delegated to subclasses. Create picks the subclass from the external string's first character:
 * '#' for an attribute format, '$' for a custom format, otherwise a StandardValueDisplayFormat
 * parsed from the whole string. Failures are reported through errorMessage and, when given, the
 * logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.SapBw.Properties;
using log4net;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;
	internal abstract class ValueDisplayFormat
	{
		protected const char AttributeDisplayFormatExternalPrefix = '#';
		protected const char CustomDisplayFormatExternalPrefix = '$';

		internal abstract string ExternalString { get; }

		internal abstract bool Invalid { get; }

		internal abstract void AddDimensionPropertyIdentifiersTo(SortedSet<string> dimensionPropertiesIdentifiers);

		internal abstract void PrepareMetadata(DataTable dataTable);

		internal abstract object Format(string displayName, string uniqueName, DataRow row);

		protected abstract bool EqualsCore(object obj);

		protected abstract int GetHashCodeCore();

		public override bool Equals(object obj)
		{
			return this.EqualsCore(obj);
		}

		public override int GetHashCode()
		{
			return this.GetHashCodeCore();
		}

		internal static ValueDisplayFormat Create(string externalString, SapBwMetadata metadata, ILog logger, bool prefixErrorMessage, out string errorMessage)
		{
			// A null, empty or whitespace string maps to ' ' and reaches the default branch, where
			// parsing fails and null is returned with an error.
			switch (string.IsNullOrWhiteSpace(externalString) ? ' ' : externalString[0])
			{
				case AttributeDisplayFormatExternalPrefix:
				{
					// The prefix character is stripped before parsing. On error, Make's result is
					// still returned with the message, so callers must check errorMessage, not
					// only the result.
					var result = AttributeValueDisplayFormat.Make(externalString?.Substring(1), metadata, out errorMessage);
					if (string.IsNullOrEmpty(errorMessage))
					{
						return result;
					}

					if (prefixErrorMessage)
					{
						errorMessage = Localization.Format(Resources.AttributeValueDisplayFormatErrorMessage, errorMessage);
					}

					if (logger != null && logger.IsErrorEnabled)
					{
						logger.Error(errorMessage);
					}
					return result;
				}
				case CustomDisplayFormatExternalPrefix:
				{
					IList<string> errorMessages;
					var result = CustomValueDisplayFormat.Make(externalString?.Substring(1), metadata, out errorMessages);
					if (errorMessages.Count == 0)
					{
						errorMessage = null;
						return result;
					}

					// Custom formats can report several problems, joined here into one message
					// with line breaks.
					errorMessage = string.Join(Environment.NewLine, errorMessages);
					if (prefixErrorMessage)
					{
						errorMessage = Localization.Format(Resources.CustomValueDisplayFormatErrorMessage, externalString?.Substring(1), errorMessage);
					}

					if (logger != null && logger.IsErrorEnabled)
					{
						logger.Error(errorMessage);
					}
					return result;
				}
				default:
				{
					StandardValueDisplayFormat result = StandardValueDisplayFormat.TryCreate(externalString);
					if (result != null)
					{
						errorMessage = null;
						return result;
					}

					errorMessage = Localization.Format(Resources.UnknownValueDisplayFormatErrorMessage, externalString);
					if (logger != null && logger.IsErrorEnabled)
					{
						logger.Error(errorMessage);
					}
					// Only this branch returns null on failure, and prefixErrorMessage has no
					// effect on its message.
					return null;
				}
			}
		}
	}
}
