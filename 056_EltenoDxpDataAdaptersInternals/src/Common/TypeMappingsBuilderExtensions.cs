using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;
using System;

namespace Elteno.Dxp.Data.Adapters.Internals.Common
{
    /// <summary>
    /// Extensions to the <see cref="TypeMappingsBuilder"/> class.
    /// </summary>
    internal static class TypeMappingsBuilderExtensions
    {
        /// <summary>
        /// Adds information so that the column is not filterable on the database
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <returns>The builder.</returns>
        public static TypeMappingsBuilder.TypeMappingBuilder WithoutFiltering(this TypeMappingsBuilder.TypeMappingBuilder builder)
        {
            // Filtering is switched off through a column attribute whose value is the text form of
            // false, not through a bool, so downstream readers must parse the string.
            return builder.WithCustomColumnAttributes(new TypeMappingColumnAttributesFactory(c =>
            {
                c.Attributes["SupportsDataOnDemandFilter"] = bool.FalseString;
            }));
        }

        /// <summary>
        /// Trims the read value if it is a string. Assumes string! 
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <returns></returns>
        public static TypeMappingsBuilder TrimEndSpaces(this TypeMappingsBuilder builder)
        {
            // This registers only a string to string mapping, so it takes effect only for columns
            // read as strings. Only trailing space characters are removed; tabs and other
            // whitespace stay.
            builder.Read<string>()
                .As<string>()
                .With(v => v.TrimEnd(' '));
            return builder;
        }

        /// <summary>
        /// Populate the builder with default gettter implementations for converting between boolean and numeric types.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <returns>The updated builder.</returns>
        /// <remarks>This covers both true/false and 0/non-zero approaches.</remarks>
        public static TypeMappingsBuilder DefaultConvertBools(this TypeMappingsBuilder builder)
        {
            // Any string other than "True" or "False" in either case, ignoring surrounding
            // whitespace, makes bool.Parse throw, and a null string throws as well. For numbers
            // zero is false and any non-zero value, including negative ones, is true.
            builder.As<bool>()
                .Read<string>().With(bool.Parse)
                .Read<sbyte>().With(x => x != 0)
                .Read<byte>().With(x => x > 0)
                .Read<short>().With(x => x != 0)
                .Read<ushort>().With(x => x > 0)
                .Read<int>().With(x => x != 0)
                .Read<uint>().With(x => x > 0)
                .Read<long>().With(x => x != 0L)
                .Read<ulong>().With(x => x > 0UL)
                .Read<float>().With(x => x != 0)
                .Read<double>().With(x => x != 0)
                .Read<decimal>().With(x => x != 0M);
            return builder;
        }

        /// <summary>
        /// Populate the builder with default implementations for converting between numeric types.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <returns>The updated builder.</returns>
        /// <remarks>This covers some but not all conversions.</remarks>
        public static TypeMappingsBuilder DefaultCastNumericTypes(this TypeMappingsBuilder builder)
        {
            // Widening casts such as byte to int are lossless and need no explicit cast. Integer
            // to float or double can lose precision, and a long above 2^24 does not round-trip
            // through float.
            builder.Read<byte>().As<int>().With(v => v);
            builder.Read<byte>().As<long>().With(v => v);
            builder.Read<byte>().As<float>().With(v => v);
            builder.Read<byte>().As<double>().With(v => v);
            builder.Read<byte>().As<decimal>().With(v => v);
            builder.Read<short>().As<int>().With(v => v);
            builder.Read<short>().As<long>().With(v => v);
            builder.Read<short>().As<float>().With(v => v);
            builder.Read<short>().As<double>().With(v => v);
            builder.Read<short>().As<decimal>().With(v => v);
            builder.Read<int>().As<long>().With(v => v);
            builder.Read<int>().As<float>().With(v => v);
            builder.Read<int>().As<double>().With(v => v);
            builder.Read<int>().As<decimal>().With(v => v);
            // The long to int cast is unchecked, so values outside the int range wrap. For
            // example, 2147483648 becomes -2147483648.
            builder.Read<long>().As<int>().With(v => (int)v);
            builder.Read<long>().As<float>().With(v => v);
            builder.Read<long>().As<double>().With(v => v);
            builder.Read<long>().As<decimal>().With(v => v);
            // Casts from floating point to integers truncate toward zero, so 2.9 becomes 2 and
            // -2.9 becomes -2. NaN or out of range values give an unspecified result because the
            // context is unchecked.
            builder.Read<float>().As<int>().With(v => (int)v);
            builder.Read<float>().As<long>().With(v => (long)v);
            builder.Read<float>().As<double>().With(v => v);
            // Casting float or double to decimal throws OverflowException for NaN, infinity or
            // magnitudes beyond the decimal range.
            builder.Read<float>().As<decimal>().With(v => (decimal)v);
            builder.Read<double>().As<int>().With(v => (int)v);
            builder.Read<double>().As<long>().With(v => (long)v);
            builder.Read<double>().As<float>().With(v => (float)v);
            builder.Read<double>().As<decimal>().With(v => (decimal)v);
            // Casting decimal to an integer truncates the fraction and throws OverflowException
            // when the value is outside the target range, unlike the wrapping long to int cast
            // above.
            builder.Read<decimal>().As<int>().With(v => (int)v);
            builder.Read<decimal>().As<long>().With(v => (long)v);
            builder.Read<decimal>().As<float>().With(v => (float)v);
            builder.Read<decimal>().As<double>().With(v => (double)v);
            return builder;
        }
    }
}
