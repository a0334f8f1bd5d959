namespace Elteno.Dxp.Data.Formatters
{
    using System;
    using System.Collections.Generic;

    using Elteno.Dxp.Data.Formatters;

    /// <summary>
    /// Settings for <see cref="BooleanFormatter"/>.
    /// </summary>
    /// <seealso cref="FormattingSettings{T}"/>
    internal class BooleanSettings : IFormatterSettings, ICloneable
    {

        /// <summary>
        /// Snapshot of the registered pairs taken at construction. Pairs registered later do not
        /// appear in it.
        /// </summary>
        private readonly IList<BooleanFormatter.TrueFalseDisplayValues> displayValueList;
        private readonly BooleanFormatter.TrueFalseDisplayValues defaultTrueFalseString;
        private BooleanFormatter.TrueFalseDisplayValues displayValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="BooleanSettings"/> class.
		/// </summary>
		public BooleanSettings()
        {
            this.displayValueList = BooleanFormatter.ValidDisplayValues;
            this.defaultTrueFalseString = BooleanFormatter.DefaultDisplayValue;
            // The settings start on the default pair until the caller sets or copies one.
            this.displayValue = defaultTrueFalseString;
        }

        /// <summary>
        /// Gets all the valid display values that exist in the <see cref="BooleanFormatter"/>.
        /// </summary>
        public IList<BooleanFormatter.TrueFalseDisplayValues> DisplayValues
        {
            get { return this.displayValueList; }
        }

        /// <summary>
        /// Gets or sets the current display values for the <see cref="BooleanFormatter"/> in use.
        /// </summary>
        public BooleanFormatter.TrueFalseDisplayValues DisplayValue
        {
            get { return this.displayValue; }
            // No validation happens here. When the formatter is built, an unregistered pair falls
            // back to the default.
            set { this.displayValue = value; }
        }

        /// <summary>
        /// Gets default display values..
        /// </summary>
        public BooleanFormatter.TrueFalseDisplayValues DefaultDisplayValue
        {
            get { return this.defaultTrueFalseString; }
        }

	    /// <summary>
	    /// Gets the formatting type.
	    /// </summary>
	    public FormattingTypes Type
	    {
		    get { return FormattingTypes.Boolean; }
	    }

	    /// <summary>
	    /// Returns a sample format.
	    /// </summary>
	    /// <param name="includeShortNumberFormatting">
	    /// Short format numbers, e.g. negative and/or zero numbers will not include decimal points.
	    /// </param>
	    /// <remarks>
	    /// The formatted booleans are separated by a space and a forward slash.
	    /// </remarks>
	    public string GetSampleString(bool includeShortNumberFormatting)
        {
            var formatter = (BooleanFormatter)GetFormatter();
            return formatter.Format(true) + " / " + formatter.Format(false);
        }

        /// <summary>
        /// Gets the <see cref="BooleanFormatter"/> corresponding to the current instance.
        /// </summary>
        public DataFormatterBase GetFormatter()
        {
            var formatter = (BooleanFormatter)DataType.Boolean.CreateLocalizedFormatter();
            formatter.DisplayValue = this.displayValue;
            return formatter;
        }

        /// <summary>
        /// Sets the settings based upon the specified formatter.
        /// </summary>
        /// <param name="formatter">The formatter.</param>
        public void SetFormatter(DataFormatterBase formatter)
        {
            // Throws InvalidCastException if the formatter is not a BooleanFormatter.
            var boolFormatter = (BooleanFormatter)formatter;
            this.displayValue = boolFormatter.DisplayValue;
        }

        /// <inheritdoc />
        public object Clone()
        {
            // The new instance takes a fresh snapshot of the registered pairs and copies only the
            // selected pair.
            BooleanSettings newSettings = new BooleanSettings();
            newSettings.DisplayValue = this.DisplayValue;
            return newSettings;
        }
    }
}
