using System;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
    /// <summary>
    /// Specifies arguments for a <see cref="ValueRenderer"/>.
    /// </summary>
    [ApiVersion("2.2.0")]
    public sealed class ValueRendererArgs : IEquatable<ValueRendererArgs>, IDataCacheValueType
    {
        private readonly int width;
        private readonly int height;
        private readonly DataValueProperties dataValueProperties;
        private readonly DataValue value;
        private readonly string formattedValue;
        private readonly float pixelRatio;

        internal ValueRendererArgs(int width, int height, DataValueProperties dataValueProperties, DataValue value, string formattedValue) : this(width, height, dataValueProperties, value, formattedValue, 1f)
        {
        }

        internal ValueRendererArgs(int width, int height, DataValueProperties dataValueProperties, DataValue value, string formattedValue, float pixelRatio)
        {
            // dataValueProperties must be non-null because GetHashCode, Equals and
            // SizeWithChildren use it without checks.
            Internal.Utilities.Robustness.ValidateArgumentNotNull("dataValueProperties", dataValueProperties);
            this.width = width;
            this.height = height;
            this.pixelRatio = pixelRatio;
            this.dataValueProperties = dataValueProperties;
            this.value = value;
            // A null formatted value is stored as "", so the hash and comparisons never see null.
            this.formattedValue = formattedValue ?? "";
        }


        /// <summary>
        /// Gets a hash code for these arguments.
        /// </summary>
        /// <returns>The calculated hash code.</returns>
        [ApiVersion("2.2.0")]
        public override int GetHashCode()
        {
            // Combines fields as hash*37+field starting at 23; this relies on unchecked overflow
            // wraparound. A null value or a value without ValidValue adds nothing, which matches
            // Equals treating those cases as equal.
            int hash = 23;
            hash = (hash * 37) + width;
            hash = (hash * 37) + height;
            hash = (hash * 37) + this.dataValueProperties.GetHashCode();
            hash = (hash * 37) + this.formattedValue.GetHashCode();
            hash = (hash * 37) + this.pixelRatio.GetHashCode();
            if (this.value != null && this.value.ValidValue != null)
            {
                hash = (hash * 37) + this.value.ValidValue.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Specifies equality by comparing the state of the current instance to that of the specified instance.
        /// </summary>
        /// <param name="obj">The instance to compare the current instance to.</param>
        /// <returns>True if the instances are equal.</returns>
        [ApiVersion("2.2.0")]
        public override bool Equals(object obj)
        {
            ValueRendererArgs objTyped = obj as ValueRendererArgs;
            return this.Equals(objTyped);
        }

        /// <summary>
        /// Specifies equality by comparing the state of the current instance to that of the specified instance.
        /// </summary>
        /// <param name="other">The instance to compare the current instance to.</param>
        /// <returns>True if the instances are equal.</returns>
        [ApiVersion("2.2.0")]
        public bool Equals(ValueRendererArgs other)
        {
            if (other == null)
            {
                return false;
            }
            bool result =
                this.width == other.width &&
                this.height == other.height &&
                this.dataValueProperties.Equals(other.dataValueProperties) &&
                this.formattedValue == other.formattedValue &&
                this.pixelRatio == other.pixelRatio;

            // Two present values with null ValidValue are equal; a null value equals only another
            // null value.
            if (this.value != null && other.value != null)
            {
                if (this.value.ValidValue == null)
                {
                    result &= other.value.ValidValue == null;
                }
                else
                {
                    result &= this.value.ValidValue.Equals(other.value.ValidValue);
                }
            }
            else
            {
                result &= this.value == null && other.value == null;
            }
            return result;
        }

        /// <summary>
        /// Gets the lower bound for the width of the value area.
        /// </summary>
        [ApiVersion("2.2.0")]
        public int Width
        {
            [ApiVersion("2.2.0")]
            get { return this.width; }
        }

        /// <summary>
        /// Gets the lower bound for the height of the value area.
        /// </summary>
        [ApiVersion("2.2.0")]
        public int Height
        {
            [ApiVersion("2.2.0")]
            get { return this.height; }
        }

        /// <summary>
        /// Gets the properties of the value to be rendered.
        /// </summary>
        [ApiVersion("2.2.0")]
        public DataValueProperties DataValueProperties
        {
            [ApiVersion("2.2.0")]
            get { return this.dataValueProperties; }
        }

        /// <summary>
        /// Gets the value to be rendered.
        /// </summary>
        [ApiVersion("2.2.0")]
        public DataValue DataValue
        {
            [ApiVersion("2.2.0")]
            get { return this.value; }
        }

        /// <summary>
        /// Gets the value to be rendered, formatted for an end user.
        /// </summary>
        [ApiVersion("2.2.0")]
        public string FormattedValue
        {
            [ApiVersion("2.2.0")]
            get { return this.formattedValue; }
        }

        /// <summary>
        /// Gets the available size of the value area.
        /// </summary>
        public Size Size
        {
            [ApiVersion("2.2.0")]
            get { return new Size(this.width, this.height); }
        }

        /// <summary>
        /// Get the device pixel ratio of the display where the rendering occurs.
        /// </summary>
        public float PixelRatio
        {
            [ApiVersion("7.10.0")]
            get { return this.pixelRatio; }
        }

        int IDataCacheValueType.ByteSize
        {
            get
            {
                // Fixed estimate of this object's own size for the data cache.
                return 20;
            }
        }

        bool IDataCacheValueType.Immutable
        {
            get
            {
                return true;
            }
        }

        int IDataCacheValueType.SizeWithChildren
        {
            get
            {
                // Total size estimate: own 20 bytes, plus the formatted text, the properties' size
                // and the value size, or 4 when there is no valid value.
                return ((IDataCacheValueType)this).ByteSize +
                    DataType.SizeOf(formattedValue) +
                    ((IDataCacheValueType)dataValueProperties).SizeWithChildren +
                    (value != null && value.ValidValue != null ? DataType.SizeOf(value.ValidValue) : 4);
            }
        }

    }

}
