using System;
using System.Xml;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;
namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Represents context information for a <see cref="DataTable">data table</see> within the bookmark persistence mechanism
	/// of a Elteno application.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataTableContextItem : AnalyticContextItem<DataTable>
	{
		/// <summary>
		/// Element name for serialization
		/// </summary>
		public const string LocalName = "DataTable";

		readonly string name;
		readonly Guid id;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dataTable"></param>
		public DataTableContextItem(DataTable dataTable) : this(dataTable.Name, dataTable.Id) { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name"></param>
		/// <param name="id"></param>
		public DataTableContextItem(string name, Guid id)
		{
			this.name = name;
			this.id = id;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public DataTableContextItem(XmlElement xmlElement)
		{
			name = xmlElement.ReadAttribute("Name");
			id = XmlConvert.ToGuid(xmlElement.GetAttribute("Id"));
		}

		/// <summary>
		/// Returns the table Id.
		/// </summary>
		public Guid Id
		{
			get { return id; }
		}

		/// <summary>
		/// Gets the table name.
		/// Commonly used by the bookmark apply methods.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Reads the data table analytic item found in the parent of the specified XML element.
		/// </summary>
		/// <exception cref="EltenoException">Throws <see cref="EltenoException"/> if the data table context item is missing.</exception>
		/// <param name="xmlElement"></param>
		/// <returns></returns>
		public static DataTableContextItem ReadFromParent(XmlElement xmlElement)
		{
			// Throws when the child element is absent, so callers must check for it first when the
			// table is optional.
			XmlElement element = xmlElement.SelectSingleNode(LocalName) as XmlElement;
			if (element != null) {
				return new DataTableContextItem(element);
			}
			throw ExceptionHelper.Xml("The data table context item is missing.");
		}

		/// <inheritdoc/>
		public override DataTable GetObjectToBind(Document document, BookmarkApplyContext applyContext)
		{
			return TryGet(document.Data, out DataTable result) ? result : null;
		}
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Tries to find a context item object;
		/// </summary>
		/// <param name="dataManager"></param>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		public bool TryGet(DataManager dataManager, out DataTable dataTable)
		{
			// Id lookup comes first; the name fallback lets a bookmark bind to a table recreated
			// with a new id but the same name.
			if (dataManager.Tables.TryGetValue(id, out dataTable)) {
				return true;
			}
			// Table could not be found. Try with name.
			if (dataManager.Tables.TryGetValue(name, out dataTable)) {
				return true;
			}

			return false;
		}

		/// <inheritdoc/>
		public override void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement(LocalName);
			writer.WriteAttributeString("Name", XmlStringConvert.Encode(name));
			writer.WriteAttributeString("Id", XmlConvert.ToString(id));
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
			// Equality uses the id only, while the hash also mixes in the name, so equal items may
			// hash differently if names differ.
			return otherAnalyticContextItem is DataTableContextItem && EqualsExcludingName((DataTableContextItem)otherAnalyticContextItem);
		}

		/// <inheritdoc/>
		protected override void BuildHashCore(HashValueBuilder builder)
		{
			builder.Add(id);
			builder.Add(name);
		}

		bool EqualsExcludingName(DataTableContextItem other)
		{
			return id.Equals(other.id);
		}
	}
}
