/*
 * Validates and formats string parameter values against an inclusive length range, keeping both
 * bounds through serialization and in equality. TypeValidation enforces the range, while the base
 * TypeHandler holds the enum entries and the rest of the serialized state.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Actions
{
    [PersistenceVersion(60, 0)]
    [PersistenceCompatibilityTypeAdded(60, 0)]
    [Serializable]
    internal class StringTypeHandler : TypeHandler<string>
    {
        private readonly uint maxLength;
        private readonly uint minLength;

        internal StringTypeHandler(uint maxLength, uint minLength, HashSet<string> enumEntries)
            : base(enumEntries)
        {
            this.maxLength = maxLength;
            this.minLength = minLength;
        }

        /// <summary>
        /// Deserialization constructor; its keys must match those written in GetObjectData.
        /// </summary>
        private StringTypeHandler(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            maxLength = info.GetValue<uint>("MaxLength");
            minLength = info.GetValue<uint>("MinLength");
        }

        protected override string ValueFormatter(string value)
        {
            return DataType.String.Formatter.Format(value);
        }

        /// <summary>
        /// Both bounds are inclusive, and the maximum is checked first. Example with max 5 and min
        /// 2: length 6 fails as too long, length 1 fails as too short, and lengths 2 to 5 pass with
        /// a null message.
        /// </summary>
        protected override bool TypeValidation(string value, out string userErrorMessage)
        {
            if (maxLength < value.Length)
            {
                userErrorMessage = Localization.FormatInvariant(Resources.ValueInput_ValueIsToLong, value, maxLength);
                return false;
            }
            else if (minLength > value.Length)
            {
                userErrorMessage = Localization.FormatInvariant(Resources.ValueInput_ValueIsToShort, value, minLength);
                return false;
            }

            userErrorMessage = null;
            return true;
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("MaxLength", maxLength);
            info.AddValue("MinLength", minLength);
            base.GetObjectData(info, context);
        }

        internal override PrimitiveParameterType ParameterType
        {
            get { return PrimitiveParameterType.String; }
        }

        /// <summary>
        /// Equal only to another StringTypeHandler with the same bounds and equal base state, which
        /// matches the fields mixed into GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherTypHandler = obj as StringTypeHandler;
            if (otherTypHandler == null) return false;
            if (otherTypHandler.maxLength.Equals(maxLength))
            {
                if (otherTypHandler.minLength.Equals(minLength))
                {
                    return base.Equals(otherTypHandler);
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = base.GetHashCode();

            // Each step sets hashCode to 138 times itself plus the field hash, wrapping on
            // overflow in the default unchecked context. Example: base 1, max 10, min 0 gives 148,
            // then 20424.
            hashCode += 137*hashCode + maxLength.GetHashCode();
            hashCode += 137*hashCode + minLength.GetHashCode();

            return hashCode;
        }
    }
}
