/*
 * Declares the conversion functions for calculated columns. The two Base64 classes only describe
 * signatures, and their row evaluation throws. CastMethod<T> converts one argument to its result
 * type through the result type's converter, reading with the argument type's formatter and writing
 * with an invariant formatter chosen once in the constructor; a null conversion result becomes a
 * null row value. Currency, Time and Date reuse CastMethod with a fixed target type and their own
 * name and resource texts. The static ConvertConstant converts a literal value with the same
 * converter but without any per-instance formatter setup.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// Base64Decode method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class Base64DecodeMethod : RowMethod<BinaryLargeObject>
    {
        /// <summary>
        /// Signature only: one String argument and a Binary result.
        /// </summary>
        public Base64DecodeMethod()
            : base("Base64Decode", "Elteno", DataType.Binary, MethodProperties.None, CalculationType.Columns(DataType.String))
        { }

        #region IPublicMethod Members

        public override string Description
        {
            get { return Properties.Resources.Base64DecodeMethod_Description; }
        }

        public override string Section
        {
            get { return Sections.ConversionFunctions; }
        }

        public override string DisplayName
        {
            get { return Properties.Resources.Base64DecodeMethod_DisplayName; }
        }
        #endregion

        internal override string QueryOperatorName => Name;

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<BinaryLargeObject> result)
        {
            // Row-by-row evaluation always throws, so this works only through the engine's own
            // implementation.
            throw ExceptionHelper.InvalidOperation("Implemented in C++");
        }
    }

    /// <summary>
    /// Base64Encode method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class Base64EncodeMethod : RowMethod<string>
    {
        /// <summary>
        /// Signature only: one Binary argument and a String result; row evaluation below always
        /// throws.
        /// </summary>
        public Base64EncodeMethod()
            : base("Base64Encode", "Elteno", DataType.String, MethodProperties.None, CalculationType.Columns(DataType.Binary))
        { }

        #region IPublicMethod Members

        public override string Description
        {
            get { return Properties.Resources.Base64EncodeMethod_Description; }
        }

        public override string Section
        {
            get { return Sections.ConversionFunctions; }
        }

        public override string DisplayName
        {
            get { return Properties.Resources.Base64EncodeMethod_DisplayName; }
        }
        #endregion

        internal override string QueryOperatorName => Name;

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<string> result)
        {
            throw ExceptionHelper.InvalidOperation("Implemented in C++");
        }
    }

    /// <summary>
    /// Cast method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class CastMethod<T> : RowMethod<T>
    {
        readonly DataType argType;
        /// <summary>
        /// The converter and target formatter are looked up once in the constructor and reused for
        /// every row.
        /// </summary>
        private readonly IConverter converter;
        private readonly DataFormatterBase toFormatter;

        public CastMethod(DataType from, DataType to)
            : this("Cast", from, to)
        {
        }

        /// <summary>
        /// Built with RemoveNullValues and a single argument column of argType; dataType is the
        /// result type.
        /// </summary>
        public CastMethod(string name, DataType argType, DataType dataType)
            : base(name, "Elteno", dataType, MethodProperties.RemoveNullValues, CalculationType.Columns(argType))
        {
            this.argType = argType;

            // ResultType is read after the base constructor has run with dataType.
            converter = ResultType.Converter;

            // For a TimeSpan target, a writable copy of the invariant formatter gets
            // TryParseAllPossibleFormatStrings enabled and is then made read-only again. The flag
            // must be set before AsReadOnly, and the cast assumes the TimeSpan invariant formatter
            // is a TimeSpanFormatter.
            if (ResultType.Equals(DataType.TimeSpan))
            {
                toFormatter = ResultType.InvariantFormatter.AsWriteable();
                ((TimeSpanFormatter)toFormatter).TryParseAllPossibleFormatStrings = true;
                toFormatter = toFormatter.AsReadOnly();
            }
            else
            {
                toFormatter = ResultType.InvariantFormatter;
            }
        }

        /// <summary>
        /// Only "Cast" and the argument type's Name appear, so Currency, Time and Date instances
        /// share this key form regardless of their own name or target type.
        /// </summary>
        internal override string QueryOperatorName => "Cast$" + argType.Name;

        #region IPublicMethod Members

        public override string Description
        {
            // Empty text, unlike the subclasses, which return resource strings.
            get { return string.Empty; }
        }

        public override string DisplayName
        {
            get { return "Cast"; }
        }

        public override string Section
        {
            get { return Sections.ConversionFunctions; }
        }
        #endregion

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<T> result)
        {
            DataValue arg = arguments[0];
            // The source side uses the argument type's Formatter, not its invariant one, while the
            // target side uses the invariant formatter chosen in the constructor.
            object converted = converter.ConvertValue(arg.ValidValue, argType.Formatter, toFormatter, argType, ResultType);
            // A null result from the converter becomes a null row value rather than an error.
            if (converted == null)
            {
                result.SetNullValue();
            }
            else
            {
                // The unboxing cast throws InvalidCastException if the converter returns an object
                // that is not T.
                result.ValidValue = (T)converted;
            }
        }

        /// <summary>
        /// The source type comes from the CLR type of arg, so a null arg throws on GetType. It uses
        /// the target type's plain InvariantFormatter, without the TimeSpan parsing flag set in the
        /// constructor.
        /// </summary>
        public static object ConvertConstant(object arg, DataType dataType)
        {
            DataType argType = DataType.ToDataType(arg.GetType());
            IDataFormatter fromFormatter = argType.Formatter;
            IDataFormatter invariantFormatter = dataType.InvariantFormatter;
            return dataType.Converter.ConvertValue(arg, fromFormatter, invariantFormatter, argType, dataType);
        }
    }

    /// <summary>
    /// Currency method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class CurrencyMethod : CastMethod<decimal>, IPublicMethod
    {
        /// <summary>
        /// Target is Currency, held as decimal; the source type varies per instance.
        /// </summary>
        public CurrencyMethod(DataType fromType)
            : base("Currency", fromType, DataType.Currency)
        {
        }

        public override string DisplayName => Properties.Resources.CurrencyMethod_DisplayName;

        public override string Description => Properties.Resources.CurrencyMethod_Description;
    }

    /// <summary>
    /// Time method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class TimeMethod : CastMethod<DateTime>, IPublicMethod
    {
        /// <summary>
        /// Target is Time, held as DateTime.
        /// </summary>
        public TimeMethod(DataType fromType)
            : base("Time", fromType, DataType.Time)
        {
        }

        public override string DisplayName => Properties.Resources.TimeMethod_DisplayName;

        public override string Description => Properties.Resources.TimeMethod_Description;
    }

    /// <summary>
    /// Date method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DateMethod : CastMethod<DateTime>, IPublicMethod
    {
        /// <summary>
        /// Target is Date, also held as DateTime, so it shares the value type of TimeMethod.
        /// </summary>
        public DateMethod(DataType fromType)
            : base("Date", fromType, DataType.Date)
        {
        }

        public override string DisplayName => Properties.Resources.DateMethod_DisplayName;

        public override string Description => Properties.Resources.DateMethod_Description;
    }
}
