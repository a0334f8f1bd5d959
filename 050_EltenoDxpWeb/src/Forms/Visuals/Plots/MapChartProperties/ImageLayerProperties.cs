/*
 * Serves the property panel for an image map layer. CreateSettingsCore writes the layer's
 * projection choices, image name, flags, extent bounds and pending dialog flags into a JSON
 * bundle, and ApplyActionCore routes named callbacks back onto the layer. An uploaded image goes
 * through ApplyImageFile, which checks and loads it inside one transaction and records whether a
 * projection prompt or an out-of-memory or overflow message is pending. Those flags live in
 * fields, so the next settings bundle carries them to the client. Extent edits and resets both end
 * in UpdateExtentSettings, and any identifier not handled here falls through to
 * LayerPropertiesBase.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;
using ImageLayer = Elteno.Dxp.Application.Visuals.Maps.ImageLayer;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots.MapChartProperties
{
	[DoNotUseOutsideAssembly]
	internal sealed class ImageLayerProperties : LayerPropertiesBase<ImageLayer>
	{
		/// <summary>
		/// Layer given to the constructor; every read and write in this class goes through it,
		/// except the Projection callback, which uses Content.
		/// </summary>
		private readonly ImageLayer imageLayer;
		/// <summary>
		/// Raised when an uploaded file lets the layer drop its projection, and sent as ShowDialog.
		/// It is lowered by a DialogResult callback or by a failed load.
		/// </summary>
		private bool showDialog;
		/// <summary>
		/// Set by ApplyImageFile when loading threw the matching exception. It is cleared at the
		/// start of the next load attempt.
		/// </summary>
		private bool showDialogOutOfMemoryException;
		private bool showDialogOverflowException;
		/// <summary>
		/// Name of the last upload that could be fetched, kept even when loading it fails; null
		/// until the first upload.
		/// </summary>
		private string fileName;

		public ImageLayerProperties(ImageLayer layer)
			: base(layer)
		{
			imageLayer = layer;

			// Settings are rebuilt when the projection, original file name or extent changes; the
			// base adds triggers for title and transparency.
			var projectionTrigger = Trigger.CreatePropertyTrigger(layer, MapChartLayer.PropertyNames.Projection);
			var fileNameTrigger = Trigger.CreatePropertyTrigger(layer, ImageLayer.PropertyNames.OriginalFileName);
			var extentTrigger = Trigger.CreatePropertyTrigger(layer, MapChartLayer.PropertyNames.Extent);

			AddEventHandler(HandleUpdates, projectionTrigger, fileNameTrigger, extentTrigger);
		}

		/// <inheritdoc/>
		internal override string TypeIdName => MapChartLayerTypeIdentifiers.ImageLayer.Name;

		/// <inheritdoc/>
		protected override void CreateSettingsCore(JsonBundle bundle)
		{
			// Label of the layer's projection: the none-CRS resource text for Projection.None,
			// otherwise the service's display name, or null when it returns nothing.
			var currentProjection = imageLayer.Projection == Projection.None ? Elteno.Dxp.Application.Properties.Resources.NoneCrsString : ProjectionService.GetDisplayName(imageLayer.Projection, null)?.DisplayName;

			// Each saved projection becomes a menu item. The item whose display name equals
			// currentProjection is checked, so matching is by label, not by identifier.
			var projectionItems = imageLayer.SavedProjections.Select(p => new JsonBundle
															  {
																  ["text"] = p.DisplayName,
																  ["value"] = p.Identifier,
																  ["enabled"] = true,
																  ["checked"] = p.DisplayName == currentProjection,
																  ["proj4"] = p.Proj4,
																  ["identifier"] = p.Identifier
															  }).ToList();

			bundle["Projection"] = new JsonBundle
								   {
									   ["items"] = projectionItems,
									   ["text"] = currentProjection,
								   };

			var sourceFile = string.Empty;
			// Prefers the stored image name; otherwise takes the text after the last backslash of
			// the original file name, so C:\maps\site.png gives site.png. A name with no
			// backslash, or one ending in a backslash, leaves ImageFile empty.
			if (!string.IsNullOrEmpty(imageLayer.ImageName))
			{
				sourceFile = imageLayer.ImageName;
			}
			else if (imageLayer.OriginalFileName != null)
			{
				Match match = Regex.Match(imageLayer.OriginalFileName, @".*\\([^\\]+$)");
				if (match.Success && match.Groups.Count == 2)
				{
					sourceFile = match.Groups[1].Value;
				}
			}

			bundle["ImageFile"] = sourceFile;
			bundle["IncludeInAutoZoom"] = imageLayer.IncludeInAutoZoom;
			bundle["IncludeInResetViewExtent"] = imageLayer.IncludeInResetViewExtent;
			bundle["PreserveSharpEdges"] = imageLayer.PreserveSharpEdges;
			// Bounds are sent as invariant-culture strings with up to 15 significant digits, so
			// 12.5 becomes "12.5" whatever the server locale.
			bundle["XLow"] = imageLayer.Extent.XRange.Low.ToString("G15", CultureInfo.InvariantCulture);
			bundle["XHigh"] = imageLayer.Extent.XRange.High.ToString("G15", CultureInfo.InvariantCulture);
			bundle["YLow"] = imageLayer.Extent.YRange.Low.ToString("G15", CultureInfo.InvariantCulture);
			bundle["YHigh"] = imageLayer.Extent.YRange.High.ToString("G15", CultureInfo.InvariantCulture);
			// Pending flags are copied as they stand; building settings never clears them.
			bundle["ShowDialog"] = showDialog;
			bundle["ShowDialogOutOfMemoryException"] = showDialogOutOfMemoryException;
			bundle["ShowDialogOverflowException"] = showDialogOverflowException;
			bundle["FileName"] = fileName;

			// Metafile extensions are offered only when the graphics factory reports metafile
			// support.
			string fileExtensions = ".png,.jpg,.jpeg,.tiff,.tif,.bmp,.gif";
			if (Elteno.Dxp.Drawing.GraphicsFactory.SupportsMetaFiles)
			{
				fileExtensions += ",.wmf,.emf";
			}

			bundle["SupportedFileFormatExtensions"] = fileExtensions;
			base.CreateSettingsCore(bundle);
		}

		/// <inheritdoc/>
		protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
		{
			// Flag callbacks parse with Convert.ToBoolean, so "true" or "False" are read in any
			// case and other text throws.
			if ("IncludeInAutoZoom".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				imageLayer.IncludeInAutoZoom = Convert.ToBoolean(arguments);
				return true;
			}

			if ("IncludeInResetViewExtent".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				imageLayer.IncludeInResetViewExtent = Convert.ToBoolean(arguments);
				return true;
			}

			if ("PreserveSharpEdges".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				imageLayer.PreserveSharpEdges = Convert.ToBoolean(arguments);
				return true;
			}

			if ("Projection".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				// Only the text before the first '-' is used as the identifier, so "X1 - Label"
				// gives "X1". If no saved projection matches, SetProjection receives null.
				var projectionIdentifier = arguments.Split('-')[0].Trim();
				ProjectionService.SetProjection(Content, Content.SavedProjections.FirstOrDefault(item => item.Identifier.EqualsOrdinal(projectionIdentifier)));
				return true;
			}

			if ("UpdateExtent".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				JsonBundle argumentsAsBundle = JsonBundle.Deserialize(arguments);
				double xLow, xHigh, yLow, yHigh;
				// An unparsable number ends the callback with no change, but it still reports the
				// callback as handled.
				try
				{
					xLow = Convert.ToDouble(argumentsAsBundle["XLow"], CultureInfo.InvariantCulture);
					xHigh = Convert.ToDouble(argumentsAsBundle["XHigh"], CultureInfo.InvariantCulture);
					yLow = Convert.ToDouble(argumentsAsBundle["YLow"], CultureInfo.InvariantCulture);
					yHigh = Convert.ToDouble(argumentsAsBundle["YHigh"], CultureInfo.InvariantCulture);
				}
				catch (FormatException)
				{
					return true;
				}

				// Values within 1.0E-4 of every current bound count as unchanged and skip the
				// update; for example, XLow 10.00005 against 10.0.
				if (Math.Abs(xLow - imageLayer.Extent.XRange.Low) < 1.0E-4
					&& Math.Abs(xHigh - imageLayer.Extent.XRange.High) < 1.0E-4
					&& Math.Abs(yLow - imageLayer.Extent.YRange.Low) < 1.0E-4
					&& Math.Abs(yHigh - imageLayer.Extent.YRange.High) < 1.0E-4)
				{
					return true;
				}

				UpdateExtentSettings(xLow, xHigh, yLow, yHigh);
				return true;
			}

			if ("Reset".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				var ranges = imageLayer.GetDefaultPositionRanges();
				JsonBundle argumentsAsBundle = JsonBundle.Deserialize(arguments);

				// The client's values are parsed leniently, and any that fail to parse become 0.
				double.TryParse(argumentsAsBundle["XLow"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture,
					out var xLow);
				double.TryParse(argumentsAsBundle["XHigh"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture,
					out var xHigh);
				double.TryParse(argumentsAsBundle["YLow"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture,
					out var yLow);
				double.TryParse(argumentsAsBundle["YHigh"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture,
					out var yHigh);

				// && binds tighter than ||, so nothing happens when the defaults do not hold
				// exactly two ranges (x, then y), or when all four client values already lie
				// within 1.0E-4 of them.
				if (ranges.Count != 2
					|| Math.Abs(xLow - ranges[0].Low) < 1.0E-4
					&& Math.Abs(xHigh - ranges[0].High) < 1.0E-4
					&& Math.Abs(yLow - ranges[1].Low) < 1.0E-4
					&& Math.Abs(yHigh - ranges[1].High) < 1.0E-4)
				{
					return true;
				}

				UpdateExtentSettings(ranges[0].Low, ranges[0].High, ranges[1].Low, ranges[1].High);
				return true;
			}

			if ("ImageFile".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				var argumentsAsBundle = JsonBundle.Deserialize(arguments);
				var fileUploadId = Convert.ToString(argumentsAsBundle["FileUploadId"]);
				// If the upload id is unknown or its file can't be fetched, file is null and the
				// callback ends with no state change.
				imageLayer.Context.GetService<IWebAnalysis>().UploadFileManager.TryGetUpload(fileUploadId, out var uploadFile);
				using (var file = uploadFile?.FetchUploadedFile())
				{
					if (file == null)
					{
						return true;
					}
					fileName = file.FileName;

					// showDialog is raised before loading so the projection prompt is offered,
					// then lowered again if the load fails; HandleUpdates then pushes the outcome.
					if (imageLayer.CanSetProjectionToNone(file))
					{
						showDialog = true;
					}

					if (!ApplyImageFile(file))
					{
						showDialog = false;
					}

					HandleUpdates();
				}
				return true;
			}

			if ("DialogResult".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				// A true answer sets every projection to None; either answer closes the prompt.
				if (Convert.ToBoolean(arguments))
				{
					imageLayer.SetAllProjectionsToNone();
				}

				showDialog = false;
				return true;
			}

			return base.ApplyActionCore(callbackIdentifier, arguments);
		}

		private void UpdateExtentSettings(double xLow, double xHigh, double yLow, double yHigh)
		{
			// The progress service comes from the containing map chart's context, not the layer's.
			var progressService = imageLayer.Context.GetAncestor<MapChart>().Context.GetService<ProgressService>();
			// Cancelling the progress operation ends the update quietly, and the callback still
			// reports handled.
			try
			{
				progressService.ExecuteWithProgress(Elteno.Dxp.Application.Properties.Resources.ImageLayerExtentSettingsProgressTitle, Elteno.Dxp.Application.Properties.Resources.ImageLayerProjectImageProgressTitle, () =>
					{
						imageLayer.Transactions.ExecuteTransaction(() =>
							{
								// The new extent keeps the layer's current projection. It is set
								// and followed by HandleUpdates within one transaction.
								imageLayer.SetExtent(GeographicExtent.Create(imageLayer.Projection, new Dxp.Data.Range(xLow, xHigh), new Dxp.Data.Range(yLow, yHigh)));
								HandleUpdates();
							});
					});
			}
			catch (CanceledException)
			{
				// ignored
			}
		}

		/// <summary>
		/// Returns true only when the file decodes as an image and the layer finished loading and
		/// configuring it.
		/// </summary>
		private bool ApplyImageFile(IUploadedFile file)
		{
			var loadSuccess = false;
			try
			{
			imageLayer.Transactions.ExecuteTransaction(() =>
					{
						// Both exception flags are reset at the start of each attempt, so an old
						// message does not outlive a later upload.
						showDialogOverflowException = false;
						showDialogOutOfMemoryException = false;
						{
							// The file is first opened only to test that it decodes; a null image
							// returns early with loadSuccess false and the layer untouched. A
							// second stream is opened for the real load because the first one is
							// disposed.
							using (Stream stream = file.OpenRead())
							{
								using (var image = Drawing.SfImage.FromStreamSafe(stream))
								{
									if (image == null)
									{
										return;
									}
								}
							}
							imageLayer.SetImageName(file.FileName);
							using (Stream stream = file.OpenRead())
							{
								imageLayer.Load(stream);
							}
							imageLayer.AutoConfigure();
							// After configuring the layer, the whole map chart resets its view
							// extent.
							imageLayer.Context.GetAncestor<MapChart>().ResetViewExtent();

							// Edit mode is cancelled when the layer's projection is not supported
							// while editing.
							if (imageLayer.EditMode && !imageLayer.IsProjectionSupportedForEditMode())
							{
								imageLayer.CancelEditMode();
							}
							loadSuccess = true;
						}
					});
			}
			catch (OutOfMemoryException)
			{
				// Out-of-memory and overflow failures become dialog flags instead of propagating,
				// and loadSuccess stays false.
				showDialogOutOfMemoryException = true;
			}
			catch (OverflowException)
			{
				showDialogOverflowException = true;
			}

			return loadSuccess;
		}
	}
}
