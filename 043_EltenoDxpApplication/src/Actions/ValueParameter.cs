/*
 * Holds the fixed description of one primitive-typed parameter: its name, type, required flag,
 * allowed-value sets, and numeric and length bounds. Instances come only from FromPrimitiveType,
 * which rejects non-primitive types and replaces each missing bound with a wide default. The
 * private constructor turns empty enum sets into null, so consumers see concrete bounds and either
 * null or a non-empty set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Application.Actions
{
    internal class ValueParameter
    {
        private ValueParameter(string name, PrimitiveParameterType parameterType, bool required, string description, HashSet<string> stringEnumEntries, HashSet<int> integerEnumEntries, HashSet<double> numberEnumEntries, HashSet<bool> booleanEnumEntries, double maximum, bool exclusiveMaximum, double minimum, bool exclusiveMinimum, uint maxLength, uint minLength)
        {
            Name = name;
            Description = description;
            ParameterType = parameterType;
            Required = required;
            // For a null set, ?.Count gives null and the comparison is false, so both a null and
            // an empty set become null. Non-empty sets are stored by reference, not copied.
            StringEnumEntries = stringEnumEntries?.Count > 0 ? stringEnumEntries : null;
            IntegerEnumEntries = integerEnumEntries?.Count > 0 ? integerEnumEntries : null;
            NumberEnumEntries = numberEnumEntries?.Count > 0 ? numberEnumEntries : null;
            BooleanEnumEntries = booleanEnumEntries?.Count > 0 ? booleanEnumEntries : null;
            Maximum = maximum;
            ExclusiveMaximum = exclusiveMaximum;
            Minimum = minimum;
            ExclusiveMinimum = exclusiveMinimum;
            MaxLength = maxLength;
            MinLength = minLength;
        }

        public static ValueParameter FromPrimitiveType(string name, PrimitiveParameterType type, bool required, string description, HashSet<string> stringEnumEntries, HashSet<int> integerEnumEntries, HashSet<double> numberEnumEntries, HashSet<bool> booleanEnumEntries, double? maximum, bool? exclusiveMaximum, double? minimum, bool? exclusiveMinimum, uint? maxLength, uint? minLength)
        {
            // Only Boolean, Integer, Number and String are accepted; any other value throws
            // ArgumentOutOfRangeException naming type and carrying the rejected value.
            var primitiveParameterTypes = new[] { PrimitiveParameterType.Boolean, PrimitiveParameterType.Integer, PrimitiveParameterType.Number, PrimitiveParameterType.String };
            if (primitiveParameterTypes.Any(c => c == type))
            {
                // Missing bounds widen to no limit: maximum becomes Double.MaxValue, minimum
                // Double.MinValue, maxLength UInt32.MaxValue and minLength 0, with both exclusive
                // flags false. For example, maximum null and minimum 5 give Maximum
                // Double.MaxValue and an inclusive Minimum of 5. Nothing checks that minimum is
                // below maximum.
                return new ValueParameter(name, type, required, description, stringEnumEntries, integerEnumEntries, numberEnumEntries, booleanEnumEntries, maximum ?? Double.MaxValue, exclusiveMaximum ?? false, minimum ?? Double.MinValue, exclusiveMinimum ?? false, maxLength ?? UInt32.MaxValue, minLength ?? 0);
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public string Name { get; }
        public PrimitiveParameterType ParameterType { get; }
        public bool Required { get; }
        public string Description { get; }
        public HashSet<string> StringEnumEntries { get; }
        public HashSet<int> IntegerEnumEntries { get; }
        public HashSet<double> NumberEnumEntries { get; }
        public HashSet<bool> BooleanEnumEntries { get; }
        public double Maximum { get; }
        public bool ExclusiveMaximum { get; }
        public double Minimum { get; }
        public bool ExclusiveMinimum { get; }
        public uint MaxLength { get; }
        public uint MinLength { get; }
    }
}
