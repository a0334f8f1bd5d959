using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Net;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Application.ActionLinks;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// The text area visualization type, defining control parameters and providing the component
	/// that shows actual rich text format.
	/// </summary>
	/// <remarks>
	/// For security reasons, the text area visualization does not parse/interpret ordinary
	/// HTML tags except the Elteno action link format. Start using <see cref="HtmlTextArea"/> instead.
	/// </remarks>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[ApiVersion("2.0")]
	[ToolContext]
	[Obsolete("Use Elteno.Dxp.Application.Visuals.HtmlTextArea instead.")]
	public sealed class TextArea : VisualContent
	{
		/// <summary>
		/// Provides property names for properties in the <see cref="TextArea"/> class.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract new class PropertyNames : VisualContent.PropertyNames
		{
			/// <summary>
			/// Prevents a default instance of the <see cref="TextArea.PropertyNames"/> class
			/// from being created.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// Gets the property name for the visible text area.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName RtfContent = CreatePropertyName("RtfContent");
		}

		private abstract new class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }

			public static readonly PropertyName ActionLinks = CreatePropertyName("ActionLinks");
		}

		/// <summary>
		/// Left null here; each constructor assigns both fields through out parameters, so they can
		/// stay readonly.
		/// </summary>
		private readonly UndoableProperty<string> rtfContent = null;
		private readonly ActionLinkCollection actionLinks = null;

        /// <summary>
        /// One logger is shared by all instances and used only for the RTF clean-up failures below.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(TextArea));

		private TextArea()
		{
			CreateProperty(PropertyNames.RtfContent, out this.rtfContent, string.Empty);
			CreateReadOnlyProperty(PrivatePropertyNames.ActionLinks, new ActionLinkCollection(), out this.actionLinks);
			// New text areas start outside bookmarks; EnableIncludeInBookmarkCheckbox still lets
			// the user switch this on.
			IncludeInBookmark = false;
        }
		
		/// <summary>
		/// Gets or sets the rich text format content.
		/// </summary>
		[ApiVersion("2.0")]
		public string RtfContent
		{
			get
			{
				return this.rtfContent.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				// Null is rejected up front; an empty string is accepted and stored as is.
				Robustness.ValidateArgumentNotNull("RtfContent", value);

				string cleanedUpRtfContent = string.Empty;

                // If the link markup cannot be repaired, the setter keeps the value unchanged
                // rather than failing, so any string can be assigned.
                try
                {
                    cleanedUpRtfContent = RtfLinkHelper.RemovePartialAndNestedLinksInRtf(value);
                }
                catch (ArgumentException ae)
                {
                    log.Debug("Could not clean-up RTF.", ae);
                    cleanedUpRtfContent = value;
                }

                this.rtfContent.Value = cleanedUpRtfContent;

			}
		}

		/// <inheritdoc/>
		internal override bool EnableIncludeInBookmarkCheckbox
		{
			get
			{
				return true;
			}
		}

		/// <inheritdoc/>
		protected override Trigger GetRenderTriggerCore()
		{				
			// Both the title and the content are watched, so a change to either one re-renders the
			// visual.
			return Trigger.CreatePropertyTrigger(this, new PropertyName[] { VisualContent.PropertyNames.Title, PropertyNames.RtfContent });
		}

		/// <inheritdoc/>
		[SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Approved in code review.")]
		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
			
			try
			{
				// Content loaded from older documents is repaired the same way as in the setter.
				// On failure the stored value stays unchanged and loading continues.
				this.rtfContent.Value = RtfLinkHelper.RemovePartialAndNestedLinksInRtf(this.rtfContent.Value);
			}
			catch (ArgumentException e)
			{
				log.Debug("Could not clean-up RTF.", e);
			}
		}

		/// <inheritdoc/>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// Must wait until the end of the transaction in case the properties were changed in other events.
			AddTransactionCompletingCallback(this.ConvertToHtmlTextArea);
		}

		/// <summary>
		/// This only converts the type, it does not update Rtf to Html.
		/// </summary>
		private void ConvertToHtmlTextArea()
		{
			// The type switch runs invisibly, so it does not appear as a user action of its own.
			Transactions.ExecuteInvisibleTransaction(() =>
			{
				var visual = Context.GetAncestor<Visual>();
			    // Changing the type id on the parent visual replaces this content with an
			    // HtmlTextArea.
			    visual.TypeId = VisualTypeIdentifiers.HtmlTextArea;

				var newTextArea = visual.As<HtmlTextArea>();
			    // The text is HTML-encoded inside <pre>, so characters such as '<' and '&' appear
			    // literally and line breaks are kept. No RTF formatting is interpreted.
			    newTextArea.HtmlContent = "<pre>" + WebUtility.HtmlEncode(RtfContent) + "</pre>";
			});
		}

		private TextArea(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.RtfContent, out this.rtfContent);

			// The persisted version is read before the version-dependent defaults below are
			// applied. IncludeInBookmark belongs to VisualContent, so its version is the one read.
			PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof(VisualContent));
			
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ActionLinks, out this.actionLinks);

			// Documents saved with a VisualContent major version below 8 carry no IncludeInBookmark,
			// so it is forced off.
			if (persistedVersion.MajorVersion < 8)
			{
				IncludeInBookmark = false;
			}
		}

		/// <inheritdoc/>		
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// The write order here matches the deserialization constructor: content first, then
			// action links.
			SerializeProperty(info, context, this.rtfContent);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ActionLinks, this.actionLinks);
		}

		/// <inheritdoc/>
		internal override void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle, RenderPurpose renderPurpose)
		{
		}

		/// <summary>
		/// Gets the action link collection.
		/// </summary>
		internal ActionLinkCollection ActionLinks
		{
			get
			{
				return this.actionLinks;
			}
		}

		/// <inheritdoc/>
		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
