using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using log4net;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.WebView.Json;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

using SolidBrush = System.Drawing.SolidBrush;
using StringFormat = System.Drawing.StringFormat;

namespace Elteno.Dxp.Application.WebView.Plots
{
	/// <summary>
	/// A base class supporting default functionality for table and summary table in HTML5.
	/// </summary>
	internal abstract class TablePlotBaseWebView<TModel> : TabularWebView<TModel>
		where TModel : TablePlotBase
	{
		private readonly AsyncRenderingHelper asyncRenderingHelper;

		private TablePlotBaseLayoutInternal<TModel> layout;

		private static readonly ILog Log = LogManager.GetLogger(typeof(TablePlotBaseWebView<TModel>));

		private long imageSeed;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="TablePlotBaseWebView"/> class with the specified model.
		/// </summary>
		/// <param name="model">The visualization model.</param>
		/// <param name="enableHighlight">True to trigger updates based on model's highlight trigger.</param>
		protected TablePlotBaseWebView(TModel model , bool enableHighlight = true)
			: base(model, enableHighlight)
		{
			this.asyncRenderingHelper = new AsyncRenderingHelper();
			this.asyncRenderingHelper.Changed += this.HandleAsyncRenderingHelperChanged;
			// The seed is bumped when the model's image seed trigger fires, which invalidates
			// every image key already handed out.
			AddEventHandler(this.GenerateNextImageSeed, model.GetImageSeedTrigger());
			AddEventHandler(this.OnPlotDataModelValuesChanged, model.PlotDataModel.ValuesTrigger);
			
			// Ensure that the style boxes are re-rendered when needed.
			AddEventHandler(()=> this.cellStyleBoxCache.Clear(), Trigger.CreatePropertyTrigger(model, TablePlotBase.PropertyNames.TableFont, TablePlotBase.PropertyNames.TableHeaderFont))	;
			
		}

		#endregion

		protected override AsyncRenderingHelper AsyncRenderingHelper
		{
			get
			{
				return this.asyncRenderingHelper;
			}
		}

		/// <summary>
		/// Clear right click indication.
		/// </summary>
		/// <param name="rightClick">Right click coordinates.</param>
		public void ClearRightClickIndication(Point rightClick)
		{
			var script = Localization.FormatInvariant(
				"Elteno.Visuals.Table.Plot.clearRightClickIndication('{0}', {1});",
				this.Id,
				JsonPoint.ToJson(rightClick));
			this.Update(script);
		}

		/// <summary>
		/// Creates a table layout for the visualization.
		/// </summary>
		/// <param name="model">The visualization.</param>
		/// <returns>The table layout.</returns>
		public override TableLayoutInternalFromVisualization<TModel> CreateLayout(TModel model)
		{
			return this.CreateLayout(model, this.AsyncRenderingHelper);
		}

		/// <summary>
		/// Creates a table layout for the visualization.
		/// </summary>
		/// <param name="model">The visualization.</param>
		/// <param name="asyncRenderingHelper">An async rendering helper.</param>
		/// <returns>The table layout.</returns>
		public abstract TablePlotBaseLayoutInternal<TModel> CreateLayout(TModel model, AsyncRenderingHelper asyncRenderingHelper);
		
		public TableBoxCache StyleBoxCache
		{
			get { return this.cellStyleBoxCache; }
		}

		private readonly object lockTableLayout = new object();
		private readonly TableBoxCache cellStyleBoxCache = new TableBoxCache();
		
		protected override void OnContainerBoxLocked()
		{
			base.OnContainerBoxLocked();
			// Cached cell style boxes depend on the container box, so the cache is cleared
			// whenever the box is locked.
			this.cellStyleBoxCache.Clear();
		}

		protected sealed override bool IsCellMapEvaluatedAndValidInLive()
		{
			return Model.IsCellMapEvaluatedAndValidInLive();
		}

		protected override object CreateHighlightObject(TModel snapshotNode)
		{
			var dataView = snapshotNode.PlotDataModel.View;
			if (dataView == null)
			{
				return null;
			}

			// With no data view there is nothing to highlight, so null is returned.
			return snapshotNode.PlotDataModel.GetHighlightedRows().GetIndexSet(dataView, snapshotNode.DataConfiguration, snapshotNode.Data.GetFilteredRows());
		}

		protected override string CreateImageArguments(TableLayoutInternal tableLayoutInternal, TableCell tableCell, int requestGeneration)
		{
			var colIndex = tableCell.ColumnIndex;
			var details = tableLayoutInternal as DetailsTableLayoutInternal;
			if (details != null && !details.IsHorizontalHeaders)
			{
				// In details layouts with vertical headers the fields run down the rows, so the
				// column index comes from the row index, offset by one header row.
				colIndex = tableCell.RowIndex - 1;
			}

			var viewRowIndex = tableCell.ViewRowIndex;
			// When a sorted data row index exists the view row is sent as -1, so that cell is
			// looked up by its data row.
			if (tableCell.SortedDataRowIndex != -1)
			{
				viewRowIndex = -1; // Not in view;
			}


			// The key is "col,dataRow,viewRow,width,seed", for example "2,15,-1,120,4".
			// GetImageDataCore splits it on commas and rejects anything that is not five integers.
			return string.Format(
				CultureInfo.InvariantCulture,
				"{0},{1},{2},{3},{4}",
				colIndex,
				tableCell.SortedDataRowIndex,
				viewRowIndex,
				tableCell.PixelBounds.Width,
				this.GetImageSeed());
		}

		/// <summary>
		/// Releases the unmanaged resources used by the object and optionally releases the managed resources. 
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// The handler is detached before the helper is disposed, so a late Changed event
				// does not reach a disposed view.
				this.asyncRenderingHelper.Changed -= this.HandleAsyncRenderingHelperChanged;
				this.AsyncRenderingHelper.Dispose();
			}
		}
		
		/// <summary>
		/// Creates an image object to be added to the given id. This function must be implemented by derived classes.
		/// </summary>
		/// <param name="snapshotNode">A snapshot of the current visualization.</param>
		/// <param name="key">The arguments provided for <see cref="TabularWebView{TModel}.CreateImageArguments"/>.</param>
		/// <returns>The image data or null if no image should be presented.</returns>
		protected override ImageData GetImageDataCore(TModel snapshotNode, string key)
		{
			SfImage image = null;
			var pieces = key.Split(',');
			if (pieces.Length != 5)
			{
				return null;
			}

			int colIndex, dataRowIndex, viewRowIndex, width;
			int imageSeed;
			if (!int.TryParse(pieces[0], NumberStyles.Integer, Localization.InvariantCulture, out colIndex) ||
				!int.TryParse(pieces[1], NumberStyles.Integer, Localization.InvariantCulture, out dataRowIndex) ||
				!int.TryParse(pieces[2], NumberStyles.Integer, Localization.InvariantCulture, out viewRowIndex) ||
				!int.TryParse(pieces[3], NumberStyles.Integer, Localization.InvariantCulture, out width) ||
				!int.TryParse(pieces[4], out imageSeed) || width <= 0)
			{
				return null;
			}

			TablePlotBaseLayoutInternal<TModel> tableLayout;
			// The layout is built lazily under the lock and cleared when the snapshot is
			// exchanged, so concurrent requests share one layout per snapshot.
			lock (this.lockTableLayout)
			{
				if (this.layout == null)
				{
					this.layout = this.CreateLayout(snapshotNode, this.AsyncRenderingHelper);
				}

				tableLayout = this.layout;
			}

			// A seed that differs from the current one means the request was built before a
			// change; returning null drops the stale image.
			if (this.GetImageSeed() != imageSeed)
			{
				return null;
			}

			var wrongSeed = false;
			try
			{
				// Rendering may throw InvalidOperationException or return no image and no cell
				// when a concurrent render interrupts it; both cases are handled as a wrong seed
				// below.
				TablePlotBaseLayoutInternal<TModel>.TableImage tableImage = tableLayout.RenderCellImage(colIndex, dataRowIndex, viewRowIndex, width, TableCell.DefaultImageSizeProvider);
				image = tableImage.Image;
				if (image == null)
				{
					// If the cell exists but its image failed, the placeholder uses the cell's own
					// image size.
					if (tableImage.TableCell != null)
					{
						image = GetErrorImage(tableImage.TableCell.ImageSize, tableLayout.Font);
					}
					else
					{
						wrongSeed = true;
					}
				}
			}
			catch (InvalidOperationException)
			{
				wrongSeed = true;
			}
			
			if (wrongSeed)
			{
				// First reader was aborted and another reader asked us for an image while we were rendering the previous image.
				var targetWidth = Math.Max(1, width - tableLayout.CellMargins.ValueCellMargin.Horizontal); // Remove margins
				var targetHeight = Math.Max(1, tableLayout.RowHeight - tableLayout.CellMargins.ValueCellMargin.Vertical); // Remove margins
				image = GetErrorImage(new Size(targetWidth, targetHeight), tableLayout.Font);
			}

			// The image is converted to ImageData and then disposed in every case, including the
			// error placeholder.
			try
			{
				return ImageData.Create(image, false);
			}
			finally
			{
				image?.Dispose();
			}
		}

		protected override void OnSnapshotExchanged()
		{
			base.OnSnapshotExchanged();

			lock (this.lockTableLayout)
			{
				this.layout = null;
			}
		}

		/// <summary>
		/// Calls the ReplaceValue function in the table layout and returns the bundle the ReplaceValue function returns.
		/// </summary>
		/// <param name="objArgs">The replace value dialog values.</param>
		/// <param name="tableLayout">The <see cref="TableLayoutInternal"/> object used to calculate indices.</param>
		/// <param name="row">The row index to start from.</param>
		/// <param name="col">The column index to start from.</param>
		protected override void ReplaceValueCore(JsonBundle objArgs, TableLayoutInternal tableLayout, int row, int col)
		{
			TableCell tableCell = tableLayout.GetCells(new CellRange(row, col)).First();
			TableColumn column = tableCell.TableColumn;
			DataTable dataTable = Model.Data.DataTableReference;
			if (dataTable == null || column == null || column.DataColumn == null)
			{
				if (Log.IsDebugEnabled)
				{
					Log.Debug("No replace value operation was performed since the datatable, table column or datacolumn was null.");
				}

				return;
			}
		
			DataColumn dataColumn = column.DataColumn;
			var dataFormatter = ReplaceValuesBaseTransformation.GetGeneralFormatter(dataColumn.DataType);
			var value = objArgs.GetString("value");
			object newValue;

			// Empty input means the value is replaced with null. Input the column formatter cannot
			// parse aborts without any change.
			if (string.IsNullOrEmpty(value))
			{
				newValue = null;
			}
			else if (!dataFormatter.TryParse(value, out newValue))
			{
				if (Log.IsDebugEnabled)
				{
					Log.Debug("No replace value operation was performed since the value was not valid for the column.");
				}

				return;
			}

			object oldValue = tableCell.DataValue.HasValidValue ? tableCell.DataValue.ValidValue : null;
			var selectedModeForEditTableValues = objArgs.GetString("editTableValueMode");
			// "one" mode replaces only this row, identified by its primary key values; any other
			// mode replaces every occurrence of the old value.
			if (selectedModeForEditTableValues.Equals("one", StringComparison.Ordinal))
			{
				List<object> keys;
				List<DataColumnSignature> dataColumnSignature;
				if (!this.TryGetKeysAndDataColumnSignaturesForRowIdentifyingColumns(tableLayout, row, col, dataTable, out keys, out dataColumnSignature))
				{
					if (Log.IsDebugEnabled)
					{
						Log.Debug("No replace value operation was performed since the key column was not valid for replace value.");
					}

					return;
				}

				ReplaceValuesBaseTransformation.AddReplaceSpecificValueTransformation(dataTable, dataColumn, dataColumnSignature, keys, oldValue, newValue);
			}
			else
			{
				ReplaceValuesBaseTransformation.AddReplaceValuesTransformation(dataTable, dataColumn, oldValue, newValue);
			}
		}

		private bool TryGetKeysAndDataColumnSignaturesForRowIdentifyingColumns(TableLayoutInternal tableLayout, int row, int col, DataTable dataTable, out List<object> keys, out List<DataColumnSignature> dataColumnSignatures)
		{
			dataColumnSignatures = null;
			keys = null;
			IList<DataColumn> primaryKeys = dataTable.PrimaryKey;
			// Single-row replacement needs a primary key on the table; without one, nothing is
			// done.
			if (primaryKeys.Count < 1)
			{
				return false;
			}

			var viewRowIndex = tableLayout.GetViewRowIndex(row, col);
			var plotDataView = this.Model.PlotDataModel.View;
			if (plotDataView == null)
			{
				return false;
			}

			// Filter primary key values for the selected row. 
			var index = new IndexSet(plotDataView.GetRowCount(), new[] { viewRowIndex }).SetReadOnly();
			var primaryKeyIndex = plotDataView.CreateIndexSetForBaseTableFromMarkedRows(index, dataTable);
			// Get primary key values and the DataColumnSignature
			DataRowCursorBuilder dataRowCursorBuilder = new DataRowCursorBuilder(this.Model.Data.DataTableReference);
			List<IDataRowCompatibleCursor> dataCursors = new List<IDataRowCompatibleCursor>();
			foreach (var primaryKey in primaryKeys)
			{
				dataCursors.Add(dataRowCursorBuilder.Create(primaryKey));
			}

			dataRowCursorBuilder.Where(primaryKeyIndex);
			using (DataRowCursor2 dataRowCursor = dataRowCursorBuilder.Build())
			{
				// If several base rows match, the keys from the last row are kept. If none match,
				// keys stays null and true is still returned.
				while (dataRowCursor.MoveNext())
				{
					keys = dataCursors.Select(t => t.IsCurrentValueValid? t.CurrentValueAsObject : null).ToList();
				}
			}
			
			// The signatures are taken from the producer's columns so the transformation
			// identifies key columns at the source. A column lookup that fails yields a signature
			// built from null.
			dataColumnSignatures = primaryKeys.Select(s =>
				{
					IDataColumn dataColumnFromKeyColumn;
					dataTable.Producer.TryGetColumn(s.Source.ColumnProducerColumnName, out dataColumnFromKeyColumn);
					return new DataColumnSignature(dataColumnFromKeyColumn);
				}).ToList();

			return true;
		}

		/// <summary>
		/// Calls the ReplaceValues function in the TablePlotBaseLayout and returns the bundle the ReplaceValues function returns.
		/// </summary>
		/// <param name="snapshotNode">A snapshot of the current visualization.</param>
		/// <param name="tableLayout">The <see cref="TableLayoutInternal"/> object used to calculate indices.</param>
		/// <param name="objArgs">The replace value dialog values.</param>
		/// <param name="row">The row index to start from.</param>
		/// <param name="col">The column index to start from.</param>
		/// <returns>The <see cref="JsonBundle"/> from the ReplaceValues function.</returns>
		protected override JsonBundle GetReplaceValuesBundleCore(TModel snapshotNode, TableLayoutInternal tableLayout, JsonBundle objArgs, int row, int col)
		{
			var jsonBundle = new JsonBundle();
			TableCell tableCell = tableLayout.GetCells(new CellRange(row, col)).First();
			DataColumn dataColumn = tableCell.TableColumn.DataColumn;
			DataTable dataTable = snapshotNode.Data.DataTableReference;

			// A missing table or a non-editable cell returns null, meaning no dialog. Cases that
			// can be explained return a bundle with "userInformation" instead.
			if (dataTable == null || !tableLayout.IsCellEditable(row, col))
			{
				return null;
			}

			if (dataTable.IsExternal)
			{
				jsonBundle.Add("userInformation", Resources.TablePlotBaseReplaceValueDataTableIsExternalMessage);

				return jsonBundle;
			}

			if (dataColumn == null)
			{
				jsonBundle.Add("userInformation", Resources.TablePlotBaseReplaceValueValuesCannotBeReplacedMessage);
				jsonBundle.Add("userInformationLinkText", Resources.TablePlotBaseReplaceValueReadMore);
				return jsonBundle;
			}

			// We need special check for SourceColumnImpl since this supports clearing conversion expressions
			var sourceColumn = dataColumn.Source as SourceColumnImpl;
			// Only source columns that are not binary and have no conversion expressions can take
			// replacement steps.
			if (sourceColumn == null || dataColumn.DataType == DataType.Binary || ((DataColumnImpl)sourceColumn).ConversionExpressions.Count != 0)
			{
				jsonBundle.Add("userInformation", Resources.TablePlotBaseReplaceValueValuesCannotBeReplacedMessage);
				jsonBundle.Add("userInformationLinkText", Resources.TablePlotBaseReplaceValueReadMore);
				return jsonBundle;
			}

			jsonBundle.Add("dataTableName", dataTable.Name);
			if (!ReplaceValuesBaseTransformation.HasValidPrimaryKey(dataTable))
			{
				jsonBundle.Add("primaryKeyIsMissing", true);
			}

			// The option "New value should be changed for all occurencies of the selected value..." will be displayed in the Replace Values dialog.
			bool allowSingleValueEdit = !snapshotNode.Distinct;
			jsonBundle.Add("allowSingleValueEdit", allowSingleValueEdit);

			var type = dataColumn.DataType;
			var dataFormatter = ReplaceValuesBaseTransformation.GetGeneralFormatter(type);
			var columnCategory = ColumnCategories.GetCategory(dataColumn);
			switch (columnCategory)
			{
				case ColumnCategory.Identifiers:
				case ColumnCategory.Time:
				case ColumnCategory.Text:
				case ColumnCategory.Automatic:
					jsonBundle.Add("editTableValueMode", "one"); // These value should not be grouped together and only be possible to edit in one by one mode.
					break;
				case ColumnCategory.Categories:
				case ColumnCategory.Location:
					jsonBundle.Add("editTableValueMode", "all"); // These value could be grouped together and therefore should be possible to edit in both modes.
					break;
				case ColumnCategory.Numbers:
					// Floating-point and currency values are edited one at a time, since grouping
					// by exact value would be unreliable; other numeric types allow both modes.
					if (type.Equals(DataType.SingleReal) || type.Equals(DataType.Real) || type.Equals(DataType.Currency))
					{
						jsonBundle.Add("editTableValueMode", "one");
					}
					else
					{
						jsonBundle.Add("editTableValueMode", "all");
					}

					break;
				default:
					jsonBundle.Add("editTableValueMode", "all");
					break;
			}

			jsonBundle.Add("showPreview", !type.Equals(DataType.String));
			jsonBundle.Add("canPreventClose", true);
			var colFormatter = dataColumn.Properties.Formatter;
			// This must come after the mode is set, because a null cell forces the mode to "all".
			PopulateReplaceValueInput(tableCell, jsonBundle, dataFormatter, colFormatter);
			return jsonBundle;
		}

		protected override JsonBundle GetReplaceValuesValidateBundleCore(TModel snapshotNode, TableLayoutInternal tableLayout, JsonBundle objArgs, int row, int col)
		{
			var jsonBundle = new JsonBundle();
			var column = tableLayout.GetCells(new CellRange(row, col)).First().TableColumn;
			DataColumn dataColumn = column.DataColumn;

			if (dataColumn == null)
			{
				return null;
			}

			var type = dataColumn.DataType;
			var dataFormatter = ReplaceValuesBaseTransformation.GetGeneralFormatter(type);
			var columnDataFormatter = dataColumn.Properties.Formatter;

			string formattedValue;
			bool validValue = ReplaceValuesBaseTransformation.ValidateAndFormatInput(objArgs.GetString("valueCandidate"), dataFormatter, columnDataFormatter, out formattedValue);
			jsonBundle.Add("formattedValue", formattedValue);
			jsonBundle.Add("validValue", validValue);
			return jsonBundle;
		}

		private static void PopulateReplaceValueInput(TableCell tableCell, JsonBundle bundle, IDataFormatter dataFormatter, IDataFormatter formatter)
		{
			var data = tableCell.DataValue;

			if (data != null)
			{
				if (data.IsNullValue)
				{
					bundle.Add("formattedValue", Resources.TablePlotBaseWebView_ReplaceValue_NullPreviewText);
					bundle.Add("value", string.Empty);
					string currentType;
					// A null cell has no single value to key on, so the dialog is forced into
					// replace-all mode.
					bool hasCurrentType = bundle.TryGet("editTableValueMode", out currentType);
					if (hasCurrentType)
					{
						bundle["editTableValueMode"] = "all";
					}
				}
				else
				{
					// "value" uses the general formatter so it can be parsed back on submit;
					// "formattedValue" uses the column's display formatter.
					bundle.Add("value", dataFormatter.Format(data.ValidValue));
					string formattedValue = formatter.Format(data.ValidValue);
					bundle.Add("formattedValue", formattedValue);
				}
			}
		}

		private static SfImage GetErrorImage(Size imageSize, FontInfo? font)
		{
			return GetErrorImage(imageSize, font.HasValue ? font.Value.ToCachedFont() : FontGlobals.DefaultFont);
		}

		private static SfImage GetErrorImage(Size imageSize, SfFont font)
		{
			var image = new SfBitmap(imageSize.Width, imageSize.Height);
			using (var g = SfGraphics.FromImage(image))
			using (var format = new SfStringFormat())
			using (var darkGrayBrush = new SfSolidBrush(Color.FromArgb(255 * 3 / 5, 255 * 3 / 5, 255 * 3 / 5)))
			{
				format.Alignment = SfStringAlignment.Center;
				format.LineAlignment = SfStringAlignment.Near;

				// Draw an image that simply states that something went wrong.
				g.Clear(Color.White);
				const string text = "[...]";
				g.DrawString(text, font, darkGrayBrush, new RectangleF(new PointF(0, 0), imageSize), format);
			}

			return image;
		}

		/// <summary>
		/// Gets the seed for image requests.
		/// </summary>
		/// <returns>The image seed.</returns>
		private long GetImageSeed()
		{
			// The seed is read and incremented with Interlocked because image requests run off the
			// thread that bumps it.
			return Interlocked.Read(ref this.imageSeed);
		}

		/// <summary>
		/// Generates the next image seed.
		/// </summary>
		private void GenerateNextImageSeed()
		{
			Interlocked.Increment(ref this.imageSeed);
		}

		private void HandleAsyncRenderingHelperChanged(object sender, EventArgs e)
		{
			this.GenerateNextImageSeed();

			// Async rendering changes make the cell images stale, so the seed is bumped before the
			// forced update asks for new images.
			this.ForceUpdate(true, false);
		}

		private void OnPlotDataModelValuesChanged()
		{
			// Only external tables bump the seed when plot values change, so their cell images are
			// fetched again.
			if (this.Model.IsAttached && this.Model.Data.DataTableReference != null && this.Model.Data.DataTableReference.IsExternal)
			{
				this.GenerateNextImageSeed();
			}
		}
	}
}
