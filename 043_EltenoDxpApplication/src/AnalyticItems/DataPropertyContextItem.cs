using System;
using System.Xml;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;
namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Represents context information for a <see cref="DataProperty">data property</see> within the bookmark persistence mechanism
	/// of a Elteno application.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataPropertyContextItem : AnalyticContextItem<ManagedDataProperty>
	{
		readonly AnalyticContextItem context;

		readonly DataType dataType;
		readonly string name;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="property"></param>
		public DataPropertyContextItem(ManagedDataProperty property)
		{
			name = property.Metadata.Name;
			dataType = property.Metadata.DataType;

			// Properties of other classes keep a null context and are looked up on the document
			// itself.
			switch (property.DataPropertyClass) {
				case DataPropertyClass.Column:
					context = new DataColumnContextItem(property.GetOwningDataColumn());
					break;
				case DataPropertyClass.Table:
					context = new DataTableContextItem(property.GetOwningDataTable());
					break;
				default:
					context = null;
					break;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="xmlElement"></param>
		public DataPropertyContextItem(XmlElement xmlElement)
		{
			name = XmlStringConvert.Decode(xmlElement.GetAttribute("Name"));
			// DataType is optional in XML; without it the field stays null and the type check in
			// TryGet fails unless the live type is null too.
			if (xmlElement.HasAttribute("DataType"))
			{
				dataType = DataType.FromName(XmlStringConvert.Decode(xmlElement.GetAttribute("DataType")));
			}

			// A DataTable child takes priority over a DataColumn child when both are present.
			if (xmlElement.SelectSingleNode("DataTable") != null)
			{
				context = DataTableContextItem.ReadFromParent(xmlElement);
			}
			else
			{
				if (xmlElement.SelectSingleNode("DataColumn") != null)
				{
					context = DataColumnContextItem.ReadFromParent(xmlElement, null);
				}
				else
				{
					context = null;
				}
			}

		}

		/// <summary>
		/// The type of this property.
		/// </summary>
		public DataType DataType
		{
			get { return dataType; }
		}

		/// <summary>
		/// The name of this property.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Reads the data property context item found in the parent of the specified XML element.
		/// </summary>
		/// <exception cref="EltenoException">Throws <see cref="EltenoException"/> if the data property context item is missing.</exception>
		/// <param name="xmlElement"></param>
		/// <returns></returns>
		public static DataPropertyContextItem ReadFromParent(XmlElement xmlElement)
		{
			XmlElement element = xmlElement.SelectSingleNode("DataProperty") as XmlElement;
			if (element == null)
			{
				throw ExceptionHelper.Xml("Missing data property context item.");
			}
			return new DataPropertyContextItem(element);
		}
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
			if (context != null)
			{
				context.Accept(visitor);
			}
		}
		public override ManagedDataProperty GetObjectToBind(Document document, BookmarkApplyContext applyContext)
		{
			return TryGet(document, applyContext, out ManagedDataProperty result) ? result : null;
		}
		public bool TryGet(Document document, BookmarkApplyContext applyContext, out ManagedDataProperty result)
		{
			DataTableContextItem dataTableContextItem = context as DataTableContextItem;
			DataColumnContextItem dataColumnContextItem = context as DataColumnContextItem;

			DataPropertyContainer dpc = null;
			if (dataColumnContextItem != null) {
				// The DP belongs to the column X
				if (dataColumnContextItem.TryGet(document.Data, applyContext, out DataColumn column)) {
					dpc = column.DataPropertyContainer;
				}
			}
			else if (dataTableContextItem != null) {
				// The DP belongs to the table X
				if (dataTableContextItem.TryGet(document.Data, out DataTable table)) {
					dpc = table.DataPropertyContainer;
				}
			}
			else {
				// The DP belongs to the document
				dpc = document.DataPropertyContainer;
			}

			// The property must already be declared on the container; only the managed wrapper may
			// be created here.
			if (dpc != null && dpc.PropertyExists(name))
			{
				if (!(dpc.TryGetManagedDataProperty(name, out ManagedDataProperty property)))
				{
					// Only create properties if the bookmark is to be applied.
					if (applyContext.BookmarkShouldBeApplied) {
						// If we are in preview mode, we should not create missing properties
						property = dpc.GetManagedDataProperty(name);
					}
				}
				// A property with the same name but a different data type is treated as not found,
				// so a stored value is never assigned across types.
				if (property != null && property.Metadata.DataType == DataType) {
					result = property;
					return true;
				}
			}
			result = null;
			return false;
		}

		/// <inheritdoc/>
		public override void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("DataProperty");
			writer.WriteAttributeString("Name", XmlStringConvert.Encode(name));
			if (dataType != null)
			{
				writer.WriteAttributeString("DataType", XmlStringConvert.Encode(dataType.Name));
			}
			if (context != null)
			{
				context.WriteToXml(writer);
			}
			writer.WriteEndElement();
		}

		/// <inheritdoc/>
		public override bool EqualsExcludingUiName(AnalyticContextItem otherAnalyticContextItem)
		{
			if (otherAnalyticContextItem == null)
			{
				return false;
			}

			if (this == otherAnalyticContextItem)
			{
				return true;
			}

			return otherAnalyticContextItem is DataPropertyContextItem && EqualsExcludingUiName((DataPropertyContextItem)otherAnalyticContextItem);
		}

		/// <inheritdoc/>
		protected override void BuildHashCore(HashValueBuilder builder)
		{
			builder.Add(name);

			if (dataType != null)
			{
				builder.Add(dataType.Name);
			}
			if (context != null)
			{
				context.AddToHash(builder);
			}
		}

		private bool EqualsExcludingUiName(DataPropertyContextItem other)
		{
			// Owner context must be present on both sides or neither; a table owner is never
			// compared against a column owner directly.
			if (other.context == null && context != null)
			{
				return false;
			}
			if (other.context != null && context == null)
			{
				return false;
			}

			DataTableContextItem otherDataTable = other.context as DataTableContextItem;
			DataTableContextItem dataTable = context as DataTableContextItem;
			if (otherDataTable != null && dataTable != null && !otherDataTable.EqualsExcludingUiName(dataTable))
			{
				return false;
			}
			DataColumnContextItem otherDataColumn = other.context as DataColumnContextItem;
			DataColumnContextItem dataColumn = context as DataColumnContextItem;
			if (otherDataColumn != null && dataColumn != null && !otherDataColumn.EqualsExcludingUiName(dataColumn))
			{
				return false;
			}
			// The name and the data type must both match.
			return string.Equals(name, other.name) && object.Equals(dataType, other.dataType);
		}
	}
}
