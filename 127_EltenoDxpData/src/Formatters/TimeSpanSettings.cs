/*
 * Holds the chosen time-span format string and hands out formatters built from it. Every
 * assignment to FormatString is validated by applying it to a fresh localized formatter.
 * GetFormatter builds a new formatter from the stored string on each call. The custom flag decides
 * whether SetFormatter accepts a format string outside the standard list.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;
namespace Elteno.Dxp.Data.Formatters
{
	internal class TimeSpanSettings : ICustomizableFormatterSettings, IFormatterSettings, ICloneable
	{
		private readonly string defaultFormatString;
		private readonly bool custom;
		private string formatString;
		private readonly IList<string> formatStrings = TimeSpanFormatter.StandardFormatStrings;
		/// <summary>
		/// The fixed value shown in previews: 25 days, 9 hours, 3 minutes, 7 seconds and 15
		/// milliseconds.
		/// </summary>
		private readonly TimeSpan sample = new TimeSpan(25, 9, 3, 7, 15);
		public TimeSpanSettings()
			: this(false)
		{
		}
		public TimeSpanSettings(bool custom)
		{
			this.custom = custom;
			this.defaultFormatString = TimeSpanFormatter.DefaultFormatString;
			this.formatString = this.defaultFormatString;
		}
		public IList<string> FormatStrings
		{
			get
			{
				return this.formatStrings;
			}
		}
		public bool Custom
		{
			get
			{
				return this.custom;
			}
		}
		public string FormatString
		{
			get
			{
				return this.formatString;
			}
			set
			{
				// Applying the value to a throwaway formatter is the validation. An
				// ArgumentException from it becomes a FormatException, and the stored string is
				// left unchanged.
				TimeSpanFormatter formatter = (TimeSpanFormatter)DataType.TimeSpan.CreateLocalizedFormatter();
				try
				{
					formatter.FormatString = value;
				}
				catch (ArgumentException e)
				{
					throw new FormatException(Localization.FormatInvariant("Invalid format string: {0}", new object[] { value }), e);
				}
				this.formatString = value;
			}
		}
		public string DefaultFormatString
		{
			get
			{
				return this.defaultFormatString;
			}
		}
		public FormattingTypes Type
		{
			get
			{
				return FormattingTypes.TimeSpan;
			}
		}
		public string GetSampleString(bool includeShortNumberFormatting)
		{
			// The flag is ignored; the preview always formats the fixed sample with a newly built
			// formatter.
			return ((TimeSpanFormatter)this.GetFormatter()).Format(this.sample);
		}
		public DataFormatterBase GetFormatter()
		{
			TimeSpanFormatter formatter = (TimeSpanFormatter)DataType.TimeSpan.CreateLocalizedFormatter();
			formatter.FormatString = this.formatString;
			return formatter;
		}
		public void SetFormatter(DataFormatterBase formatter)
		{
			TimeSpanFormatter timeSpanFormatter = (TimeSpanFormatter)formatter;
			// Non-custom settings silently ignore a formatter whose string is not standard and
			// keep their current string.
			if (this.custom || TimeSpanFormatter.IsStandardFormatString(timeSpanFormatter.FormatString))
			{
				this.FormatString = timeSpanFormatter.FormatString;
			}
		}
		public object Clone()
		{
			// The copy's string goes through the FormatString setter, so it is validated again.
			return new TimeSpanSettings(this.custom)
			{
				FormatString = this.FormatString
			};
		}
	}
}
