using System;
using System.ComponentModel;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
    /// <summary>
    /// Task definition for the UpdateTextAreaContents task.
    /// </summary>
    [global::System.Xml.Serialization.XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks")]
    [EltenoInternalAttribute]
    public sealed class UpdateTextAreaContents : TaskBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateTextAreaContents"/> class.
        /// </summary>
        /// <param name="textAreaId">visual guid</param>
        /// <param name="newContent">content</param>
        public UpdateTextAreaContents(Guid textAreaId, string? newContent)
            : this()
        {
            TextAreaId = textAreaId;
            NewContent = newContent;
        }

        /// <summary>
        /// Parameterless constructor used for serialization.
        /// </summary>
        public UpdateTextAreaContents() : base(Resources.UpdateTextAreaContentsTitle, Resources.UpdateTextAreaContentsDescription)
        {
            // The defaults are an empty id and empty content, so a task that has just been
            // deserialized targets no visual until TextAreaId is set.
            this.TextAreaId = Guid.Empty;
            this.NewContent = string.Empty;
        }

        /// <summary>
        /// The id of the visual to update
        /// </summary>
        [Description("The GUID of the text area to update")]
        public Guid TextAreaId
        {
            get;
            set;
        }

        /// <summary>
        /// The new content of the visual
        /// </summary>
        [Description("The new content of the text area")]
        public string? NewContent
        {
            get;
            set;
        }

        /// <summary>
        /// Executes the action that the task encapsulates.
        /// </summary>
        /// <param name="context">The execution context.</param>
        /// <returns>Execution status.</returns>
        protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
        {
            Document? doc = context.Application.Document;
            if (doc == null)
            {
                return new TaskExecutionStatus(false, Resources.NoAnalysisLoaded);
            }

            Visual? visual;
            // The return value is ignored; visual stays null when the id is not found, and the
            // null check below handles that case.
            Common.TryGetVisualFromDocument(doc, TextAreaId, out visual);
            if (visual != null)
            {
                // Tags in the new content are expanded before it is assigned.
                string textAreaText = context.ExpandTags(NewContent);
                // Only HTML text areas are updated. A visual of any other type gives the same "not
                // found" failure as a missing id.
                if (visual.TypeId == VisualTypeIdentifiers.HtmlTextArea)
                {
                    visual.As<HtmlTextArea>().HtmlContent = textAreaText;
                    return new TaskExecutionStatus(true);
                }
            }

            return new TaskExecutionStatus(
                false, Localization.Format(Resources.TextAreaNotFound, TextAreaId));
        }
    }
}
