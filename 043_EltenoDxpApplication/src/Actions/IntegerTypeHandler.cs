/*
 * Validates integer parameter values against an inclusive minimum and maximum, on top of the
 * enum-entry handling of the TypeHandler base. The bounds also feed formatting-independent checks
 * through IIntegerLimits. The bounds survive binary serialization under fixed keys and take part
 * in equality and hashing, so two handlers with equal base state and equal bounds are
 * interchangeable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Actions.Dto;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Actions
{
    [Serializable]
    [PersistenceVersion(60, 0)]
    [PersistenceCompatibilityTypeAdded(60, 0)]
    internal class IntegerTypeHandler : TypeHandler<int>, IIntegerLimits
    {
        readonly int _maximum;
        readonly int _minimum;

        /// <summary>
        /// The maximum comes before the minimum in this signature, so callers must keep that order.
        /// </summary>
        internal IntegerTypeHandler(int maximum, int minimum, HashSet<int> enumEntries) : base(enumEntries)
        {
            _maximum = maximum;
            _minimum = minimum;
        }

        /// <summary>
        /// Reads the bounds back under the same keys GetObjectData writes; renaming a key on only
        /// one side breaks loading.
        /// </summary>
        IntegerTypeHandler(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _maximum = info.GetInt32("Maximum");
            _minimum = info.GetInt32("Minimum");
        }

        protected override string ValueFormatter(int value)
        {
            return DataType.Integer.Formatter.Format(value);
        }

        internal override PrimitiveParameterType ParameterType => PrimitiveParameterType.Integer;

        /// <summary>
        /// Both bounds are inclusive: with minimum 1 and maximum 10, the value 0 fails as too
        /// small, 11 fails as too big, and 1 and 10 both pass. The lower bound is checked first, so
        /// its message wins.
        /// </summary>
        protected override bool TypeValidation(int value, out string userErrorMessage)
        {
            if (_minimum > value)
            {
                userErrorMessage = Localization.FormatInvariant(Properties.Resources.ValueInput_ValueIsToSmallInclusive, value, _minimum);
                return false;
            }
            if (_maximum < value)
            {
                userErrorMessage = Localization.FormatInvariant(Properties.Resources.ValueInput_ValueIsToBigInclusive, value, _maximum);
                return false;
            }
            
            userErrorMessage = null;
            return true;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Maximum", _maximum);
            info.AddValue("Minimum", _minimum);
        }

        /// <summary>
        /// The type test accepts subclasses, and both bounds must match after the base state is
        /// compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is IntegerTypeHandler other))
            {
                return false;
            }

            if (!base.Equals(other))
            {
                return false;
            }

            if (!_maximum.Equals(other._maximum))
            {
                return false;
            }

            return _minimum.Equals(other._minimum);
        }

        /// <summary>
        /// Each step works out to hash = 138 * hash + field, folding in the maximum and then the
        /// minimum so that equal handlers give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            hash += 137 * hash + _maximum.GetHashCode();
            hash += 137 * hash + _minimum.GetHashCode();
            return hash;
        }

        IntegerLimits IIntegerLimits.GetIntegerLimits()
        {
            return new IntegerLimits(_maximum, _minimum);
        }
    }
}
