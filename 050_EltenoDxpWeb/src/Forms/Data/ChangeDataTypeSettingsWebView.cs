/*
 * Drives a browser-side panel for changing a data column's data type, paired with an embedded
 * preview grid of the column's rows. The constructor builds the grid from a preview reader and
 * registers it. It forwards the grid's scripts through this view and rebuilds the preview data
 * whenever the column's ImplementationColumn changes. Reads validate conversion settings without
 * touching the model. Modifies resize or fetch the preview, change the column's data type, or
 * replace its change-data-type conversion expression inside a transaction. After a model change
 * the client panel is refreshed with settings rebuilt by GetSettings.
 */
using Elteno.Dxp.Framework.Services;
using System.Drawing;
using System.Linq;
using System.Text;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.ConversionExpressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Data
{
	internal sealed class ChangeDataTypeSettingsWebView : WebView<DataColumn>
	{
		/// <summary>
		/// Owned by this view and disposed in Dispose; UpdatePreview swaps its data in place rather
		/// than replacing the grid.
		/// </summary>
		readonly ReaderPreviewGridView previewTable;

		public ChangeDataTypeSettingsWebView(DataColumn column, bool useCurrentTheme) : base(column)
		{
			// The preview reader is requested with 1000 and disposed at the end of this block, so
			// the cell map and grid are built while it is still open.
			using (var previewReader = column.GetPreviewReader(1000))
			{
				var previewTableCellMap = new ReaderPreviewTableCellMap(previewReader);

				previewTable = new ReaderPreviewGridView(previewTableCellMap, column, 100, false, useCurrentTheme);
			}

			// Registers the grid with the context's WebViewRegistry so it exists as a web view
			// with its own Id, which GetPreview passes to the client.
			column.Context.GetService<WebViewRegistry>().Register(previewTable);

			// Scripts produced by the grid are sent to the client through this view's Update.
			previewTable.Updated += (_, arg) => Update(arg.Value);

			// UpdatePreview runs whenever the column's ImplementationColumn property changes.
			AddEventHandler(UpdatePreview, Trigger.CreatePropertyTrigger(column, DataColumn.PropertyNames.ImplementationColumn));
		}

		/// <summary>
		/// Returns a client call that shows the panel for this view's Id with the JSON from
		/// GetSettings.
		/// </summary>
		public string GetInitScript()
		{
			var content = GetSettings(Model);
			return Localization.FormatInvariant("Elteno.Controls.ChangeDataTypeSettingsControl.show('{0}', {1});", Id,
				JsonSerializer.Serialize(content));
		}

		/// <summary>
		/// ValidateConversion answers ok true when the column has no change-data-type expression or
		/// its ValidateSettings accepts the client args; otherwise ok is false and error holds the
		/// message.
		/// </summary>
		protected override IReadResult InvokeReadImpl(string method, string args, DataColumn snapshotNode, ReadContext readContext)
		{
			if (method == "ValidateConversion")
			{
				var result = new JsonBundle();
				result["ok"] = true;
				var conversionExpression = snapshotNode.ConversionExpressions.FirstOrDefault(n => n.ExpressionType == ConversionExpressionType.ChangeDataType);

				if (conversionExpression != null)
				{
					var objArgs = JsonBundle.Deserialize(args);
					if (!conversionExpression.ValidateSettings(objArgs, out var errorMessage))
					{
						result["ok"] = false;
						result["error"] = errorMessage;
					}
				}
				return result.AsReadResult();
			}
			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			// Args are parsed before dispatch, even for methods that fall through to the base with
			// the raw string.
			JsonBundle objArgs = JsonBundle.Deserialize(args);
			switch (method)
			{
				case "GetPreview":
					// A missing width or height becomes 0.
					previewTable.Size = new Size(objArgs.GetInt("width", 0), objArgs.GetInt("height", 0));
					var previewContent = previewTable.GetContent();
					// Sends the grid's content and its initialization scripts together as one
					// script.
					var result = Localization.FormatInvariant("Elteno.Controls.ChangeDataTypeSettingsControl.initPreview('{0}', {1}); {2}", previewTable.Id, JsonSerializer.Serialize(previewContent), previewTable.GetInitializationScripts());
					Update(result);
					break;
				case "ChangeDataType":
					try
					{
						var progress = Model.Context.GetService<ProgressService>();
						var dataTypeString = objArgs.GetString("dataType", null);
						// A cancellation of the type change is swallowed, and the panel is still
						// refreshed with whatever settings the column now has.
						progress.ExecuteWithProgress(WebControlResources.ChangeDataType_ProgressTitle, WebControlResources.ChangeDataType_ProgressDescription, () => Model.ChangeDataType(DataType.FromName(dataTypeString)));
					}
					catch (Elteno.Dxp.Framework.ApplicationModel.CanceledException) { }
					var updatedSettings = GetSettings(Model);
					Update("Elteno.Controls.ChangeDataTypeSettingsControl.update({0});", JsonSerializer.Serialize(updatedSettings));
					break;
				case "UpdateConversion":
					// forceUpdate asks for a settings refresh after a successful update; a
					// cancellation forces one as well.
					var updatePreviewRegardlessAfter = objArgs.GetBool("forceUpdate", false);
					try
					{
						// Captured before the transaction; its AssignSettings result replaces
						// every change-data-type expression and is inserted at position 0.
						var conversionExpression = Model.ConversionExpressions.FirstOrDefault(n => n.ExpressionType == ConversionExpressionType.ChangeDataType);

						if (conversionExpression != null)
						{
							Model.Context.GetService<ProgressService>().ExecuteWithProgress(WebControlResources.ChangeDataType_ProgressTitle, WebControlResources.ChangeDataType_ProgressDescription, () => {
								Model.Transactions.ExecuteTransaction(() =>
								{
									// Matches are copied to a list first so the collection is not
									// modified while Where enumerates it.
									var expressionsToRemove = new System.Collections.Generic.List<ConversionExpression>();
									expressionsToRemove.AddRange(Model.ConversionExpressions.Where(n => n.ExpressionType == ConversionExpressionType.ChangeDataType));
									foreach (var exp in expressionsToRemove)
									{
										Model.ConversionExpressions.Remove(exp);
									}
									// Add the updated expression with the existing settings of the current changed data type expression replaced.
									Model.ConversionExpressions.Insert(0, conversionExpression.AssignSettings(objArgs));
								});
							});
						}
					}
					catch (Elteno.Dxp.Framework.ApplicationModel.CanceledException) { updatePreviewRegardlessAfter = true; }
					if (updatePreviewRegardlessAfter)
					{
						var updatedSettings1 = GetSettings(Model);
						Update("Elteno.Controls.ChangeDataTypeSettingsControl.update({0});", JsonSerializer.Serialize(updatedSettings1));
					}
					break;
				case "ResizePreview":
					previewTable.Size = new Size(objArgs.GetInt("width", 0), objArgs.GetInt("height", 0));
					// Unlike GetPreview, this only resizes and lets the grid update itself,
					// without resending its content.
					previewTable.Update();
					break;
				default:
					base.InvokeModifyImpl(method, args);
					break;
			}
		}

		/// <summary>
		/// Sends the new Size to the client panel as JSON with width and height.
		/// </summary>
		protected override void OnResize()
		{
			base.OnResize();
			var bundle = new JsonBundle();
			bundle["width"] = Size.Width;
			bundle["height"] = Size.Height;

			var sb = new StringBuilder();
			sb.AppendFormat("Elteno.Controls.ChangeDataTypeSettingsControl.handleResize('{0}', {1});", Id, bundle.ToJson());
			Update(sb.ToString());
		}

		protected override string GetContentCore(DataColumn snapshotNode)
		{
			// An empty placeholder element carrying this view's Id, filled in by the client
			// script.
			return Localization.FormatInvariant("<div id=\"{0}\" class=\"sf-element-dialog sf-ChangeDataTypeSettings\" style=\"height:100%\" />", Id);
		}

		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, DataColumn snapshotNode)
		{
			base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
			// initInPlace receives the settings together with the current width and height.
			var content = GetSettings(snapshotNode);

			content["width"] = Size.Width;
			content["height"] = Size.Height;

			scriptBuilder.AppendFormat("Elteno.Controls.ChangeDataTypeSettingsControl.initInPlace('{0}', {1});", Id, content.ToJson());
		}

		/// <summary>
		/// Left empty, so updates reach the client only through the explicit Update calls in this
		/// class and the grid's Updated event.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming)
		{ }

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
				previewTable.Dispose();
		}

		/// <summary>
		/// Column and table ids are sent as strings; uiData and conversionSettings are added only
		/// when the column has a change-data-type expression.
		/// </summary>
		static JsonBundle GetSettings(DataColumn column)
		{
			var settings = new JsonBundle();
			settings["tableId"] = column.GetAncestor<DataTable>().Id.ToString();
			settings["columnId"] = column.Id.ToString();
			settings["columnName"] = column.Name;
			settings["dataTypes"] = DataOverviewUtils.GetDataTypesBundle(column.DataType, column.OriginalDataType, out var dataTypeIndex, out var originalDataTypeIndex);
			settings["dataTypeIndex"] = dataTypeIndex;
			settings["originalDataTypeIndex"] = originalDataTypeIndex;
			var conversionExpression = column.ConversionExpressions.FirstOrDefault(n => n.ExpressionType == ConversionExpressionType.ChangeDataType);

			if (conversionExpression != null)
			{
				settings["uiData"] = conversionExpression.GetUiData(column);
				settings["conversionSettings"] = conversionExpression.GetSettings(column);
			}
			return settings;
		}

		private void UpdatePreview()
		{
			if (!Model.IsAttached)
			{
				// Don't update; the model may not be available.
				return;
			}

			// Reads a fresh preview and hands it to the existing grid, keeping its registration
			// and Id.
			using (var previewReader = Model.GetPreviewReader(1000))
			{
				var cellMap = new ReaderPreviewTableCellMap(previewReader);

				previewTable.UpdateData(cellMap);
			}
		}
	}
}
