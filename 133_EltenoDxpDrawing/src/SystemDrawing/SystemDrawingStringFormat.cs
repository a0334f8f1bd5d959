using System.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    /// <summary>
    /// A StringFormat object used to draw on a System.Drawing.Graphics surface
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class SystemDrawingStringFormat : IStringFormatImpl, IGraphicsBackendAware, IImplOwner<StringFormat>
    {
        private readonly StringFormat impl;

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="stringFormat">String Format with values for alignment, Trimming and FormatFlags </param>
        public SystemDrawingStringFormat(SfStringFormat stringFormat)
            : this(new StringFormat())
        {
            // Each property is copied across through the enum converters. Properties of
            // SfStringFormat that are not listed here are not carried over.
            this.Alignment = stringFormat.Alignment;
            this.FormatFlags = stringFormat.FormatFlags;
            this.LineAlignment = stringFormat.LineAlignment;
            this.Trimming = stringFormat.Trimming;
        }

        /// <summary>
        /// Initializes a new <see cref="SystemDrawingStringFormat"/>.
        /// </summary>
        public SystemDrawingStringFormat()
            : this(new StringFormat())
        {
        }

        /// <summary>
        /// Initializes a new <see cref="SystemDrawingStringFormat"/>.
        /// </summary>
        /// <param name="stringFormat">The formatting flags for this instance</param>
        public SystemDrawingStringFormat(SfStringFormatFlags stringFormat)
            : this(new StringFormat(SystemDrawingEnumConverter.ToStringFormatFlags(stringFormat)))
        {
        }

        /// <summary>
        /// Initializes a new <see cref="SystemDrawingStringFormat"/>.
        /// </summary>
        /// <param name="impl">Implementation object to wrap</param>
        private SystemDrawingStringFormat(StringFormat impl)
        {
            // The wrapper takes ownership of the given StringFormat and disposes it together with
            // itself.
            this.impl = impl;
        }

        /// <summary>
        /// Gets the default StringFormat
        /// </summary>
        public static IStringFormatImpl GenericDefault
        {
            get
            {
                // Each call makes a new wrapper. StringFormat.GenericDefault already returns a
                // fresh instance, so disposing one wrapper does not affect the others.
                return new SystemDrawingStringFormat(StringFormat.GenericDefault);
            }
        }

        /// <inheritdoc />
        public SfStringAlignment Alignment
        {
            get => SystemDrawingEnumConverter.ToSfStringAlignment(this.impl.Alignment);
            set => this.impl.Alignment = SystemDrawingEnumConverter.ToStringAlignment(value);
        }

        /// <inheritdoc />
        public SfStringFormatFlags FormatFlags
        {
            get => SystemDrawingEnumConverter.ToSfStringFormatFlags(this.impl.FormatFlags);
            set => this.impl.FormatFlags = SystemDrawingEnumConverter.ToStringFormatFlags(value);
        }

        /// <inheritdoc />
        GraphicsBackend IGraphicsBackendAware.ImplBackend => GraphicsBackend.SystemDrawing;

        /// <inheritdoc />
        public SfStringAlignment LineAlignment
        {
            get => SystemDrawingEnumConverter.ToSfStringAlignment(this.impl.LineAlignment);
            set => this.impl.LineAlignment = SystemDrawingEnumConverter.ToStringAlignment(value);
        }

        /// <inheritdoc />
        public SfStringTrimming Trimming
        {
            get => SystemDrawingEnumConverter.ToSfStringTrimming(this.impl.Trimming);
            set => this.impl.Trimming = SystemDrawingEnumConverter.ToStringTrimming(value);
        }

        /// <inheritdoc />
        StringFormat IImplOwner<StringFormat>.Impl => this.impl;

        /// <inheritdoc />
        public void Dispose()
        {
            // Disposing releases only the StringFormat this wrapper wraps.
            this.impl.Dispose();
        }
    }
}
