/*
 * Defines the conversion functions of the calculation engine: typed casts built on CastMethod<T>,
 * a factory that picks a cast's storage type from the target DataType, parsers that turn strings
 * into dates, times, reals and time spans, conversions between DateTime and Unix epoch counts, and
 * null substitution. Most row methods declare their argument list through a private
 * SpecifyArgumentTypes helper passed to the base constructor. CalculateRowValueCore then reads the
 * arguments back by position and casts each one to the matching DataValue<T>. Static AddMethods
 * helpers append instances to a caller's list, with and without a culture argument where one
 * exists, and a $Culture suffix on QueryOperatorName tells those variants apart. Parse and range
 * failures caught in the handlers become a null result instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// Conversion to a <see cref="DateTime"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DateTimeMethod : CastMethod<DateTime>, IPublicMethod
    {
        /// <summary>
        /// Conversion to a <see cref="DateTime"/>.
        /// </summary>
        public DateTimeMethod(DataType fromType)
            : base("DateTime", fromType, DataType.DateTime)
        {
        }

        /// <summary>
        /// Display Name
        /// </summary>
        public override sealed string DisplayName
        {
            // Text comes from the assembly's resources, and the overrides are sealed. The
            // DateTime, Integer, Real, LongInteger, SingleReal, TimeSpan, Boolean and String casts
            // all follow this pattern and differ only in name, target type and resource keys.
            get { return Properties.Resources.DateTimeMethod_DisplayName; }
        }

        /// <summary>
        /// Description
        /// </summary>
        public override sealed string Description
        {
            get { return Properties.Resources.DateTimeMethod_Description; }
        }
    }


    /// <summary>
    /// Conversion to a <see cref="Int32"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class IntegerMethod : CastMethod<int>, IPublicMethod
    {
        /// <summary>
        /// Conversion to a <see cref="Int32"/>.
        /// </summary>
        public IntegerMethod(DataType fromType)
            : base("Integer", fromType, DataType.Integer)
        {
        }

        /// <summary>
        /// Display Name
        /// </summary>
        public override sealed string DisplayName
        {
            get { return Properties.Resources.IntegerMethod_DisplayName; }
        }

        /// <summary>
        /// Description
        /// </summary>
        public override sealed string Description
        {
            get { return Properties.Resources.IntegerMethod_Description; }
        }
    }


    /// <summary>
    /// Conversion to a <see cref="Double"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class RealMethod : CastMethod<double>, IPublicMethod
    {
        /// <summary>
        /// Conversion to a <see cref="Double"/>.
        /// </summary>
        public RealMethod(DataType fromType)
            : base("Real", fromType, DataType.Real)
        {
        }

        /// <summary>
        /// Display Name
        /// </summary>
        public override sealed string DisplayName
        {
            get { return Properties.Resources.RealMethod_DisplayName; }
        }

        /// <summary>
        /// Description
        /// </summary>
        public override sealed string Description
        {
            get { return Properties.Resources.RealMethod_Description; }
        }
    }


    /// <summary>
    /// Conversion to a <see cref="Int64"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class LongIntegerMethod : CastMethod<long>, IPublicMethod
    {
        /// <summary>
        /// Conversion to a <see cref="Int64"/>.
        /// </summary>
        public LongIntegerMethod(DataType fromType)
            : base("LongInteger", fromType, DataType.LongInteger)
        {
        }

        /// <summary>
        /// Display Name
        /// </summary>
        public override sealed string DisplayName
        {
            get { return Properties.Resources.LongIntegerMethod_DisplayName; }
        }

        /// <summary>
        /// Description
        /// </summary>
        public override sealed string Description
        {
            get { return Properties.Resources.LongIntegerMethod_Description; }
        }
    }


    /// <summary>
    /// Conversion to a <see cref="Single"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class FloatMethod : CastMethod<float>, IPublicMethod
    {
        /// <summary>
        /// Conversion to a <see cref="Single"/>.
        /// </summary>
        public FloatMethod(DataType fromType)
            : base("SingleReal", fromType, DataType.SingleReal)
        {
        }

        /// <summary>
        /// Display Name
        /// </summary>
        public override sealed string DisplayName
        {
            // The constructor registers this cast under SingleReal, the name of its target
            // DataType, which holds float values, not under the class name.
            get { return Properties.Resources.FloatMethod_DisplayName; }
        }

        /// <summary>
        /// Description
        /// </summary>
        public override sealed string Description
        {
            get { return Properties.Resources.FloatMethod_Description; }
        }
    }


    /// <summary>
    /// Conversion to a <see cref="TimeSpan"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class TimeSpanMethod : CastMethod<TimeSpan>, IPublicMethod
    {
        /// <summary>
        /// Conversion to a <see cref="TimeSpan"/>.
        /// </summary>
        public TimeSpanMethod(DataType fromType)
            : base("TimeSpan", fromType, DataType.TimeSpan)
        {
        }

        /// <summary>
        /// Display Name
        /// </summary>
        public override sealed string DisplayName
        {
            get { return Properties.Resources.TimeSpanMethod_DisplayName; }
        }

        /// <summary>
        /// Description
        /// </summary>
        public override sealed string Description
        {
            get { return Properties.Resources.TimeSpanMethod_Description; }
        }
    }


    /// <summary>
    /// Conversion to a <see cref="Boolean"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class BooleanMethod : CastMethod<bool>, IPublicMethod
    {
        /// <summary>
        /// Conversion to a <see cref="Boolean"/>.
        /// </summary>
        public BooleanMethod(DataType fromType)
            : base("Boolean", fromType, DataType.Boolean)
        {
        }

        /// <summary>
        /// Display Name
        /// </summary>
        public override sealed string DisplayName
        {
            get { return Properties.Resources.BooleanMethod_DisplayName; }
        }

        /// <summary>
        /// Description
        /// </summary>
        public override sealed string Description
        {
            get { return Properties.Resources.BooleanMethod_Description; }
        }
    }


    /// <summary>
    /// Implements a cast between two types
    /// </summary>
    internal static class CastMethodFactory
    {
        /// <summary>
        /// Create a cast for the specified type cast.
        /// </summary>
        /// <param name="from">Cast from.</param>
        /// <param name="to">Cast to.</param>
        /// <returns>The resulting cast method.</returns>
        internal static DataMethod Create(DataType from, DataType to)
        {
            // Tests run in order and the first match wins. Each branch picks the CLR type that
            // stores values of the target DataType; for example, Currency is held as decimal and
            // Real as double.
            if (to == DataType.Real)
            {
                return new CastMethod<double>(from, to);
            }

            if (to == DataType.String)
            {
                return new CastMethod<string>(from, to);
            }
            
            if (to == DataType.Integer)
            {
                return new CastMethod<int>(from, to);
            }
            
            if (to == DataType.Currency)
            {
                return new CastMethod<decimal>(from, to);
            }

            // Every target whose IsTime is true shares DateTime storage, so this one branch covers
            // all of them. It is tested before the Boolean, Binary, LongInteger, TimeSpan and
            // SingleReal checks.
            if (to.IsTime)
            {
                return new CastMethod<DateTime>(from, to);
            }

            if (to == DataType.Boolean)
            {
                return new CastMethod<bool>(from, to);
            }
                        
            if (to == DataType.Binary)
            {
                return new CastMethod<BinaryLargeObject>(from, to);
            }

            if (to == DataType.LongInteger)
            {
                return new CastMethod<long>(from, to);
            }

            if (to == DataType.TimeSpan)
            {
                return new CastMethod<TimeSpan>(from, to);
            }

            if (to == DataType.SingleReal)
            {
                return new CastMethod<float>(from, to);
            }

            // A target DataType that no branch above matches ends here, so a new DataType needs
            // its own branch before this throw.
            throw new InvalidOperationException("Unknown data type.");
        }
    }


    /// <summary>
    /// Parses dates and times from strings using an exact format string and an optional culture.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class DateCastMethod : RowMethod<DateTime>
    {
        /// <summary>
        /// The three nested parsers differ only in name, result type and resource texts. Because
        /// they are nested, they can reach the private constructor, so no class outside
        /// DateCastMethod can derive from it.
        /// </summary>
        private class ParseDateMethod : DateCastMethod
        {
            public ParseDateMethod(bool includeCulture) : base("ParseDate", DataType.Date, includeCulture)
            {
            }

            /// <summary>
            /// Description
            /// </summary>
            public override string Description
            {
                get { return Properties.Resources.ParseDate_Description; }
            }

            /// <summary>
            /// Display Name
            /// </summary>
            public override string DisplayName
            {
                get { return Properties.Resources.ParseDate_DisplayName; }
            }
        }

        private class ParseDateTimeMethod : DateCastMethod
        {
            public ParseDateTimeMethod(bool includeCulture) : base("ParseDateTime", DataType.DateTime, includeCulture)
            {
            }

            /// <summary>
            /// Description
            /// </summary>
            public override string Description
            {
                get { return Properties.Resources.ParseDateTime_Description; }
            }

            /// <summary>
            /// Display Name
            /// </summary>
            public override string DisplayName
            {
                get { return Properties.Resources.ParseDateTime_DisplayName; }
            }
        }

        private class ParseTimeMethod : DateCastMethod
        {
            public ParseTimeMethod(bool includeCulture) : base("ParseTime", DataType.Time, includeCulture)
            {
            }

            /// <summary>
            /// Description
            /// </summary>
            public override string Description
            {
                get { return Properties.Resources.ParseTime_Description; }
            }

            /// <summary>
            /// Display Name
            /// </summary>
            public override string DisplayName
            {
                get { return Properties.Resources.ParseTime_DisplayName; }
            }
        }

        /// <summary>
        /// True for the variant that takes a third argument naming the culture. Here it only
        /// changes the operator name; the calculation tells the variants apart by the argument
        /// count.
        /// </summary>
        private readonly bool useCulture;

        /// <summary>
        /// The argument list is built from useCulture, giving two or three string parameters, and
        /// the result type is the one the nested class passes in.
        /// </summary>
        private DateCastMethod(string name, DataType dataType, bool useCulture) : base(name, "Elteno", dataType, MethodProperties.RemoveNullValues, SpecifyArgumentTypes(useCulture))
        {
            this.useCulture = useCulture;
        }

        /// <summary>
        /// Added to each data method description returned from GetDescription.
        /// </summary>
        public override string Section
        {
            get { return Sections.ConversionFunctions; }
        }

        internal override string QueryOperatorName
        {
            get
            {
                // Both variants share Name, so the suffix keeps their operator names distinct; a
                // method named ParseDate registers its culture variant as ParseDate$Culture.
                if (useCulture)
                {
                    return Name + "$Culture";
                }

                return Name;
            }
        }

        /// <summary>
        /// Appends six methods: ParseDate, ParseDateTime and ParseTime with the culture argument
        /// first, then the same three without it.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            bool[] options = { true, false };

            foreach (bool includeCulture in options)
            {
                dataMethods.Add(new ParseDateMethod(includeCulture));
                dataMethods.Add(new ParseDateTimeMethod(includeCulture));
                dataMethods.Add(new ParseTimeMethod(includeCulture));
            }
        }

        /// <summary>
        /// Arguments are read by position: input text, exact format, then the culture name when
        /// present. Three arguments can only come from the culture variant, because
        /// SpecifyArgumentTypes adds the third parameter only for it.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<DateTime> result)
        {
            var inputValue = (DataValue<string>)arguments[0];
            var dateFormat = (DataValue<string>)arguments[1];
            DataValue<string> cultureName = null;
            if (arguments.Length == 3)
            {
                cultureName = (DataValue<string>)arguments[2];
            }

            try
            {
                // Without a culture argument, the current culture of the executing thread decides
                // month names, separators and the other culture-dependent parts of the format.
                var culture = cultureName == null ? CultureInfo.CurrentCulture : CultureFactory.CreateCulture(cultureName.ValidValue);
                
                DateTime parsed;
                // Whitespace around the input is tolerated, but everything else must match the
                // format exactly. NoCurrentDateDefault makes a time-only format such as HH:mm land
                // on DateTime.MinValue's date instead of today's date.
                if (!DateTime.TryParseExact(
                                inputValue.ValidValue,
                                dateFormat.ValidValue,
                                culture,
                                DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.NoCurrentDateDefault, 
                                out parsed))
                {
                    // An input that does not match the format gives a null result, not an error.
                    result.SetNullValue();
                    return;
                }

                // Time results are moved onto DateTime.MinValue's date, keeping hour, minute,
                // second and millisecond, so ticks finer than a millisecond are dropped. A parsed
                // 18:05:09.1234567 is stored as 18:05:09.123.
                if (ResultType == DataType.Time)
                {
                    var baseDate = DateTime.MinValue;
                    parsed = new DateTime(baseDate.Year, baseDate.Month, baseDate.Day, parsed.Hour, parsed.Minute, parsed.Second, parsed.Millisecond);
                }
                else if (ResultType == DataType.Date)
                {
                    // Date results keep only the calendar date, so a parsed time of 18:05 becomes
                    // midnight of the same day.
                    parsed = parsed.Date;
                }

                result.ValidValue = parsed;
            }
            catch (CultureNotFoundException)
            {
                // CultureNotFoundException derives from ArgumentException, so this handler must
                // come before the general ArgumentException one. Every listed exception ends in a
                // null result.
                result.SetNullValue();
            }
            catch (ArgumentException)
            {
                result.SetNullValue();
            }
            catch (IndexOutOfRangeException)
            {
                result.SetNullValue();
            }
            catch (FormatException)
            {
                result.SetNullValue();
            }
        }

        /// <summary>
        /// Input and format are always strings; the culture variant appends a third string
        /// parameter for the culture name.
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(bool useCulture)
        {
            var listBuilder = new ImmutableListBuilder<CalculationType>(new[]{ DataType.String.CalculationType, DataType.String.CalculationType });
            if (useCulture)
            {
                listBuilder.Add(DataType.String.CalculationType);
            }

            return listBuilder.Build();
        }
    }


    /// <summary>
    /// Converts a LongInteger count of milliseconds since the Unix epoch, midnight at the start of
    /// 1970, into a DateTime.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class FromEpochMillisecondsMethod : RowMethod<DateTime>
    {
        public FromEpochMillisecondsMethod() : base("FromEpochMilliseconds", "Elteno", DataType.DateTime, MethodProperties.RemoveNullValues, SpecifyArgumentTypes())
        {
        }

        /// <summary>
        /// Description
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.FromEpochMillisecondsMethod_Description; }
        }

        /// <summary>
        /// Display Name
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.FromEpochMillisecondsMethod_DisplayName; }
        }

        /// <summary>
        /// Added to each data method description returned from GetDescription.
        /// </summary>
        public override string Section
        {
            get { return Sections.ConversionFunctions; }
        }

        internal override string QueryOperatorName
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// Registers a single instance; this method has no culture variant.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new FromEpochMillisecondsMethod());
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<DateTime> result)
        {
            var eMs = (DataValue<long>)arguments[0];

            try
            {
                // Ticks are 100 ns, so the count is scaled by TicksPerMillisecond (10,000) and
                // added to the epoch's ticks. A count of 1500 gives the epoch plus 1.5 seconds,
                // and negative counts fall before the epoch. The result has
                // DateTimeKind.Unspecified.
                result.ValidValue = new DateTime(new DateTime(1970, 1, 1).Ticks + eMs.ValidValue * TimeSpan.TicksPerMillisecond);
            }
            catch (ArgumentException)
            {
                // A tick total outside DateTime's range makes the constructor throw
                // ArgumentOutOfRangeException, which this ArgumentException handler catches, and
                // the result becomes null.
                result.SetNullValue();
            }
        }

        private static ImmutableList<CalculationType> SpecifyArgumentTypes()
        {
            var listBuilder = new ImmutableListBuilder<CalculationType>(new[] { DataType.LongInteger.CalculationType });

            return listBuilder.Build();
        }
    }


    /// <summary>
    /// Works like FromEpochMillisecondsMethod, except that the LongInteger argument counts whole
    /// seconds since the Unix epoch.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class FromEpochSecondsMethod : RowMethod<DateTime>
    {
        public FromEpochSecondsMethod() : base("FromEpochSeconds", "Elteno", DataType.DateTime, MethodProperties.RemoveNullValues, SpecifyArgumentTypes())
        {
        }

        /// <summary>
        /// Description
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.FromEpochSecondsMethod_Description; }
        }

        /// <summary>
        /// Display Name
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.FromEpochSecondsMethod_DisplayName; }
        }

        /// <summary>
        /// Added to each data method description returned from GetDescription.
        /// </summary>
        public override string Section
        {
            get { return Sections.ConversionFunctions; }
        }

        internal override string QueryOperatorName
        {
            get
            {
                return Name;
            }
        }

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new FromEpochSecondsMethod());
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<DateTime> result)
        {
            var eS = (DataValue<long>)arguments[0];

            try
            {
                // Seconds are scaled by TicksPerSecond (10,000,000), so 86,400 gives the epoch
                // plus one day.
                result.ValidValue = new DateTime(new DateTime(1970, 1, 1).Ticks + eS.ValidValue * TimeSpan.TicksPerSecond);
            }
            catch (ArgumentException)
            {
                // A tick total outside DateTime's range gives null.
                result.SetNullValue();
            }
        }

        private static ImmutableList<CalculationType> SpecifyArgumentTypes()
        {
            var listBuilder = new ImmutableListBuilder<CalculationType>(new[] { DataType.LongInteger.CalculationType });

            return listBuilder.Build();
        }
    }


    /// <summary>
    /// Parses a string into a Real, with an optional second string argument naming the culture.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ParseRealMethod : RowMethod<double>
    {
        private readonly bool useCulture;

        /// <summary>
        /// The constructor is private, so instances come only from AddMethods, one for each
        /// useCulture value.
        /// </summary>
        private ParseRealMethod(bool useCulture) : base("ParseReal", "Elteno", DataType.Real, MethodProperties.RemoveNullValues, SpecifyArgumentTypes(useCulture))
        {
            this.useCulture = useCulture;
        }

        /// <summary>
        /// Description
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.ParseRealMethod_Description; }
        }

        /// <summary>
        /// Display Name
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.ParseRealMethod_DisplayName; }
        }

        /// <summary>
        /// Added to each data method description returned from GetDescription.
        /// </summary>
        public override string Section
        {
            get { return Sections.ConversionFunctions; }
        }

        internal override string QueryOperatorName
        {
            get
            {
                // Appends $Culture so the one-argument and two-argument variants have distinct
                // operator names.
                if (useCulture)
                {
                    return Name + "$Culture";
                }
                return Name;
            }
        }

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new ParseRealMethod(true));
            dataMethods.Add(new ParseRealMethod(false));
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
        {
            var inputValue = (DataValue<string>)arguments[0];
            DataValue<string> cultureName = null;
            // Two arguments mean the culture variant, and the second one holds the culture name.
            if (arguments.Length == 2)
            {
                cultureName = (DataValue<string>)arguments[1]; 
            }

            try
            {
                var culture = cultureName == null ? CultureInfo.CurrentCulture : CultureFactory.CreateCulture(cultureName.ValidValue);
                double parsed;
                // NumberStyles.Any accepts every number style except hexadecimal: surrounding
                // whitespace, leading or trailing sign, thousands separators, decimal point,
                // exponent, parentheses and currency symbol, all read through the chosen culture.
                // With de-DE, for instance, "1.234,5" parses to 1234.5.
                if (double.TryParse(inputValue.ValidValue, NumberStyles.Any, culture, out parsed))
                {
                    result.ValidValue = parsed;
                }
                else
                {
                    // Text that does not parse as a number gives null.
                    result.SetNullValue();
                }
                
            }
            catch (OverflowException)
            {
                // Each of these handlers turns the exception into a null row value.
                // CultureNotFoundException again comes before its base class, ArgumentException.
                result.SetNullValue();
            }
            catch (FormatException)
            {
                result.SetNullValue();
            }
            catch (CultureNotFoundException)
            {
                result.SetNullValue();
            }
            catch(ArgumentException)
            {
                result.SetNullValue();
            }
        }

        /// <summary>
        /// One string parameter for the input, plus a second for the culture name in the culture
        /// variant.
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(bool useCulture)
        {
            var listBuilder = new ImmutableListBuilder<CalculationType>(new[]{ DataType.String.CalculationType });
            if (useCulture)
            {
                listBuilder.Add(DataType.String.CalculationType);
            }

            return listBuilder.Build();
        }
    }

    /// <summary>
    /// Parses a string into a TimeSpan through TimeSpanFormatter, using a format string and an
    /// optional culture name.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ParseTimeSpanMethod : RowMethod<TimeSpan>
    {
        private readonly bool useCulture;

        private ParseTimeSpanMethod(bool useCulture)
            : base("ParseTimeSpan", "Elteno", DataType.TimeSpan, MethodProperties.RemoveNullValues, SpecifyArgumentTypes(useCulture))
        {
            this.useCulture = useCulture;
        }

        /// <summary>
        /// Description
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.ParseTimeSpanMethod_Description; }
        }

        /// <summary>
        /// Display Name
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.ParseTimeSpanMethod_DisplayName; }
        }

        /// <summary>
        /// Added to each data method description returned from GetDescription.
        /// </summary>
        public override string Section
        {
            get { return Sections.ConversionFunctions; }
        }

        internal override string QueryOperatorName
        {
            get
            {
                if (useCulture)
                {
                    return Name + "$Culture";
                }
                return Name;
            }
        }

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new ParseTimeSpanMethod(true));
            dataMethods.Add(new ParseTimeSpanMethod(false));
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<TimeSpan> result)
        {
            var inputValue = (DataValue<string>)arguments[0];
            var formatString = (DataValue<string>)arguments[1];
            DataValue<string> cultureName = null;
            if (arguments.Length == 3)
            {
                cultureName = (DataValue<string>)arguments[2];
            }

            try
            {
                var tsFormatter = new TimeSpanFormatter();
                TimeSpan ts = TimeSpan.Zero;
                CultureInfo culture;
                // Unlike the other parsers, this one treats an unknown, null or invalid culture
                // argument as no culture: CultureName is simply left unset and parsing still goes
                // ahead.
                if (cultureName != null && cultureName.HasValidValue && CultureFactory.TryGetCulture(cultureName.ValidValue, out culture))
                {
                    // The culture is passed to the formatter by name; the CultureInfo from
                    // TryGetCulture serves only as the existence check.
                    tsFormatter.CultureName = cultureName.ValidValue;
                }
     
                // The format string is assigned before TryParse, so the input is read against it.
                tsFormatter.FormatString = formatString.ValidValue;
                // On success the parsed span becomes the result; otherwise the result is null.
                if (tsFormatter.TryParse(inputValue.ValidValue, out ts))
                {
                    result.ValidValue = ts;
                }
                else
                {
                    result.SetNullValue();
                }    
            }
            catch (CultureNotFoundException)
            {
                result.SetNullValue();
            }
            catch (ArgumentException)
            {
                result.SetNullValue();
            }
            catch(FormatException)
            {
                result.SetNullValue();
            }
        }

        /// <summary>
        /// Input and format strings, plus a third string for the culture name in the culture
        /// variant.
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(bool useCulture)
        {
            var listBuilder = new ImmutableListBuilder<CalculationType>(new[] { DataType.String.CalculationType, DataType.String.CalculationType});
            if (useCulture)
            {
                listBuilder.Add(DataType.String.CalculationType);
            }

            return listBuilder.Build();
        }
    }

    /// <summary>
    /// Conversion to a <see cref="String"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class StringMethod : CastMethod<string>, IPublicMethod
    {
        /// <summary>
        /// Conversion to a <see cref="String"/>.
        /// </summary>
        public StringMethod(DataType fromType)
            : base("String", fromType, DataType.String)
        {
        }

        /// <summary>
        /// Display Name
        /// </summary>
        public override sealed string DisplayName
        {
            get { return Properties.Resources.StringMethod_DisplayName; }
        }

        /// <summary>
        /// Description
        /// </summary>
        public override sealed string Description
        {
            get { return Properties.Resources.StringMethod_Description; }
        }
    }


    /// <summary>
    /// <para>
    /// Defines the substitute error to null method.
    /// </para>
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SubstituteErrorMethod<T> : RowMethod<T>
    {
        /// <summary>
        /// <para>
        /// Initializes a new instance of the <see cref="SubstituteErrorMethod{T}"/> class.
        /// </para>
        /// </summary>
        /// <param name="inputType">The input type.</param>
        public SubstituteErrorMethod(DataType inputType)
            : base("SE", "Elteno", inputType, MethodProperties.None, CalculationType.Columns(inputType, inputType))
        {
        }

        /// <summary>
        /// <para>
        /// Gets a human-readable string representing the operator.
        /// </para>
        /// </summary>
        /// <value>
        /// <para>
        /// A human-readable string representing the operator.
        /// </para>
        /// </value>
        /// <remarks>
        /// <para>
        /// Returns a human-readable string representing the operator.
        /// This may be shown to the user when the variable is selected.
        /// </para>
        /// </remarks>
        public override string DisplayName
        {
            get { return Properties.Resources.SubstituteErrorMethod_DisplayName; }
        }

        /// <summary>
        /// Gets a human-readable string representing what the method does.
        /// </summary>
        /// <value>
        /// A human-readable string representing what the method does.
        /// </value>
        /// <remarks>
        /// <para>
        /// Returns a longer, human-readable string describing what the method does.
        /// This may be shown to the user when a choice has to be made.
        /// </para>
        /// </remarks>
        public override string Description
        {
            get { return Properties.Resources.SubstituteErrorMethod_Description; }
        }

        /// <summary>
        /// The section this method should belong to
        /// </summary>
        public override string Section
        {
            get { return Sections.ConversionFunctions; }
        }

        /// <summary>
        /// <para>
        /// Gets the name of the method as it should be presented in the registry.
        /// </para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// If the methods are identified by <see cref="Name"/> and <see cref="InputDataType"/>,
        /// this must be unique for the input data type.
        /// </para>
        /// </remarks>
        internal override string QueryOperatorName
        {
            // Returns SN, the same operator name SubstituteNullMethod uses, so both methods map to
            // one query operator even though their Name values differ (SE and SN).
            get { return "SN"; }
        }

        /// <summary>
        /// Marked obsolete; this class has no row calculation of its own.
        /// </summary>
        internal override bool IsObsolete
        {
            get { return true; }
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<T> result)
        {
            // Always throws; the message points to queries for evaluating this method.
            throw ExceptionHelper.InvalidOperation("This is implemented in the new C++ data engine - use queries.");
        }
    }


    /// <summary>
    /// Returns the first argument when it holds a valid value and the second otherwise. Both
    /// arguments and the result share the input type.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SubstituteNullMethod<T> : RowMethod<T>
    {
        /// <summary>
        /// Takes two columns of the input type and passes MethodProperties.None, unlike the
        /// RemoveNullValues the converters in this file use.
        /// </summary>
        public SubstituteNullMethod(DataType inputType)
            : base("SN", "Elteno", inputType, MethodProperties.None, CalculationType.Columns(inputType, inputType))
        {
        }

        public override string DisplayName
        {
            get { return Properties.Resources.SubstituteNullMethod_DisplayName; }
        }

        public override string Description
        {
            get { return Properties.Resources.SubstituteNullMethod_Description; }
        }

        /// <summary>
        /// The section this method should belong to
        /// </summary>
        public override string Section
        {
            get { return Sections.ConversionFunctions; }
        }

        internal override string QueryOperatorName
        {
            get { return Name; }
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<T> result)
        {
            var source = (DataValue<T>)arguments[0];
            var alternative = (DataValue<T>)arguments[1];

            // Only a valid source is kept; every other case copies from the alternative through
            // AssignFrom, whatever the alternative's state.
            if (source.HasValidValue)
            {
                result.AssignFrom(source);
            }
            else
            {
                result.AssignFrom(alternative);
            }
        }
    }


    /// <summary>
    /// Converts a DateTime into whole milliseconds since the Unix epoch, returned as LongInteger.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ToEpochMillisecondsMethod : RowMethod<long>
    {
        public ToEpochMillisecondsMethod(DataType inputType) : base("ToEpochMilliseconds", "Elteno", DataType.LongInteger, MethodProperties.RemoveNullValues, SpecifyArgumentTypes(inputType))
        {
        }

        /// <summary>
        /// Description
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.ToEpochMillisecondsMethod_Description; }
        }

        /// <summary>
        /// Display Name
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.ToEpochMillisecondsMethod_DisplayName; }
        }

        /// <summary>
        /// Added to each data method description returned from GetDescription.
        /// </summary>
        public override string Section
        {
            get { return Sections.ConversionFunctions; }
        }

        internal override string QueryOperatorName
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// Registered only for DateTime input, although the constructor accepts any input type.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new ToEpochMillisecondsMethod(DataType.DateTime));
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<long> result)
        {
            var DT = (DataValue<DateTime>)arguments[0];

            try
            {
                // The tick difference is divided by TicksPerMillisecond with integer division,
                // which truncates toward zero. The epoch plus 2.5 s (25,000,000 ticks) gives 2500,
                // and 1.5 ms before the epoch (-15,000 ticks) gives -1, not -2.
                result.ValidValue = (DT.ValidValue.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond;
            }
            catch (ArgumentException)
            {
                result.SetNullValue();
            }
        }

        /// <summary>
        /// The single parameter has the constructor's input type.
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(DataType inputType)
        {
            var listBuilder = new ImmutableListBuilder<CalculationType>(new[] { inputType.CalculationType });

            return listBuilder.Build();
        }
    }


    /// <summary>
    /// Converts a DateTime into whole seconds since the Unix epoch, returned as LongInteger.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ToEpochSecondsMethod : RowMethod<long>
    {
        public ToEpochSecondsMethod(DataType inputType) : base("ToEpochSeconds", "Elteno", DataType.LongInteger, MethodProperties.RemoveNullValues, SpecifyArgumentTypes(inputType))
        {
        }

        /// <summary>
        /// Description
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.ToEpochSecondsMethod_Description; }
        }

        /// <summary>
        /// Display Name
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.ToEpochSecondsMethod_DisplayName; }
        }

        /// <summary>
        /// Added to each data method description returned from GetDescription.
        /// </summary>
        public override string Section
        {
            get { return Sections.ConversionFunctions; }
        }

        internal override string QueryOperatorName
        {
            get
            {
                return Name;
            }
        }

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            // Registered only for DateTime input.
            dataMethods.Add(new ToEpochSecondsMethod(DataType.DateTime));
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<long> result)
        {
            var DT = (DataValue<DateTime>)arguments[0];

            try
            {
                // Integer division by TicksPerSecond truncates toward zero, so 2.5 s after the
                // epoch gives 2 and 2.5 s before it gives -2.
                result.ValidValue = (DT.ValidValue.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond;
            }
            catch (ArgumentException)
            {
                result.SetNullValue();
            }
        }

        private static ImmutableList<CalculationType> SpecifyArgumentTypes(DataType inputType)
        {
            var listBuilder = new ImmutableListBuilder<CalculationType>(new[] { inputType.CalculationType });

            return listBuilder.Build();
        }
    }
}
