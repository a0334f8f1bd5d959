using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Web;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
	/// <summary>
	/// A control containing a <see cref="Filter"/>.
	/// </summary>
	[Serializable]
	[PersistenceVersion(9, 0)]
    internal sealed class FilterControl : HtmlTextAreaControl
	{
		/// <summary>
		/// Defines the list of property names for this type.
		/// </summary>
		public new abstract class PropertyNames : HtmlTextAreaControl.PropertyNames
		{
			/// <summary>
			/// The name of the property holding the filter reference.
			/// </summary>
			public static readonly PropertyName Filter = CreatePropertyName("Filter");
		}

		readonly UndoableCrossReferenceProperty<Filter> filter;

		/// <summary>
		/// Creates a new instance of the FilterControl class.
		/// </summary>
        public FilterControl()
		{
			CreateProperty(PropertyNames.Filter, out filter, null);
		}

		private FilterControl(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Filter, out filter);
		}

		/// <summary>
		/// Gets the capabilities of this control.
		/// </summary>
		public override CapabilitesFlags Capabilites
		{
			get
			{
				return CapabilitesFlags.MutableWidth;
			}
		}

		/// <summary>
		/// Gets the default size of this control.
		/// </summary>
		public override Size DefaultSize
		{
			get
			{
				// The height is always pinned to MinSize so only the width can vary, in line with
				// MutableWidth.
				return new Size(base.DefaultSize.Width, MinSize.Height);
			}
		}

		/// <summary>
		/// Gets the <see cref="Filter"/> reference belonging to this control.
		/// </summary>
		public Filter FilterReference
		{
			get
			{
				return filter.Value;
			}
			set
			{
				filter.Value = value;
			}
		}

		/// <summary>
		/// Gets the maximum size of this control.
		/// </summary>
		public override Size MaxSize
		{
			get
			{
				return new Size(base.MaxSize.Width, MinSize.Height);
			}
		}

		/// <summary>
		/// Gets the minimum size of this control.
		/// </summary>
		public override Size MinSize
		{
			// Uses the filter's own client height when it reports a positive value, and falls back
			// to 100 by 50 otherwise.
			get
			{
				if (FilterBase != null)
				{
					int clientHeight = FilterBase.ClientHeight;

					if (clientHeight > 0)
					{
                        return new Size(100, clientHeight);
					}
				}

                return new Size(100, 50);
			}
		}

		private FilterBase FilterBase
		{
			get
			{
				if (FilterReference == null)
				{
					return null;
				}

				return FilterReference.FilterBase;
			}
		}

		/// <summary>
		/// Gets the text to be displayed when in edit mode.
		/// </summary>
		/// <returns>A textual representation of the filter.</returns>
		public override string GetEditModeText()
		{
			if (FilterBase != null)
			{
                // Shows column, filter type and filtering selection names on three lines; each is
                // HTML-encoded because the result is inserted as markup.
                string fullText = Localization.Format("{0}<br/>{1}<br/>{2}", 
					HttpUtility.HtmlEncode(FilterReference.DataColumnReference.Name),
                    HttpUtility.HtmlEncode(FilterBase.TypeId.DisplayName), 
                    HttpUtility.HtmlEncode(((DataSelection)FilterReference.Context.GetAncestor<FilteringScheme>().FilteringSelectionReference).Name));

                return fullText;
			}

			return base.GetEditModeText();
		}

		protected override Trigger GetInitializationTriggerCore()
		{
			// Reinitializes when the reference switches to another filter or the filter's
			// FilterBase is replaced.
			ReferenceTriggerDeclarer<Filter>
				triggerDeclarer = node => Trigger.CreatePropertyTrigger(node, Filter.PropertyNames.FilterBase);

			return Trigger.CreateMutablePropertyTrigger(this, PropertyNames.Filter, triggerDeclarer);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, filter);
		}

		protected override void ModifyCore(object value)
		{
			// Assumes the filter still exists; with no FilterBase this throws
			// NullReferenceException.
			FilterBase.Modify(value.ToString(), new FilterViewContext());
		}

		protected override string RenderCore(HtmlRenderContext context)
		{
			if (FilterBase == null)
			{
				// Once the referenced filter is gone, a message is shown instead of an empty
				// placeholder.
				return CreateSpan(Properties.Resources.FilterControlRemovedFilterMessage);
			}

			return CreateSpan(null);
		}

		protected override Box CreateBox()
		{
			// Positions the filter's visual content inside this control's box.
			return Box.CreatePath(ContainmentModel.FilterContent[ContainmentModel.VisualContent], this);
		}
	}
}
