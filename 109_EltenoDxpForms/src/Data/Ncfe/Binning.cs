using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Forms.Data.Ncfe
{
    /// <summary>
    /// This class is a help class for binning, it helps to create a calculated column with, as much as possible, 
    /// different binning methods.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class Binning
    {
        /// <summary>
        /// The table the calculated column is added to. Every method reads it through its owning
        /// Binning, so replacing it redirects all of them at once.
        /// </summary>
        private DataTable sourceTable;

        private BinMethodBase selectedMethod;
        private EvenDistributionBinning evenDistribution;
        private EvenIntervalsBinning evenIntervals;
        private StdDevBinning stdDev;
        private SpecificLimitsBinning specificLimits;
        private SubstringBinning substring;
        private SpecificValuesBinning specificValues;
        private string sourceColumnName;
        private string destinationColumnName;
        private bool allowChangeDataTable;

        /// <summary>
        /// Every method instance is created up front and subscribes to this object's
        /// SourceColumnNameChanged, so all of them follow one shared source column.
        /// </summary>
        internal Binning(DataTable sourceTable, bool allowChangeDataTable)
        {
            this.sourceTable = sourceTable;
            this.evenDistribution = new EvenDistributionBinning(this);
            this.evenIntervals = new EvenIntervalsBinning(this);
            this.stdDev = new StdDevBinning(this);
            this.specificLimits = new SpecificLimitsBinning(this);
            this.substring = new SubstringBinning(this);
            this.specificValues = new SpecificValuesBinning(this);
            this.allowChangeDataTable = allowChangeDataTable;
        }

        /// <summary>
        /// Gets or sets the source table
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Throw exception if the source table is null</exception>
        public DataTable SourceTable
        {
            get
            {
                return this.sourceTable;
            }

            set
            {
                // This checks the current field rather than the incoming value, so a null value is
                // accepted here, and the first assignment is accepted even while the field is
                // still null.
                Robustness.ValidateArgumentNotNull(nameof(this.sourceTable), this.sourceTable);
                this.sourceTable = value;
            }
        }

        /// <summary>
        /// True if it's allowed to change data table, the data table is used when a first suited binning-type
        /// for the active data table isn't suited any longer.
        /// </summary>
        public bool AllowChangeDataTable
        {
            get
            {
                return this.allowChangeDataTable;
            }
        }

        /// <summary>
        /// The selected binning method
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Throw exception if the value is null</exception>
        public BinMethodBase SelectedBinning
        {
            get
            {
                return this.selectedMethod;
            }

            set
            {
                Robustness.ValidateArgumentNotNull(nameof(value), value);
                this.selectedMethod = value;
            }
        }

        /// <summary>
        /// Gets the Substring binning method
        /// </summary>
        public SubstringBinning Substring
        {
            get
            {
                return this.substring;
            }
        }

        /// <summary>
        /// Gets the SpecificValues binning method
        /// </summary>
        public SpecificValuesBinning SpecificValues
        {
            get
            {
                return this.specificValues;
            }
        }

        /// <summary>
        /// Gets the Standard Deviation binning method
        /// </summary>
        public StdDevBinning StdDev
        {
            get
            {
                return this.stdDev;
            }
        }

        /// <summary>
        /// Gets the Specific Limits binning method
        /// </summary>
        public SpecificLimitsBinning SpecificLimits
        {
            get
            {
                return this.specificLimits;
            }
        }

        /// <summary>
        /// Gets the Even Intervals binning method
        /// </summary>
        public EvenIntervalsBinning EvenIntervals
        {
            get
            {
                return this.evenIntervals;
            }
        }

        /// <summary>
        /// Gets the Even Distribution binning method
        /// </summary>
        public EvenDistributionBinning EvenDistribution
        {
            get
            {
                return this.evenDistribution;
            }
        }

        /// <summary>
        /// Gets or sets the source column name
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Throw exception if the value is null</exception>
        public string SourceColumnName
        {
            get
            {
                return this.sourceColumnName;
            }

            set
            {
                Robustness.ValidateArgumentNotNull(nameof(value), value);
                // The event is raised only on a real change. Setting the same name again leaves
                // SpecificValuesBinning's bins in place.
                var changed = this.sourceColumnName != value;
                this.sourceColumnName = value;
                if (changed)
                {
                    this.SourceColumnNameChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the destination column name
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Throw exception if the value is null</exception>
        public string DestinationColumnName
        {
            get
            {
                return this.destinationColumnName;
            }

            set
            {
                Robustness.ValidateArgumentNotNull(nameof(value), value);
                this.destinationColumnName = value;
            }
        }

        /// <summary>
        /// Gets the data formatter for the current source column
        /// </summary>
        public IDataFormatter SourceColumnFormatter
        {
            get
            {
                // This throws if SourceColumnName is not a column of SourceTable, for example
                // while it is still the empty string.
                return this.SourceTable.Columns[this.SourceColumnName].Properties.Formatter;
            }
        }

        /// <summary>
        /// Gets flag indicating whether the string specified is a valid name.
        /// </summary>
        public bool IsValidResultName(string name)
        {
            return this.SourceTable.Columns.IsValidName(name);
        }

        /// <summary>
        /// Event fired after the source column name changed
        /// </summary>
        public event EventHandler SourceColumnNameChanged;

        /// <summary>
        /// Commits the binning settings, validate insettings and execute the binning.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown by validate.</exception>
        public void Commit()
        {
            // Validate runs first so that no calculated column is added when a setting is wrong.
            // Execute assumes every check has already passed.
            this.Validate();
            this.Execute();
        }

        /// <summary>
        /// Executes the binning with the selected binning type.
        /// </summary>
        private void Execute()
        {
            this.SelectedBinning.Execute();
        }

        /// <summary>
        /// Validates binning settings.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when any of the settings are incorrect.</exception>
        private void Validate()
        {
            // The destination name is checked before the source column. An empty or already-used
            // result name fails even when the source column is fine.
            if (!this.SourceTable.Columns.IsValidName(this.DestinationColumnName))
            {
                throw new InvalidOperationException(Localization.FormatInvariant("Invalid column name for binning: '{0}'.", this.DestinationColumnName));
            }

            if (!this.SourceTable.Columns.Contains(this.SourceColumnName))
            {
                throw new InvalidOperationException(Localization.FormatInvariant("The source column '{0}' does not exist.", this.SourceColumnName));
            }

            // SelectedBinning has no default and its setter rejects null, so this only triggers
            // when Commit runs before a method is chosen.
            if (this.SelectedBinning == null)
            {
                throw new InvalidOperationException("No bin method has been selected.");
            }

            this.SelectedBinning.Validate();
        }

        /// <summary>
        /// The base class for bin methods
        /// </summary>
        internal abstract class BinMethodBase
        {
            private Binning binning;

            /// <summary>
            /// Gets the name binning method
            /// </summary>
            public abstract string Name { get; }

            /// <summary>
            /// Gets a flag indicating whether the source column type is valid for this method
            /// </summary>
            public abstract bool IsValidSourceColumnType { get; }

            /// <summary>
            /// Executes the binning
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal abstract void Execute();

            [DoNotUseOutsideAssembly]
            internal BinMethodBase(Binning binning)
            {
                Robustness.ValidateArgumentNotNull("binning", binning);
                this.binning = binning;
                // A source column rename is forwarded as SourceColumnTypeChanged and then as
                // IsValidSourceColumnTypeChanged, so listeners can re-check validity when the
                // column changes.
                this.binning.SourceColumnNameChanged += this.binning_SourceColumnNameChanged;
                this.SourceColumnTypeChanged += this.BinMethod_SourceColumnTypeChanged;
            }

            [DoNotUseOutsideAssembly]
            internal event EventHandler SourceColumnTypeChanged;

            /// <summary>
            /// Event fired after IsValidSourceColumnType changed
            /// </summary>
            public event EventHandler IsValidSourceColumnTypeChanged;

            private void BinMethod_SourceColumnTypeChanged(object sender, EventArgs e)
            {
                this.IsValidSourceColumnTypeChanged?.Invoke(this, EventArgs.Empty);
            }

            private void binning_SourceColumnNameChanged(object sender, EventArgs e)
            {
                this.SourceColumnTypeChanged?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// Gets the table that binning will be applied on
            /// </summary>
            internal DataTable SourceTable
            {
                get
                {
                    return this.binning.SourceTable;
                }
            }

            /// <summary>
            /// Gets the name of source column that binning will be applied on
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal string SourceColumnName
            {
                get
                {
                    return this.binning.SourceColumnName;
                }
            }

            /// <summary>
            /// Gets the source column type that binning will be applied on
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal DataType SourceColumnType
            {
                get
                {
                    // This throws when SourceColumnName is empty or missing. The
                    // IsValidSourceColumnType overrides test for an empty name before they reach
                    // it.
                    return this.binning.SourceTable.Columns[this.SourceColumnName].Properties.DataType;
                }
            }

            /// <summary>
            /// Gets the name of the column that will be created
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal string DestinationColumnName
            {
                get
                {
                    return this.binning.DestinationColumnName;
                }
            }

            /// <summary>
            /// Validates the binning method
            /// </summary>
            /// <exception cref="InvalidOperationException">
            /// Thrown if source column type is invalid.
            /// </exception>
            public virtual void Validate()
            {
                if (!this.IsValidSourceColumnType)
                {
                    // SourceColumnType is read again for the message, so this still throws if the
                    // column name is unset.
                    throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "This bin method is not applicable on columns of type '{0}'.", this.SourceColumnType.Name));
                }
            }
        }

        /// <summary>
        /// A binning method base for methods calculated by number of bins
        /// </summary>
        internal abstract class NumberedBinningBase : BinMethodBase
        {
            internal NumberedBinningBase(Binning binning)
                : base(binning)
            {
            }

            /// <summary>
            /// -1 marks "not yet set". The setter rejects values below 1, so only the initial state
            /// fails Validate.
            /// </summary>
            private int numberOfBins = -1;

            /// <summary>
            /// Gets the number of bins
            /// </summary>
            /// <exception cref="System.ArgumentOutOfRangeException">Trown if number of bins is less than 1</exception>
            public int NumberOfBins
            {
                get
                {
                    return this.numberOfBins;
                }

                set
                {
                    if (value < 1)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value), value, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Number of bins are to few for this method."));
                    }

                    this.numberOfBins = value;
                }
            }

            /// <summary>
            /// Gets a flag indicating whether the source column type is valid for this method
            /// </summary>
            public override bool IsValidSourceColumnType
            {
                get
                {
                    // If sourcecolum name is not set, yet. The column is not valid.
                    if (string.IsNullOrEmpty(this.SourceColumnName))
                    {
                        return false;
                    }

                    return this.SourceColumnType != DataType.String && this.SourceColumnType != DataType.Boolean && this.SourceColumnType != DataType.Binary;
                }
            }

            /// <summary>
            /// Validates the binning method
            /// </summary>
            /// <exception cref="InvalidOperationException">
            /// Thrown if source column type is invalid.
            /// Thrown if NumberOfBins is invalid
            /// </exception>
            public override void Validate()
            {
                base.Validate();

                if (this.NumberOfBins < 1)
                {
                    throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Number of bins are to few for this method."));
                }
            }

            /// <summary>
            /// Executes the binning
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal override void Execute()
            {
                // For example, with column X and 5 bins this produces BinByEvenDistribution([X],
                // 5), using the escaped column identifier.
                string expression = this.Name + "(" + ExpressionUtilities.EscapeIdentifier(this.SourceColumnName) + ", " + this.NumberOfBins.ToString() + ")";

                // Adding the column and setting its Category type share one transaction, so no
                // uncategorised column is left behind if the second step fails.
                this.SourceTable.Transactions.ExecuteTransaction(() =>
                {
                    this.SourceTable.Columns.AddCalculatedColumn(this.DestinationColumnName, expression);
                    this.SourceTable.Columns[this.DestinationColumnName].Properties.ColumnType = DataColumnType.Binned;
                });
            }
        }

        /// <summary>
        /// Help class with functionality to apply binning by even distribution
        /// </summary>
        internal class EvenDistributionBinning : NumberedBinningBase
        {
            [DoNotUseOutsideAssembly]
            internal EvenDistributionBinning(Binning binning)
                : base(binning)
            {
            }

            /// <summary>
            /// Gets the name binning method
            /// </summary>
            public override string Name
            {
                get
                {
                    return "BinByEvenDistribution";
                }
            }

            /// <summary>
            /// Gets a flag indicating whether the source column type is valid for this method
            /// </summary>
            public override bool IsValidSourceColumnType
            {
                get
                {
                    // Even distribution accepts every column type, including String and Boolean,
                    // which the numbered base rejects.
                    return true;
                }
            }
        }

        /// <summary>
        /// Help class with functionality to apply binning by even intervals
        /// </summary>
        internal class EvenIntervalsBinning : NumberedBinningBase
        {
            [DoNotUseOutsideAssembly]
            internal EvenIntervalsBinning(Binning binning)
                : base(binning)
            {
            }

            /// <summary>
            /// Gets the name binning method
            /// </summary>
            public override string Name
            {
                get
                {
                    return "BinByEvenIntervals";
                }
            }
        }

        /// <summary>
        /// The base class for binning methods using limits
        /// </summary>
        internal abstract class LimitedBinningBase : BinMethodBase
        {
            /// <summary>
            /// These are untyped values. Sort needs them to be mutually comparable, so mixing for
            /// example int and double in one list makes Execute throw.
            /// </summary>
            private ArrayList limits = new ArrayList(10);

            [DoNotUseOutsideAssembly]
            internal LimitedBinningBase(Binning binning)
                : base(binning)
            {
            }

            /// <summary>
            /// Gets or sets a list of all limits
            /// </summary>
            public ArrayList Limits
            {
                get
                {
                    return this.limits;
                }

                // There is no null check. A null list fails later in Validate when Count is read.
                set
                {
                    this.limits = value;
                }
            }

            /// <summary>
            /// Gets a flag indicating whether the source column type is valid for this method
            /// </summary>
            public override bool IsValidSourceColumnType
            {
                get
                {
                    // If sourcecolum name is not set, yet. The column is not valid.
                    if (string.IsNullOrEmpty(this.SourceColumnName))
                    {
                        return false;
                    }

                    // Unlike the numbered methods, Boolean and Binary pass here. StdDevBinning
                    // narrows the set further.
                    return this.SourceColumnType != DataType.String;
                }
            }

            /// <summary>
            /// Validates the binning method
            /// </summary>
            /// <exception cref="InvalidOperationException">
            /// Thrown if source column type is invalid.
            /// Thrown if Limits has not been set
            /// </exception>
            public override void Validate()
            {
                base.Validate();
                if (this.limits.Count < 1)
                {
                    throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Number of limits are to few for this method."));
                }
            }

            /// <summary>
            /// Checks if the type is supported by the method.
            /// </summary>
            /// <param name="type">The type to check whether it is supported</param>
            /// <returns>True if the type is supported, otherwise false</returns>
            /// <exception cref="System.ArgumentNullException">Thrown if type is null</exception>
            public virtual bool IsValidLimitType(MemberInfo type)
            {
                Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("type", type);
                // Only the type name is compared, so any member named like the String data type is
                // rejected.
                return type.Name != DataType.String.Name;
            }

            /// <summary>
            /// Executes the binning
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal override void Execute()
            {
                // Passing null makes the loop use the source column's own type for formatting.
                this.Execute(null);
            }

            /// <summary>
            /// Executes the binning
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal void Execute(DataType dt)
            {
                // Limits are sorted in place so the expression always lists them in ascending
                // order. This changes the caller's list.
                this.limits.Sort();

                string expression = this.Name + "(" + ExpressionUtilities.EscapeIdentifier(this.SourceColumnName);

                IDataFormatter sourceFormatter = null;
                foreach (var limit in this.limits)
                {
                    // The formatter is chosen once, on the first limit. With an empty list dt
                    // stays null, and the expression is just the name and column.
                    if (sourceFormatter == null)
                    {
                        if (dt == null)
                        {
                            dt = this.SourceColumnType;
                        }

                        sourceFormatter = dt.InvariantFormatter;
                    }

                    if (DataType.Date.Equals(dt))
                    {
                        expression += ", Date(\"" + sourceFormatter.Format(limit) + "\")";
                    }
                    else if (DataType.Time.Equals(dt))
                    {
                        expression += ", Time(\"" + sourceFormatter.Format(limit) + "\")";
                    }
                    else if (DataType.DateTime.Equals(dt))
                    {
                        expression += ", DateTime(\"" + sourceFormatter.Format(limit) + "\")";
                    }
                    else if (dt.IsNumeric)
                    {
                        // Numeric limits use the invariant formatter, so a decimal separator never
                        // depends on the user's culture.
                        string s = sourceFormatter.Format(limit);

                        // if the value of a real value argument is a whole number, but outside the valid range of an integer, we must format it 
                        // to make it a valid real expression.
                        if (limit is double && ((double)limit > int.MaxValue || (double)limit < int.MinValue))
                        {
                            if (!s.ContainsOrdinal(".") && !s.ContainsOrdinal("e") && !s.ContainsOrdinal("E"))
                            {
                                s = s + ".0";
                            }
                        }

                        expression += ", " + s;
                    }
                    else if (dt == DataType.TimeSpan)
                    {
                        expression += ", TimeSpan(\"" + sourceFormatter.Format(limit) + "\")";
                    }
                    else
                    {
                        // Every other type is written as a quoted string literal. Quotes inside
                        // the formatted value are not escaped.
                        expression += ", \"" + sourceFormatter.Format(limit) + "\"";
                    }
                }

                expression += ")";

                this.SourceTable.Transactions.ExecuteTransaction(() =>
                {
                    this.SourceTable.Columns.AddCalculatedColumn(this.DestinationColumnName, expression);
                    this.SourceTable.Columns[this.DestinationColumnName].Properties.ColumnType = DataColumnType.Binned;
                });
            }
        }

        /// <summary>
        /// Help class with functionality to apply binning by standard deviations.
        /// </summary>
        internal class StdDevBinning : LimitedBinningBase
        {
            internal StdDevBinning(Binning binning)
                : base(binning)
            {
            }

            /// <summary>
            /// Gets the name binning method
            /// </summary>
            public override string Name
            {
                get
                {
                    return "BinByStdDev";
                }
            }

            /// <summary>
            /// Gets a flag indicating whether the source column type is valid for this method
            /// </summary>
            public override bool IsValidSourceColumnType
            {
                get
                {
                    // If sourcecolum name is not set, yet. The column is not valid.
                    if (string.IsNullOrEmpty(this.SourceColumnName))
                    {
                        return false;
                    }

                    // Only numeric columns remain here: date and time types, TimeSpan and Boolean
                    // are excluded on top of the base rule.
                    return base.IsValidSourceColumnType && this.SourceColumnType != DataType.Date && this.SourceColumnType != DataType.DateTime && this.SourceColumnType != DataType.Time && this.SourceColumnType != DataType.TimeSpan && this.SourceColumnType != DataType.Boolean;
                }
            }

            /// <summary>
            /// Validates the binning method
            /// </summary>
            /// <exception cref="InvalidOperationException">
            /// Thrown if source column type is invalid.
            /// Thrown if Limits has not been set
            /// </exception>
            public override void Validate()
            {
                base.Validate();
                foreach (object limit in this.Limits)
                {
                    // Limits are numbers of standard deviations, so they must be zero or more.
                    // Conversion uses the current culture, and a non-numeric limit throws here.
                    double limitValue = Convert.ToDouble(limit, Localization.CurrentCulture);
                    if (limitValue < 0)
                    {
                        throw new InvalidOperationException(Localization.FormatInvariant("The limit set to '{0}' is out of range.", limitValue));
                    }
                }
            }

            /// <summary>
            /// Executes the binning
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal override void Execute()
            {
                // The limits are formatted as reals whatever the column type, because they count
                // deviations rather than column values.
                this.Execute(DataType.Real);
            }
        }

        /// <summary>
        /// Help class with functionality to apply binning by specific limits
        /// </summary>
        internal class SpecificLimitsBinning : LimitedBinningBase
        {
            [DoNotUseOutsideAssembly]
            internal SpecificLimitsBinning(Binning binning)
                : base(binning)
            {
            }

            /// <summary>
            /// Gets the name binning method
            /// </summary>
            public override string Name
            {
                get
                {
                    return "BinBySpecificLimits";
                }
            }
        }

        /// <summary>
        /// Help class with functionality to apply binning by substring
        /// </summary>
        internal class SubstringBinning : BinMethodBase
        {
            private bool ignoreCase;
            /// <summary>
            /// The default counts from the start. Positions starts at -1 and must be set before
            /// Validate passes.
            /// </summary>
            private bool fromBeginning = true;
            private int positions = -1;

            [DoNotUseOutsideAssembly]
            internal SubstringBinning(Binning binning)
                : base(binning)
            {
            }

            /// <summary>
            /// Gets the name binning method
            /// </summary>
            public override string Name
            {
                get
                {
                    return "BinBySubstring";
                }
            }

            /// <summary>
            /// Gets or sets a flag indicating whether the case should be ignored
            /// </summary>
            public bool IgnoreCase
            {
                get
                {
                    return this.ignoreCase;
                }

                set
                {
                    this.ignoreCase = value;
                }
            }

            /// <summary>
            /// Gets or sets a flag indicating whether the positions should be counted from the beginning or the end of the string
            /// </summary>
            public bool FromBeginning
            {
                get
                {
                    return this.fromBeginning;
                }

                set
                {
                    bool changed = this.fromBeginning != value;
                    this.fromBeginning = value;
                    if (changed)
                    {
                        // FromBeginning and FromEnd are one flag, so both change events fire
                        // together.
                        this.FromBeginningChanged?.Invoke(this, EventArgs.Empty);
                        this.FromEndChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Gets or sets a flag indicating whether the positions should be counted from the beginning or the end of the string
            /// </summary>
            public bool FromEnd
            {
                get
                {
                    return !this.FromBeginning;
                }

                set
                {
                    this.FromBeginning = !value;
                }
            }

            /// <summary>
            /// Gets or sets the number of positions to use as a key
            /// </summary>
            public int Positions
            {
                get
                {
                    return this.positions;
                }

                set
                {
                    if (value < 1)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value), value, string.Format(System.Globalization.CultureInfo.InvariantCulture, "The positions set to '{0}' is out of range.", value));
                    }

                    this.positions = value;
                }
            }

            /// <summary>
            /// Gets a flag indicating whether the source column type is valid for this method
            /// </summary>
            public override bool IsValidSourceColumnType
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Event fired after FromBeginning changed
            /// </summary>
            public event EventHandler FromBeginningChanged;

            /// <summary>
            /// Event fired after FromEnd changed
            /// </summary>
            public event EventHandler FromEndChanged;

            /// <summary>
            /// Validates the binning method
            /// </summary>
            /// <exception cref="InvalidOperationException">
            /// Thrown properties was set to invalid values.
            /// </exception>
            public override void Validate()
            {
                // The base type check is skipped, because every column type is accepted here.
                if (this.Positions < 1)
                {
                    throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The positions set to '{0}' is out of range.", this.Positions));
                }
            }

            /// <summary>
            /// Executes the binning
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal override void Execute()
            {
                // Build up the expression string
                System.Text.StringBuilder expression = new System.Text.StringBuilder(200);
                expression.Append(this.Name).Append("(");
                if (this.IgnoreCase)
                {
                    // Upper wraps the whole argument, so values that differ only in letter case
                    // fall into one bin.
                    expression.Append("Upper").Append("(");
                }

                // Non-string columns are cast to String first, so any type can be cut by
                // characters.
                if (this.SourceColumnType != DataType.String)
                {
                    expression.Append("Cast")
                        .Append("(")
                        .Append(ExpressionUtilities.EscapeIdentifier(this.SourceColumnName))
                        .Append(" as ")
                        .Append(" ")
                        .Append(DataType.String.Name)
                        .Append(")");
                }
                else
                {
                    expression.Append(ExpressionUtilities.EscapeIdentifier(this.SourceColumnName));
                }

                if (this.IgnoreCase)
                {
                    expression.Append(")");
                }

                // A negative count tells the function to take characters from the end. For
                // example, 3 from the end becomes -3.
                expression.Append(", ").Append(this.FromBeginning ? this.Positions : -this.Positions)
                .Append(")");

                this.SourceTable.Transactions.ExecuteTransaction(() =>
                {
                    this.SourceTable.Columns.AddCalculatedColumn(this.DestinationColumnName, expression.ToString());
                    this.SourceTable.Columns[this.DestinationColumnName].Properties.ColumnType = DataColumnType.Binned;
                });
            }
        }

        /// <summary>
        /// Help class with functionality to apply binning by specific values
        /// </summary>
        internal class SpecificValuesBinning : BinMethodBase
        {
            public SpecificValuesBinning(Binning binning)
                : base(binning)
            {
                this.Bins = new Dictionary<string, List<string>>();
                // A different source column makes the old value groupings meaningless, so the bins
                // and the null category are reset.
                this.SourceColumnTypeChanged += (a, b) =>
                {
                    // Remove binning is invalid when column changed
                    this.Bins = new Dictionary<string, List<string>>();
                    this.NullCategory = null;
                };
            }

            public Dictionary<string, List<string>> Bins { get; set; }

            /// <inheritdoc/>
            public override string Name => throw new NotSupportedException();

            /// <inheritdoc/>
            public override bool IsValidSourceColumnType => this.SourceColumnType == DataType.String;

            public string NullCategory { get; set; }

            /// <inheritdoc/>
            public override void Validate()
            {
                base.Validate();
                // A null category on its own counts as a valid bin, even when the dictionary is
                // empty.
                if (this.Bins.Count < 1 && this.NullCategory == null)
                {
                    throw new InvalidOperationException("Atleast one bin need to be specified.");
                }
            }

            /// <inheritdoc/>
            internal override void Execute()
            {
                var expressionString = GroupMarkedModel.CreateBinBySpecificValuesExpression(this.NullCategory, this.SourceColumnName, this.Bins, true);

                this.SourceTable.Transactions.ExecuteTransaction(() =>
                {
                    var col = this.SourceTable.Columns.AddCalculatedColumn(this.DestinationColumnName, expressionString);
                    col.Properties.ColumnType = DataColumnType.Binned;
                    // The new column copies the source column's comparer, so the categories sort
                    // the same way as the source values.
                    col.Properties.Comparer = this.SourceTable.Columns[this.SourceColumnName].Properties.Comparer;
                });
            }
        }
    }
}
