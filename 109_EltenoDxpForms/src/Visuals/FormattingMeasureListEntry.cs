/*
 * Identifies one formatting target by a handle to its host document node, a category key and a
 * data type, and reads or writes that target's formatter. HasDefinedFormatter, ResetFormatting,
 * SetFormatter and TryGetFormatter go through AttachedLiveNode and do nothing, or return false,
 * when no live node is attached. GetFormatterName uses Node instead. Equality and hashing combine
 * the same three fields, so two entries for the same host, key and type are equal.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.FormatterSettings;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;


namespace Elteno.Dxp.Forms.Visuals
{
	internal sealed class FormattingMeasureListEntry
	{
		public FormattingMeasureListEntry(IFormattingHost formattingHost, CategoryKey categoryKey, DataType dataType)
		{
			// The cast throws InvalidCastException for a host that is not a DocumentNode.
			formattingHostHandle = new DocumentNodeHandle<DocumentNode>((DocumentNode)formattingHost);
			this.categoryKey = categoryKey;
			this.dataType = dataType;
		}

		public DataType DataType
		{
			get { return dataType; }
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			return obj is FormattingMeasureListEntry && Equals((FormattingMeasureListEntry)obj);
		}

		public string GetFormatterName(bool inheritsAxisFormatter)
		{
			IFormattingHost formattingHost = formattingHostHandle.Node as IFormattingHost;
			// A formatter name is returned only when a formatter is defined for this exact type
			// and key; otherwise the result is the inherits-axis text or an empty string.
			if (formattingHost != null && formattingHost.Formatting.HasDefinedFormatter(dataType, categoryKey))
			{
				return new FormattingFormsAdapter(formattingHost, dataType, categoryKey).FormatterName;
			}
			else if (inheritsAxisFormatter)
			{
				return Resources.InheritsAxisFormatter;
			}
			return string.Empty;
		}

		public override int GetHashCode()
		{
			// unchecked lets the multiply-by-397 combination wrap around instead of throwing in a
			// checked build.
			unchecked
			{
				int result = (formattingHostHandle != null ? formattingHostHandle.GetHashCode() : 0);
				result = (result * 397) + (categoryKey != null ? categoryKey.GetHashCode() : 0);
				result = (result * 397) + (dataType != null ? dataType.GetHashCode() : 0);
				return result;
			}
		}

		public bool HasDefinedFormatter()
		{
			IFormattingHost formattingHost = formattingHostHandle.AttachedLiveNode as IFormattingHost;
			if (formattingHost == null)
				return false;

			return formattingHost.Formatting.HasDefinedFormatter(dataType, categoryKey);
		}

		public void ResetFormatting()
		{
			IFormattingHost formattingHost = formattingHostHandle.AttachedLiveNode as IFormattingHost;
			if (formattingHost != null)
			{
				formattingHost.Formatting.SetFormatter(null, dataType, categoryKey, true);
			}
		}

		public void SetFormatter(IDataFormatter formatter)
		{
			IFormattingHost formattingHost = formattingHostHandle.AttachedLiveNode as IFormattingHost;
			if (formattingHost != null)
			{
				// Only numeric, string, time, TimeSpan and Boolean types are written; any other
				// type is ignored.
				if (dataType.IsNumeric || (dataType == DataType.String) || dataType.IsTime || (dataType == DataType.TimeSpan) || dataType == DataType.Boolean)
				{
					formattingHost.Formatting.SetFormatter(formatter, dataType, categoryKey, true);
				}
			}
		}

		public bool TryGetFormatter(out IDataFormatter formatter, out IDataFormatter defaultAxisFormatter)
		{
			IFormattingHost formattingHost = formattingHostHandle.AttachedLiveNode as IFormattingHost;
			if (formattingHost == null)
			{
				defaultAxisFormatter = null;
				formatter = null;
				return false;
			}
			// A non-null defined formatter is returned as is and defaultAxisFormatter stays null.
			// Only when there is none does defaultAxisFormatter receive the host's writeable
			// default.
			formatter = formattingHost.Formatting.GetFormatter(dataType, categoryKey);
			defaultAxisFormatter = null;
			if (formatter == null)
			{
				defaultAxisFormatter = Formatting.GetWriteableDefaultFormatter(formattingHost, dataType);
			}
			return true;
		}

		private bool Equals(FormattingMeasureListEntry other)
		{
			// The static object.Equals compares each field pair, so null fields compare equal to
			// null.
			return Equals(formattingHostHandle, other.formattingHostHandle) && Equals(categoryKey, other.categoryKey) && Equals(dataType, other.dataType);
		}
		private readonly CategoryKey categoryKey;
		private readonly DataType dataType;
		private readonly DocumentNodeHandle<DocumentNode> formattingHostHandle;
	}
}
