#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;

#endregion

namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Represents the state of a data marking collection.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataMarkingSelectionCollectionAnalyticItem : AnalyticItem
	{
		#region Constructors

		/// <summary>
		/// Creates a new state.
		/// </summary>
		/// <param name="markings">The data marking collection item to save.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public DataMarkingSelectionCollectionAnalyticItem(DataMarkingSelectionCollection markings)
		{
			// The array is sized from Count up front, so the collection must not change during
			// enumeration.
			this.selections = new DataMarkingSelectionAnalyticItem[markings.Count];
			int i = 0;
			foreach (DataMarkingSelection marking in markings)
			{
				this.selections[i++] = new DataMarkingSelectionAnalyticItem(marking);
			}
		}

		/// <summary>
		/// Creates a new state object from XML data.
		/// </summary>
		/// <param name="xmlElement">The XML to parse.</param>
		/// <param name="context">The serialization context.</param>
		public DataMarkingSelectionCollectionAnalyticItem(XmlElement xmlElement, AnalyticItemSerializationContext context)
		{
			var selections = new List<DataMarkingSelectionAnalyticItem>();

			// Non-element children are skipped; zero Marking elements give an empty collection.
			XmlNodeList nodeList = xmlElement.SelectNodes("Marking");
			if (nodeList != null)
			{
				foreach (object obj in nodeList)
				{
					var markingsElement = obj as XmlElement;
					if (markingsElement != null)
					{
						selections.Add(new DataMarkingSelectionAnalyticItem(markingsElement, context));
					}
				}
			}
			this.selections = selections.ToArray();
		}

		#endregion

		#region Fields

		private readonly DataMarkingSelectionAnalyticItem[] selections;

		#endregion

		#region Methods

		/// <summary>
		/// Writes this state to XML.
		/// </summary>
		/// <param name="writer">The XML writer.</param>
		/// <param name="session">Cxx session.</param>
		public void WriteToXml(XmlWriter writer, CxxSession session)
		{
			writer.WriteStartElement("Markings");
			foreach (DataMarkingSelectionAnalyticItem selection in this.selections)
			{
				selection.WriteToXml(writer, session);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Applies this marking on the data manager.
		/// </summary>
		/// <param name="document">Document.</param>
		/// <param name="context">Context.</param>
		public void Apply(Document document, BookmarkApplyContext context)
		{
			// Each marking reports its own missing-marking issue, so one missing marking does not
			// stop the others.
			foreach (DataMarkingSelectionAnalyticItem selection in this.selections)
			{
				selection.Apply(document, context);
			}
		}

		/// <summary>
		/// Accepts the visitor.
		/// </summary>
		/// <param name="visitor">The visitor which will visit this analytic item.</param>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
			foreach (DataMarkingSelectionAnalyticItem analyticItem in this.selections)
			{
				analyticItem.Accept(visitor);
			}
		}

		/// <summary>
		/// Writes this analytic item to XML.
		/// </summary>
		/// <param name="writer">Store.</param>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			// Writing needs a CxxSession, so the plain overload is not supported for this
			// collection.
			throw new InvalidOperationException("DataMarkingSelectionCollectionAnalyticItem.WriteToXml(XmlWriter, CxxSession) should have been called.");
		}

		/// <summary>
		/// Lengths must be equal and every other marking must equal some marking here; duplicates
		/// are not matched one-to-one.
		/// </summary>
		internal bool Contains(DataMarkingSelectionCollectionAnalyticItem otherDataMarkingSelectionCollectionAnalyticItem)
		{
			if (otherDataMarkingSelectionCollectionAnalyticItem.selections.Length != this.selections.Length)
			{
				return false;
			}

			foreach (var otherSelection in otherDataMarkingSelectionCollectionAnalyticItem.selections)
			{
				if (!this.selections.Any(thisSelection => thisSelection.EqualsExcludingUiName(otherSelection)))
				{
					return false;
				}
			}

			return true;
		}

		#endregion
	}
}
