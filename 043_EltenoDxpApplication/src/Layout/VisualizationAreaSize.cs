using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using System.Runtime.Serialization;
using System.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Utility = Elteno.Dxp.Internal.Utilities.ExceptionHelper;
using NotNullAttribute = Elteno.Dxp.Internal.JetBrainsAnnotations.NotNullAttribute;

namespace Elteno.Dxp.Application.Layout
{
    /// <summary>
    /// Provides access to the size of the visualization area. 
    /// 
    /// <para>
    /// See the description of <see cref="VisualizationArea"/> to read about the visualization area.
    /// </para>
    /// </summary>
    /// <seealso cref="VisualizationArea"/>
    [Serializable]
    [PersistenceVersion(9, 0)]
    [ApiVersion("4.0.0")]
    public sealed class VisualizationAreaSize : DocumentNode
    {
        /// <summary>
        /// Contains <see cref="PropertyName"/> objects for all properties in
        /// the <see cref="VisualizationAreaSize"/> class.
        /// </summary>
        [ApiVersion("4.0.0")]
        public abstract new class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Constructor is not allowed to be called by clients.
            /// </summary>
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Gets a <see cref="PropertyName"/> object that represents the
            /// Size property of the <see cref="VisualizationAreaSize"/> class.
            /// </summary>
            [ApiVersion("4.0.0")]
            public static readonly new PropertyName Size = CreatePropertyName("Size");
            
            /// <summary>
            /// Gets a <see cref="PropertyName"/> object that represents the
            /// FitToWindow property of the <see cref="VisualizationAreaSize"/> class.
            /// </summary>
            [ApiVersion("4.0.0")]
            public static readonly new PropertyName FitToWindow = CreatePropertyName("FitToWindow");
        }

        /// <summary>
        /// Both values are undoable properties, so every change goes through the document's undo
        /// history and raises property-change notifications.
        /// </summary>
        readonly UndoableProperty<bool> fitToWindow;
        readonly UndoableProperty<Size> size;

        [DoNotUseOutsideAssembly]
        internal VisualizationAreaSize()
        {
            // Defaults are an empty size and fit-to-window turned on.
            CreateProperty(PropertyNames.Size, out size, Size.Empty);
            CreateProperty(PropertyNames.FitToWindow, out fitToWindow, true);
        }

        /// <summary>
        /// Deserialization constructor. Properties must be read with the same names that
        /// GetObjectData writes.
        /// </summary>
        VisualizationAreaSize(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Size, out this.size);
            DeserializeProperty(info, context, PropertyNames.FitToWindow, out this.fitToWindow);
        }

        /// <summary>
        /// Gets or sets whether the visualization area and visual size should adapt to the available space on screen.
        /// </summary>
        public bool FitToWindow
        {
            [ApiVersion("4.0.0")]
            get { return fitToWindow.Value; }
            [ApiVersion("4.0.0")]
            set { fitToWindow.Value = value; }
        }

        /// <summary>
        /// Gets or sets the size of the visualization area.
        /// </summary>
        public Size Size
        {
            [ApiVersion("4.0.0")]
            get { return size.Value; }
            [ApiVersion("4.0.0")]
            set
            {
                // Negative width or height is rejected before the value is stored, so a bad size
                // never lands in the undo history. Zero is allowed.
                Robustness.ValidateArgumentNotNegative("Size.Height", value.Height);
                Robustness.ValidateArgumentNotNegative("Size.Width", value.Width);
                size.Value = value;
            }
        }

        /// <summary>
        /// Handles serialization
        /// </summary>
        /// <param name="info"><see cref="System.Runtime.Serialization.SerializationInfo"/></param>
        /// <param name="context"><see cref="System.Runtime.Serialization.StreamingContext"/></param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Keep these names in step with the deserialization constructor, or saved documents
            // will fail to load these values.
            SerializeProperty(info, context, this.size);
            SerializeProperty(info, context, this.fitToWindow);
        }

        /// <summary>
        /// The trigger fires when either FitToWindow or Size changes, so any layout that depends on
        /// the area size is recomputed after both kinds of edit.
        /// </summary>
        internal Trigger GetVisualizationAreaSizeTrigger()
        {
            return Trigger.CreatePropertyTrigger(this, PropertyNames.FitToWindow, PropertyNames.Size);
        }
    }
}
