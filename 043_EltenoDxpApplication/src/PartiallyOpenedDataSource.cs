/*
 * Opens a document from a single DataSource by starting from an empty Document and adding the
 * source as one data table when LoadData is enumerated. It always asks for configuration, takes
 * auto-configuration from the constructor flag, reports no embedded data and starts as not
 * shareable. Clones copy the source and both flags, while the base class decides whether the
 * Document is duplicated or shared.
 */
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application {
	internal class PartiallyOpenedDataSource : PartiallyOpenedDocument {
		private readonly DataSource dataSource;
		private readonly bool shallAutoConfigure;
		private readonly bool autoCreateFilters;

		internal PartiallyOpenedDataSource(DataSource dataSource, bool shallAutoConfigure, DocumentLocation documentOrigin, bool autoCreateFilters)
			: base(documentOrigin, new Document()) {
			Robustness.ValidateArgumentNotNull("dataSource", dataSource);
			this.dataSource = dataSource;
			this.shallAutoConfigure = shallAutoConfigure;
			this.autoCreateFilters = autoCreateFilters;
			IsShareable = false;
		}
		
		private PartiallyOpenedDataSource(PartiallyOpenedDataSource other, CloneMode cloneMode, LibraryEntry libraryEntry)
			: base(other, cloneMode, libraryEntry) {
			dataSource = other.dataSource;
			shallAutoConfigure = other.shallAutoConfigure;
			this.autoCreateFilters = other.autoCreateFilters;
		}

		internal override bool ShallConfigure {
			get { return true; }
		}

		internal override bool ShallAutoConfigure {
			get { return shallAutoConfigure; }
		}

		internal override IEnumerable<PromptRequest> LoadData(DocumentManager<Document> documentManager, DataLoadSettings loadSettings) {
			string title = dataSource.DocumentTitle;
			// An empty or null title falls back to a default table name, and a title longer than
			// NameString.MaxLength is cut to that many characters.
			if (string.IsNullOrEmpty(title)) {
				title = Elteno.Dxp.Data.Properties.Resources.DefaultDataTableName;
			}
			else if (title.Length > NameString.MaxLength) {
				title = title.Substring(0, NameString.MaxLength);
			}
			Document.Data.Tables.Add(Document.Data.Tables.CreateUniqueName(title), dataSource, autoCreateFilters);
			// The manager's title uses the untrimmed source title, which may be empty, unlike the
			// table name built above.
			documentManager.Title = dataSource.DocumentTitle;
			// Yields no prompts, and because this is an iterator none of the body runs until the
			// caller enumerates the result.
			yield break;
		}

		protected override PartiallyOpenedDocument Clone(CloneMode cloneMode, LibraryEntry libraryEntry) {
			return new PartiallyOpenedDataSource(this, cloneMode, libraryEntry);
		}

		protected override bool CheckIfEmbedded(Elteno.Dxp.Data.Persistence.DataPool dataPool) {
			return false;
		}
	} // class
} // namespace
