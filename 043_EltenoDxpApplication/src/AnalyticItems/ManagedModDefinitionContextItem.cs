using System.Xml;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Data.Collections;
namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Represents context information for a <see cref="ManagedModDefinition">managed mod definition</see> within the bookmark persistence mechanism
	/// of an Elteno application.
	/// </summary>
	internal class ManagedModDefinitionContextItem : AnalyticContextItem<ManagedModDefinition>
	{
		readonly string modDefinitionId;

		/// <summary>
		/// Constructor for writing
		/// </summary>
		/// <param name="managedModDefinition">Source object</param>
		public ManagedModDefinitionContextItem(ManagedModDefinition managedModDefinition)
		{
			modDefinitionId = managedModDefinition.ModDefinition.Id;
		}

		/// <summary>
		/// Constructor for reading
		/// </summary>
		/// <param name="xmlElement">Source element</param>
		public ManagedModDefinitionContextItem(XmlElement xmlElement)
		{
			// A missing attribute yields an empty id, which then simply fails to match in the mod
			// manager.
			modDefinitionId = xmlElement.GetAttribute("ModDefinitionId");
		}

		/// <inheritdoc/>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <inheritdoc/>
		public override ManagedModDefinition GetObjectToBind(Document document, BookmarkApplyContext applyContext)
		{
			// A definition not registered in the mod manager binds to null rather than throwing.
			if (document.ModManager.TryGet(modDefinitionId,out ManagedModDefinition managedModDefinition))
			{
				return managedModDefinition;
			}

			return null;
		}

		/// <inheritdoc/>
		public override void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("ManagedModDefinition");
			writer.WriteAttributeString("ModDefinitionId", modDefinitionId);
			writer.WriteEndElement();
		}

		/// <inheritdoc/>
		protected override void BuildHashCore(HashValueBuilder builder)
		{
			builder.Add(modDefinitionId);
		}
	}
}
