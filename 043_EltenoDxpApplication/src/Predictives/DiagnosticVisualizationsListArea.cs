/*
 * Defines a serializable HTML text area document node with three undoable settings: a model data
 * function name, a help context id and a flag for showing a help button. The public constructor
 * creates each setting with a default. The deserialization constructor reads each one back, and
 * GetObjectData writes it. Both use the same private property names, so a name change must be made
 * in all three places. The area draws itself only when rendering for export, through an offscreen
 * web view renderer.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Predictives
{
    [PersistenceVersion(11, 10)]
    [Serializable]
    [ToolContext]
    internal sealed class DiagnosticVisualizationsListArea : HtmlTextArea
    {
        private readonly UndoableProperty<string> modelDataFunctionName;
        private readonly UndoableProperty<string> helpContextId;
        private readonly UndoableProperty<bool> hasHelpButton;

        public DiagnosticVisualizationsListArea()
        {
            // Defaults are empty strings for the two names and true for the help button, so a new
            // area shows the button until HasHelpButton is set to false.
            CreateProperty(PrivatePropertyNames.ModelDataFunctionName, out modelDataFunctionName, string.Empty);
            CreateProperty(PrivatePropertyNames.HelpContextId, out helpContextId, string.Empty);
            CreateProperty(PrivatePropertyNames.HasHelpButton, out hasHelpButton, true);
        }

        private DiagnosticVisualizationsListArea(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Each value is read under the name GetObjectData writes it with.
            DeserializeProperty(info, context, PrivatePropertyNames.ModelDataFunctionName, out modelDataFunctionName);
            DeserializeProperty(info, context, PrivatePropertyNames.HelpContextId, out helpContextId);
            DeserializeProperty(info, context, PrivatePropertyNames.HasHelpButton, out hasHelpButton);
        }

        public string ModelDataFunctionName
        {
            get { return modelDataFunctionName.Value; }
            set { modelDataFunctionName.Value = value; }
        }

        public string HelpContextId
        {
            get { return helpContextId.Value; }
            set { helpContextId.Value = value; }
        }

        public bool HasHelpButton
        {
            get { return hasHelpButton.Value; }
            set { hasHelpButton.Value = value; }
        }

        internal override void DrawVisualizationCore(SfGraphics graphics, System.Drawing.RectangleF layoutRectangle, RenderPurpose renderPurpose)
        {
            // For any other render purpose this method draws nothing. For export, the offscreen
            // renderer draws this area's content into the given layout rectangle.
            if (renderPurpose == RenderPurpose.Export)
            {
                WebViewOffscreenRenderer.RenderVisualContent<DiagnosticVisualizationsListArea>(this, graphics, layoutRectangle);
            }
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, modelDataFunctionName);
            SerializeProperty(info, context, helpContextId);
            SerializeProperty(info, context, hasHelpButton);
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// The new modifier hides any member of the base names class with the same name. These
            /// names are the keys used both to create the properties and to serialize them.
            /// </summary>
            public static new readonly PropertyName ModelDataFunctionName = CreatePropertyName("ModelDataFunctionName");
            public static new readonly PropertyName HelpContextId = CreatePropertyName("HelpContextId");
            public static new readonly PropertyName HasHelpButton = CreatePropertyName("HasHelpButton");
        }
    }
}
