using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Container class for an analytic item of the splitter node.
	/// </summary>
	/// <remarks>
	/// This is used by various nodes to store their analytic item.
	/// This class internalizes the serialization of the analytic item, and
	/// creation of the bookmark.
	///
	/// External classes uses <see cref="Elteno.Dxp.Framework.Analytics"/> nodes which
	/// internalize the use of this class, for easier construction of a bookmark serialization.
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal sealed class SplitterAnalyticItem : AnalyticItem
	{
		/// <summary>
		/// Holds one side of a splitter as indices into the page's VisualPanels and Splitters lists
		/// rather than as references to nodes.
		/// </summary>
		private class ControlsAnalyticItem : AnalyticItem
		{
			private readonly List<int> splitterModelIndices = new List<int>();
			private readonly List<int> visualPanelIndices = new List<int>();

			/// <summary>
			/// Create an analytic item from a node.
			/// </summary>
			/// <param name="page">The node to create an analytic item from.</param>
			/// <param name="childNodes">Set of child nodes to place into the controls analytic item</param>
			public ControlsAnalyticItem(Page page, IEnumerable<SplitterChildNode> childNodes)
			{
				foreach (SplitterChildNode node in childNodes)
				{
					var control1 = node as VisualPanel;
					if (null != control1)
					{
						// The index is taken from the page at save time, so it only stays
						// meaningful if the page's lists keep the same order when restored.
						this.visualPanelIndices.Add(page.VisualPanels.IndexOf(control1));
					}

					var control2 = node as SplitterModel;
					if (null != control2)
					{
						// A node that is neither a VisualPanel nor a SplitterModel is skipped and
						// not recorded.
						this.splitterModelIndices.Add(page.Splitters.IndexOf(control2));
					}
				}
			}

			/// <summary>
			/// Create an analytic item from an XmlElementBase.
			/// </summary>
			/// <param name="xmlElement">An xmlElement to use for the contents of the <see cref="SplitterModel"/>.</param>
			public ControlsAnalyticItem(XmlElement xmlElement)
			{
				// An absent attribute simply leaves the corresponding list empty, which matches
				// how WriteToXmlCore omits empty lists.
				if (xmlElement.HasAttribute("Visuals"))
				{
					this.visualPanelIndices.AddRange(ParseCommaSeparatedIntegers(xmlElement.GetAttribute("Visuals")));
				}

				if (xmlElement.HasAttribute("Splitters"))
				{
					this.splitterModelIndices.AddRange(ParseCommaSeparatedIntegers(xmlElement.GetAttribute("Splitters")));
				}
			}


			/// <summary>
			/// Connect the elements of this analytic item to the given splitter model.
			/// </summary>
			/// <param name="controls"> Container holding the controls that should be included in this splitter child.</param>
			/// <param name="page">Parent page of the container that holds the controls</param>
			public void Connect(SplitterChildNodeCrossReferenceCollection controls, Page page)
			{
				// Each stored index is looked up directly in the page, so an index outside the
				// page's current list throws instead of being skipped.
				foreach (int indexInPage in this.visualPanelIndices)
					controls.Add(page.VisualPanels[indexInPage]);

				// Visual panels are always added before splitters, whatever order the children
				// originally had.
				foreach (int indexInPage in this.splitterModelIndices)
					controls.Add(page.Splitters[indexInPage]);
			}

			public override void Accept(AnalyticItemVisitor visitor)
			{
				// Do not call visitor.Visit(this) as it makes no sense to visit this class
			}

			/// <summary>
			/// Write the analytic item into an xml element
			/// </summary>
			/// <param name="writer">The xmlWriter to write the <see cref="ControlsAnalyticItem"/> to.</param>
			protected override void WriteToXmlCore(XmlWriter writer)
			{
				writer.WriteStartElement("Controls");
				// Empty lists write no attribute at all, so the Controls element can have no
				// attributes.
				if (this.visualPanelIndices.Count > 0)
					writer.WriteAttributeString("Visuals", Format(this.visualPanelIndices));
				if (this.splitterModelIndices.Count > 0)
					writer.WriteAttributeString("Splitters", Format(this.splitterModelIndices));
				writer.WriteEndElement();
			}
		}

		private readonly ControlsAnalyticItem controls1;
		private readonly ControlsAnalyticItem controls2;
		private readonly Orientation orientation;
		private readonly Rectangle relativeBounds;
		private readonly int fixedPosition;

		/// <summary>Initializes a new instance of the <see cref="SplitterAnalyticItem"/> class.</summary>
		/// <param name="splitter">The splitter to create the analytic item from.</param>
		public SplitterAnalyticItem(SplitterModel splitter)
		{
			this.orientation = splitter.Orientation;
			this.relativeBounds = splitter.RelativeBounds;
			Page page = splitter.Context.GetAncestor<Page>();
			this.controls1 = new ControlsAnalyticItem(page, splitter.ControlsOne);
			this.controls2 = new ControlsAnalyticItem(page, splitter.ControlsTwo);
			this.fixedPosition = splitter.FixedPosition;
		}


		/// <summary>Initializes a new instance of the <see cref="SplitterAnalyticItem"/> class.</summary>
		/// <param name="xmlElement">An xmlElement to use for the contents of the <see cref="SplitterModel"/>.</param>
		public SplitterAnalyticItem(XmlElement xmlElement)
		{
			// Enum.Parse throws when the Orientation attribute is missing or not a known name.
			this.orientation = (Orientation)Enum.Parse(typeof(Orientation), xmlElement.GetAttribute("Orientation"));
			this.relativeBounds = ParseRectangleAttribute(xmlElement, "RelativeBounds");
			// FixedPosition defaults to 0 when absent, matching WriteAttributeIfNotDefault, which
			// leaves out the value 0.
			this.fixedPosition = xmlElement.ReadAttribute("FixedPosition", 0);

			// The first Controls element is side one and the second is side two; the order follows
			// WriteToXmlCore, and fewer than two elements throws.
			this.controls1 = new ControlsAnalyticItem((XmlElement)xmlElement.SelectNodes("Controls")[0]);
			this.controls2 = new ControlsAnalyticItem((XmlElement)xmlElement.SelectNodes("Controls")[1]);
		}


		/// <summary>
		/// Gets the Orientation.
		/// </summary>
		public Orientation Orientation
		{
			get { return this.orientation; }
		}

		/// <summary>
		/// Gets the RelativeBounds.
		/// </summary>
		public Rectangle RelativeBounds
		{
			get { return this.relativeBounds; }
		}

		/// <summary>
		/// Gets the fixed position of the splitter.
		/// </summary>
		public int FixedPosition
		{
			get { return this.fixedPosition; }
		}


		/// <summary>
		/// Connect the elements of this analytic item to the given splitter model.
		/// </summary>
		/// <param name="splitter">The <see cref="SplitterModel"/> to connect the new splitter to.</param>
		/// <param name="page">The <see cref="Page"/> to locate adjacent controls in.</param>
		public void ConnectAdjacentControls(SplitterModel splitter, Page page)
		{
			this.controls1.Connect(splitter.ControlsOne, page);
			this.controls2.Connect(splitter.ControlsTwo, page);
		}

		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
			// Visiting the controls does nothing, because ControlsAnalyticItem.Accept is empty.
			this.controls1.Accept(visitor);
			this.controls2.Accept(visitor);
		}

		/// <summary>
		/// Write the analytic item into an xml element
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write the analytic item to.</param>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("Splitter");
			writer.WriteAttributeString("Orientation", this.Orientation.ToString());
			writer.WriteAttributeString("RelativeBounds", Format(this.RelativeBounds));
			writer.WriteAttributeIfNotDefault("FixedPosition", this.FixedPosition, 0);

			// Side one is written before side two, which is the positional order the reading
			// constructor depends on.
			this.controls1.WriteToXml(writer);
			this.controls2.WriteToXml(writer);

			writer.WriteEndElement();
		}
	}
}
