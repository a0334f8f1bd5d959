#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Xml;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;

#endregion

namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Represents a context data column.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataColumnContextItem : AnalyticContextItem<DataColumn>
	{
		#region Constructors

		/// <summary>
		/// Creates a new state object.
		/// </summary>
		/// <param name="dataColumn">The data column item to save.</param>
		public DataColumnContextItem(IDataColumn dataColumn)
		{
			// The signature supplies the identity fields, so a column saved here compares and
			// hashes the same way as one read back from XML.
			DataColumnSignature signature = new DataColumnSignature(dataColumn);
			this.name = signature.Name;
			this.externalName = signature.ExternalName;
			this.externalIdentifier = signature.ExternalIdentifier;
			this.dataType = signature.DataType;
			//dataColumn could be a data function column which has no context.
			var documentNode = dataColumn as DocumentNode;
			if (documentNode != null)
			{
				this.dataTable = new DataTableContextItem(documentNode.Context.GetAncestor<DataTable>());
			}
		}

		/// <summary>
		/// Creates a new state object from XML data.
		/// </summary>
		/// <param name="xmlElement">Xml element.</param>
		/// <param name="dataTable">Context for the owning data table, or <c>null</c> to read it from the xml element.</param>
		public DataColumnContextItem(XmlElement xmlElement, DataTableContextItem dataTable)
		{
			// Elements without "v" count as version 1, where a missing ExternalName falls back to
			// Name; from version 2 on, a missing ExternalName stays null.
			string version = xmlElement.ReadAttribute("v", "1");
			this.name = xmlElement.ReadAttribute("Name");
			string defaultExternalName = version == "1" ? this.name : null;
			this.externalName = xmlElement.ReadAttribute("ExternalName", defaultExternalName);
			this.externalIdentifier = xmlElement.ReadAttribute("ExternalIdentifier", string.Empty);
			this.dataType = DataType.FromName(xmlElement.ReadAttribute("DataType"));
			// A null dataTable means the table context is nested inside this column's own element,
			// which matches WriteToXml with includeDataTableInfo true. A column without a table
			// context, such as a data function column, is written without it.
			this.dataTable = dataTable ?? (xmlElement.SelectSingleNode(DataTableContextItem.LocalName) is XmlElement tableElement ? new DataTableContextItem(tableElement) : null);
		}

		#endregion

		#region Fields

		/// <summary>
		/// The local name used when storing context items to XML.
		/// </summary>
		public const string LocalName = "DataColumn";

		private readonly DataTableContextItem dataTable;
		private readonly DataType dataType;
		private readonly string externalIdentifier;
		private readonly string externalName;
		private readonly string name;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the type of data.
		/// </summary>
		public DataType DataType
		{
			get { return this.dataType; }
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		public string Name
		{
			get { return this.name; }
		}

		/// <summary>
		/// Gets the dataTable owning this column.
		/// </summary>
		/// <value>The data table.</value>
		public DataTableContextItem DataTable
		{
			get { return this.dataTable; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Creates an array of state objects based on the specified enumeration of <paramref name="columns"/>.
		/// </summary>
		/// <param name="columns">An enumerable collection of data column objects.</param>
		/// <returns>An array of data column states.</returns>
		public static DataColumnContextItem[] Create(IEnumerable<DataColumn> columns)
		{
			List<DataColumnContextItem> list = new List<DataColumnContextItem>();
			foreach (DataColumn column in columns)
			{
				list.Add(new DataColumnContextItem(column));
			}
			return list.ToArray();
		}

		/// <summary>
		/// Reads all data columns from existing column tags. If no column tag is found an instance have default values is returned.
		/// </summary>
		/// <param name="xmlElement">Xml element.</param>
		/// <param name="dataTable">Context for the owning data table.</param>
		/// <returns>An instance of columns that has values from the existing xml document, or default values if not found in the xml document.</returns>
		public static DataColumnContextItem[] ReadAllFromParent(XmlElement xmlElement, DataTableContextItem dataTable)
		{
			List<DataColumnContextItem> columns = new List<DataColumnContextItem>();
			// Zero matching child elements give an empty array, not an exception.
			XmlNodeList nodes = xmlElement.SelectNodes(LocalName);
			if (nodes != null)
			{
				foreach (object obj in nodes)
				{
					var column = obj as XmlElement;
					if (column != null)
					{
						columns.Add(new DataColumnContextItem(column, dataTable));
					}
				}
			}
			return columns.ToArray();
		}

		/// <summary>
		/// Reads from parent.
		/// </summary>
		/// <param name="xmlElement">Xml element.</param>
		/// <param name="dataTable">Context for the owning data table.</param>
		/// <returns>An instance of columns that has values from the existing xml document, or default values if not found in the xml document.</returns>
		public static DataColumnContextItem ReadFromParent(XmlElement xmlElement, DataTableContextItem dataTable)
		{
			// Unlike ReadAllFromParent, exactly one column is required here and its absence is an
			// XML error.
			var column = xmlElement.SelectSingleNode(LocalName) as XmlElement;
			if (column == null)
			{
				throw ExceptionHelper.Xml("Missing data column context item.");
			}
			return new DataColumnContextItem(column, dataTable);
		}

		/// <summary>
		/// Returns the data column to bind the state to.
		/// </summary>
		/// <param name="document">The document containing the data.</param>
		/// <param name="applyContext">Informatino about the bookmark being applied.</param>
		/// <returns>The column to bind to, or <c>null</c> if no matching column was found.</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
		public override DataColumn GetObjectToBind(Document document, BookmarkApplyContext applyContext)
		{
			DataColumn result;
			if (TryGet(document.Data, applyContext, out result))
			{
				return result;
			}
			return null;
		}

		public DataColumnSignature GetSignature() { return new DataColumnSignature(this.name, this.externalName, this.externalIdentifier, this.DataType); }

		/// <summary>
		/// Tries to retrieve a data column based on the state information from the specified data manager.
		/// </summary>
		/// <param name="dataManager">The data manager to search.</param>
		/// <param name="applyContext">Informatino about the bookmark being applied.</param>
		/// <param name="result">The resulting data column.</param>
		/// <returns>Returns <c>true</c> if the column was found; otherwise <c>false</c>.</returns>
		public bool TryGet(DataManager dataManager, BookmarkApplyContext applyContext, out DataColumn result)
		{
			DataTable table;
			// The table must be found first; a column cannot be resolved without its owning table.
			if (this.dataTable == null || !this.dataTable.TryGet(dataManager, out table))
			{
				result = null;
				return false;
			}

			return TryGet(table, applyContext, out result);
		}

		/// <summary>
		/// Tries to retrieve a data column based on the state information from the specified data table.
		/// </summary>
		/// <param name="table">The data table to search.</param>
		/// <param name="applyContext">Informatino about the bookmark being applied.</param>
		/// <param name="result">The resulting data column.</param>
		/// <returns>Returns <c>true</c> if the column was found; otherwise <c>false</c>.</returns>
		public bool TryGet(DataTable table, BookmarkApplyContext applyContext, out DataColumn result)
		{
			DataColumnSignature signature = this.GetSignature();
			DataColumnSignature signatureInDocument;
			// The column is looked up by the name it was matched to in the current document, not
			// by the saved name, so a renamed column can still bind.
			if (this.dataTable != null && applyContext.MatchedContexts.TryGetMatching(this.dataTable, signature, out signatureInDocument))
			{
				if (table.Columns.TryGetValue(signatureInDocument.Name, out result) == false)
				{
					// A match that exists but names a column no longer in the table is reported as
					// an issue; an unmatched signature fails silently.
					applyContext.ReportIssue(Properties.Resources.BookmarkApplyIssueMissingMatchedColumn, signatureInDocument.Name);
					result = null;
					return false;
				}
				return true;
			}
			else
			{
				result = null;
				return false;
			}
		}

		/// <summary>
		/// Writes this state to XML.
		/// </summary>
		/// <param name="writer">The XML writer.</param>
		public override void WriteToXml(XmlWriter writer)
		{
			WriteToXml(writer, true);
		}

		/// <summary>
		/// Writes this state to XML.
		/// </summary>
		/// <param name="writer">The XML writer.</param>
		/// <param name="includeDataTableInfo">Defines if the data table info should be included.</param>
		public void WriteToXml(XmlWriter writer, bool includeDataTableInfo)
		{
			writer.WriteStartElement(LocalName);
			// Writing version 2 tells the reader not to apply the version-1 fallback of
			// ExternalName to Name.
			writer.WriteAttributeString("v", "2");
			writer.WriteAttributeString("Name", XmlStringConvert.Encode(this.name));
			// Null and empty external values are both omitted, so on read back an empty
			// ExternalIdentifier returns as string.Empty.
			if (!string.IsNullOrEmpty(this.externalName))
			{
				writer.WriteAttributeString("ExternalName", XmlStringConvert.Encode(this.externalName));
			}
			if (!string.IsNullOrEmpty(this.externalIdentifier))
			{
				writer.WriteAttributeString("ExternalIdentifier", XmlStringConvert.Encode(this.externalIdentifier));
			}
			writer.WriteAttributeString("DataType", XmlStringConvert.Encode(this.DataType.Name));

			// Callers that pass false must supply the table context themselves when reading back.
			if (includeDataTableInfo && this.dataTable != null)
			{
				this.dataTable.WriteToXml(writer);
			}

			writer.WriteEndElement();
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
		/// Determines whether another AnalyticItem equals this one, excluding differences in UI name.
		/// </summary>
		/// <param name="otherAnalyticContextItem">Another analytic item.</param>
		/// <returns>True if they are equal excluding differences in UI name.</returns>
		public override bool EqualsExcludingUiName(AnalyticContextItem otherAnalyticContextItem)
		{
			if (otherAnalyticContextItem == null)
			{
				return false;
			}
			if (ReferenceEquals(this, otherAnalyticContextItem))
			{
				return true;
			}
			DataColumnContextItem other = otherAnalyticContextItem as DataColumnContextItem;
			return other != null && EqualsExcludingUiName(other);
		}


		/// <summary>
		/// Adds data to the hash value builder.
		/// </summary>
		/// <param name="builder">Modify.</param>
		protected override void BuildHashCore(HashValueBuilder builder)
		{
			// Name is always part of the hash; the optional parts join only when present, so an
			// absent value and an empty one hash alike.
			var identifiers = new List<string> { this.name };
			if (!string.IsNullOrEmpty(this.externalName))
			{
				identifiers.Add(this.externalName);
			}
			if (!string.IsNullOrEmpty(this.externalIdentifier))
			{
				identifiers.Add(this.externalIdentifier);
			}
			if (!string.IsNullOrEmpty(this.dataType.Name))
			{
				identifiers.Add(this.dataType.Name);
			}
			builder.AddStrings(identifiers);
		}
		/// <summary>
		/// Name is not compared here, so columns differing only in name count as equal; the
		/// external identifier, table, data type and external name must all match.
		/// </summary>
		private bool EqualsExcludingUiName(DataColumnContextItem other)
		{
			// A null identifier matches only another null one; EqualsOrdinal is then reached only
			// with a non-null left side.
			if (this.externalIdentifier == null && other.externalIdentifier != null)
			{
				return false;
			}
			if (this.externalIdentifier != null && other.externalIdentifier == null)
			{
				return false;
			}
			if (this.externalIdentifier != null && this.externalIdentifier.EqualsOrdinal(other.externalIdentifier) == false)
			{
				return false;
			}
			return (this.dataTable == null ? other.dataTable == null : other.dataTable != null && this.dataTable.EqualsExcludingUiName(other.dataTable)) && this.dataType.Equals(other.dataType) &&
				string.Equals(this.externalName, other.externalName, StringComparison.Ordinal);
		}
		#endregion
	}
}
