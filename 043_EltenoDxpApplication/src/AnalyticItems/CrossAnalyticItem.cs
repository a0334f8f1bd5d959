using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System;
using System.Xml;

namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Represents the state of a cross.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CrossAnalyticItem : AnalyticItem
	{
		/// <summary>
		/// Creates a new cross state from the specified <paramref name="crossModel"/>.
		/// </summary>
		/// <param name="crossModel">The cross model to create the state from.</param>
		public CrossAnalyticItem(CrossModel crossModel)
		{
			// The four splitters are stored by their position in the page's splitter list, so the
			// saved state only makes sense against a page whose splitters are in the same order.
			Page page = crossModel.Context.GetAncestor<Page>();
			this.h1 = page.Splitters.IndexOf(crossModel.H1);
			this.h2 = page.Splitters.IndexOf(crossModel.H2);
			this.v1 = page.Splitters.IndexOf(crossModel.V1);
			this.v2 = page.Splitters.IndexOf(crossModel.V2);
		}

		/// <summary>
		/// Creates a new cross state from the specified <paramref name="xmlElement"/>.
		/// </summary> 
		/// <param name="xmlElement">The data that should be parsed.</param>
		public CrossAnalyticItem(XmlElement xmlElement)
		{
			// Each attribute must hold a valid integer; XmlConvert.ToInt32 throws on a missing or
			// malformed value rather than defaulting.
			this.h1 = XmlConvert.ToInt32(xmlElement.GetAttribute("H1"));
			this.h2 = XmlConvert.ToInt32(xmlElement.GetAttribute("H2"));
			this.v1 = XmlConvert.ToInt32(xmlElement.GetAttribute("V1"));
			this.v2 = XmlConvert.ToInt32(xmlElement.GetAttribute("V2"));
		}

		private readonly int h1;
		private readonly int h2;
		private readonly int v1;
		private readonly int v2;

		/// <summary>
		/// Attaches this cross state to the specified page.
		/// </summary>
		/// <param name="page">The page to attach the state to.</param>
		public void Attach(Page page)
		{
			// The model is added to the page before Init, so it already has a page context when
			// its splitters are set.
			var model = new CrossModel();
			page.Crosses.Add(model);
			SplitterCollection splitters = page.Splitters;
			// Indices saved from a page with more splitters, or -1 from an IndexOf miss at save
			// time, make the indexer fail here.
			model.Init(splitters[this.h1], splitters[this.h2], splitters[this.v1], splitters[this.v2]);
		}

		/// <summary>
		/// Accepts the visitor.
		/// </summary>
		/// <param name="visitor">The visitor which will visit this analytic item.</param>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Writes this instance to XML.
		/// </summary>
		/// <param name="writer">Write.</param>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("Cross");
			writer.WriteAttributeString("H1", XmlConvert.ToString(this.h1));
			writer.WriteAttributeString("H2", XmlConvert.ToString(this.h2));
			writer.WriteAttributeString("V1", XmlConvert.ToString(this.v1));
			writer.WriteAttributeString("V2", XmlConvert.ToString(this.v2));
			writer.WriteEndElement();
		}
	}
}
