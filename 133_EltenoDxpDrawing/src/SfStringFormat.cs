/*
 * Wraps a backend string-format object obtained from GraphicsFactory.Current and forwards
 * alignment, flags, line alignment and trimming straight to it. Setting a property changes the
 * impl itself, so anything that reads the impl through IImplOwner sees the change at once. Each
 * public constructor builds an impl and hands it to the private constructor, which only stores it.
 */
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;

namespace Elteno.Dxp.Drawing
{
    internal sealed class SfStringFormat : SfDisposableObject<SfStringFormat>, IImplOwner<IStringFormatImpl>, IGraphicsBackendAware
    {
        private readonly IStringFormatImpl impl;
        /// <summary>
        /// Shared instance created on the first GenericDefault read; SuppressDisposeTracking is
        /// applied to it before it is cached.
        /// </summary>
        private static SfStringFormat genericDefault;

        public SfStringFormat(SfStringFormat format)
            : this(GraphicsFactory.Current.CreateStringFormat(format))
        {
        }

        public SfStringFormat()
            : this(GraphicsFactory.Current.CreateStringFormat())
        {
        }

        public SfStringFormat(SfStringFormatFlags formatFlags)
            : this(GraphicsFactory.Current.CreateStringFormat(formatFlags))
        {
        }

        private SfStringFormat(IStringFormatImpl impl)
        {
            this.impl = impl;
        }

        public static SfStringFormat GenericDefault
        {
            get
            {
                return genericDefault ??
                    (genericDefault = new SfStringFormat(GraphicsFactory.Current.StringFormatGenericDefault).SuppressDisposeTracking());
            }
        }

        public SfStringAlignment Alignment
        {
            get { return impl.Alignment; }

            set { impl.Alignment = value; }
        }

        public SfStringFormatFlags FormatFlags
        {
            get { return impl.FormatFlags; }

            set { impl.FormatFlags = value; }
        }

        public SfStringAlignment LineAlignment
        {
            get { return impl.LineAlignment; }

            set { impl.LineAlignment = value; }
        }

        public SfStringTrimming Trimming
        {
            get { return impl.Trimming; }

            set { impl.Trimming = value; }
        }

        IStringFormatImpl IImplOwner<IStringFormatImpl>.Impl
        {
            get { return impl; }
        }

        GraphicsBackend IGraphicsBackendAware.ImplBackend
        {
            get { return impl.ImplBackend; }
        }

        /// <summary>
        /// The impl is released only on explicit disposal; the base call runs in either case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                impl.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
