using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Drawing;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// A pop-up item for the <see cref="DropTargetPopup"/> control.
    /// </summary>
    [ApiVersion("3.0.0")]
    public sealed class DropTargetPopupItem
    {
        #region Members

        private Image image;
        private object tag;
        private bool visible;
        private bool enabled;
        /// <summary>
        /// Private events serve as backing delegates for the public events, whose explicit add and
        /// remove accessors combine handlers into them.
        /// </summary>
        private event EventHandler<DropTargetPopupEventArgs> popup;
        private event EventHandler<DropTargetPopupEventArgs> dragOver;
        private event EventHandler<DropTargetPopupEventArgs> dragDrop;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a pop-up item for the <see cref="DropTargetPopup"/> control.
        /// </summary>
        /// <param name="image">An image representing the item.</param>
        [ApiVersion("3.0.0")]
        public DropTargetPopupItem(Image image)
        {
            // The image is required because the item has no way to replace it later: the Image
            // property has no setter. After this check the image is never null for the life of the
            // item.
            Robustness.ValidateArgumentNotNull("image", image);

            this.image = image;
            // New items start visible and enabled. Without these lines both flags would default to
            // false.
            visible = true;
            enabled = true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The image representing the item.
        /// </summary>
        public Image Image
        {
            [ApiVersion("3.0.0")]
            get { return image; }
        }

        /// <summary>
        /// An object associated with the item.
        /// </summary>
        public object Tag
        {
            [ApiVersion("3.0.0")]
            get { return tag; }
            // Any object, including null, is accepted and returned unchanged.
            [ApiVersion("3.0.0")]
            set { tag = value; }
        }

        /// <summary>
        /// Sets whether the item is visible.
        /// </summary>
        public bool Visible
        {
            [ApiVersion("3.0.0")]
            get { return visible; }
            // The setter only stores the flag and raises no change notification, so anything that
            // depends on it must read it again.
            [ApiVersion("3.0.0")]
            set { visible = value; }
        }

        /// <summary>
        /// Disables and enables the item. A disabled item is gray and cannot be clicked.
        /// </summary>
        public bool Enabled
        {
            [ApiVersion("3.0.0")]
            get { return enabled; }
            // Like Visible, this setter only stores the value and raises no event.
            [ApiVersion("3.0.0")]
            set { enabled = value; }
        }
        #endregion

        #region Events

        /// <summary>
        /// Occurs when the item pop-up should be populated before being shown.
        /// </summary>
        [ApiVersion("3.0.0")]
        public event EventHandler<DropTargetPopupEventArgs> Popup
        {
            [ApiVersion("3.0.0")]
            add { popup += value; }
            [ApiVersion("3.0.0")]
            remove { popup -= value; }
        }

        /// <summary>
        /// Occurs when the user moves the mouse over the item.
        /// </summary>
        [ApiVersion("3.0.0")]
        public event EventHandler<DropTargetPopupEventArgs> DragOver
        {
            [ApiVersion("3.0.0")]
            add { dragOver += value; }
            [ApiVersion("3.0.0")]
            remove { dragOver -= value; }
        }

        /// <summary>
        /// Occurs when the user drops a data structure onto the item.
        /// </summary>
        [ApiVersion("3.0.0")]
        public event EventHandler<DropTargetPopupEventArgs> DragDrop
        {
            [ApiVersion("3.0.0")]
            add { dragDrop += value; }
            [ApiVersion("3.0.0")]
            remove { dragDrop -= value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Only this assembly raises the item's events. Each handler receives this item as the
        /// sender, together with the caller's event arguments.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal void InvokePopup(DropTargetPopupEventArgs e)
        {
            // With no subscribers the delegate field is null, and invoking it would throw a
            // NullReferenceException, so raising the event is skipped in that case.
            if (popup != null)
            {
                popup(this, e);
            }
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal void InvokeDragOver(DropTargetPopupEventArgs e)
        {
            if (dragOver != null)
            {
                dragOver(this, e);
            }
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal void InvokeDragDrop(DropTargetPopupEventArgs e)
        {
            if (dragDrop != null)
            {
                dragDrop(this, e);
            }
        }
        #endregion
    }
}
