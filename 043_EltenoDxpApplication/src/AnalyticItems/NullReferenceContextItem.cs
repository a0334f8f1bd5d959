/*
 * Context item for a reference with no target: it binds to null, always reports itself valid,
 * writes an empty ZombieReference element and adds nothing to the hash.
 */
using System.Xml;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// A context item that holds a null reference.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class NullReferenceContextItem : AnalyticContextItem<object>
	{
		/// <inheritdoc/>
		public override object GetObjectToBind(Document document, BookmarkApplyContext applyContext)
		{
			return null;
		}

		/// <inheritdoc/>
		public override bool IsValid(Document document, BookmarkApplyContext applyContext)
		{
			// Reports valid even though the bound object is null, so a null target is not counted
			// as a broken reference.
			return true;
		}

		/// <inheritdoc/>
		public override void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("ZombieReference");
			writer.WriteEndElement();
		}

		/// <inheritdoc/>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <inheritdoc/>
		protected override void BuildHashCore(HashValueBuilder builder)
		{
		}
	}
}
