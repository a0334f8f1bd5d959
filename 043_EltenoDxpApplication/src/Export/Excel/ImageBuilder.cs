/*
 * Places a PNG picture into the worksheet for each visited cell that can hold an image, inside the
 * cell it belongs to. VisitCell creates one drawings part and links it to the worksheet the first
 * time such a cell arrives, then reuses it for every later image. For each picture,
 * GetImagesValues turns pixel sizes into EMUs and works out the offsets inside the cell from the
 * cell's alignment. AddImageToCell stores the PNG as an image part and appends a two-cell anchor.
 * Build does nothing, so all output is written while cells are visited.
 */
using System.IO;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Elteno.Dxp.Framework.Styles;
using TableCell = Elteno.Dxp.Application.Visuals.TableCell;

namespace Elteno.Dxp.Application.Export.Excel
{
	/// <summary>
	/// Requires a worksheet part that has no drawings part yet, because this builder adds and owns
	/// the only one.
	/// </summary>
	internal sealed class ImageBuilder : IExcelCellBuilder
	{
		private readonly WorksheetPart worksheetPart;
		
		/// <summary>
		/// Null until the first image-capable cell is visited; shared by every image on the sheet
		/// afterwards.
		/// </summary>
		private DrawingsPart drawingsPart;
		
		public ImageBuilder(WorksheetPart worksheetPart)
		{
			// Raises an InvalidOperationException if a drawings part already exists, since a
			// second one would not be the one the worksheet's Drawing element points to.
			worksheetPart.ValidateNoPartOfType<DrawingsPart>();
			this.worksheetPart = worksheetPart;
		}
		
		public void Build()
		{
		}
		
		public void VisitCell(TableCell cell, Row excelRow, int rowIndex, int columnIndex)
		{
			if (!cell.CanHaveImage)
			{
				return;
			}
			
			// The part is created here rather than in the constructor, so a sheet without image
			// cells gets no drawing part at all.
			if (drawingsPart == null)
			{
				drawingsPart = worksheetPart.AddNewPart<DrawingsPart>();
				// The worksheet reaches its drawing only through this Drawing element, which holds
				// the relationship id of the new part.
				this.worksheetPart.Worksheet.Append(new OpenXmlElement[] { new DocumentFormat.OpenXml.Spreadsheet.Drawing {
						Id = this.worksheetPart.GetIdOfPart(drawingsPart)
					} });
				drawingsPart.WorksheetDrawing = new WorksheetDrawing();
			}
			
			AddImageToCell(cell, drawingsPart, columnIndex, rowIndex);
		}
		
		private static void AddImageToCell(TableCell cell, DrawingsPart drawingsPart, int columnIndex, int rowIndex)
		{
			// The image is disposed when the block ends. A null image adds nothing, though the
			// drawings part may already exist by then.
			using (SfImage image = cell.GetImageInternal())
			{
				if (image != null)
				{
					// We need to cast the width and height into ints for the calculation to be done correctly.
					(int columnOffsetFrom, int rowOffsetFrom, int columnOffsetTo, int rowOffsetTo, long excelWidthInEmus, long excelHeightInEmus) = GetImagesValues(cell, image);
					
					using (MemoryStream memoryStream = image.ToMemoryStream(SfImageFormat.Png))
					{
						// The image part must belong to the drawings part, because the blip below
						// embeds it by its relationship id within that part.
						ImagePart imagePart = drawingsPart.AddImagePart(ImagePartType.Png);
						imagePart.FeedData(memoryStream);
						
						// Picks one more than the largest existing drawing Id, or 1 when there is
						// none. Traced: the first image gets 1, so Id 2 and name "Img-1". The
						// second sees max Id 2, gets 3, and is written as Id 4, "Img-3".
						uint imageIdInDocument = (uint)(drawingsPart.WorksheetDrawing.Descendants<DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualDrawingProperties>().Any()
							? drawingsPart.WorksheetDrawing.Descendants<DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualDrawingProperties>().Max(p => p.Id?.Value) + 1
							: 1);
						
						// Both markers use the same column and row, so the picture stays inside
						// this one cell, placed by the offsets.
						TwoCellAnchor twoCellAnchor = new TwoCellAnchor(
							new DocumentFormat.OpenXml.Drawing.Spreadsheet.FromMarker {
								ColumnId = new ColumnId(columnIndex.ToString()), RowId = new RowId(rowIndex.ToString()), ColumnOffset = new ColumnOffset(columnOffsetFrom.ToString()), RowOffset = new RowOffset(rowOffsetFrom.ToString())
							},
							new DocumentFormat.OpenXml.Drawing.Spreadsheet.ToMarker {
								ColumnId = new ColumnId(columnIndex.ToString()), RowId = new RowId(rowIndex.ToString()), ColumnOffset = new ColumnOffset(columnOffsetTo.ToString()), RowOffset = new RowOffset(rowOffsetTo.ToString())
							},
							new DocumentFormat.OpenXml.Drawing.Spreadsheet.Picture(
								new OpenXmlElement[] { new DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureProperties(
										new OpenXmlElement[] { new DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualDrawingProperties {
												Id = imageIdInDocument + 1, Name = "Img-" + imageIdInDocument
											}, new DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureDrawingProperties(
												new OpenXmlElement[] { new PictureLocks {
														// Locks the aspect ratio so resizing in the
														// spreadsheet keeps the picture's proportions.
														NoChangeAspect = true
													} })
										}
									), new DocumentFormat.OpenXml.Drawing.Spreadsheet.BlipFill(
										new OpenXmlElement[] { new Blip {
												Embed = drawingsPart.GetIdOfPart(imagePart), CompressionState = BlipCompressionValues.Print
											}, new Stretch(new OpenXmlElement[] { new DocumentFormat.OpenXml.Drawing.FillRectangle() })
										}
									), new DocumentFormat.OpenXml.Drawing.Spreadsheet.ShapeProperties(
										new OpenXmlElement[] { new Transform2D(
												new OpenXmlElement[] { new DocumentFormat.OpenXml.Drawing.Offset {
														X = 0L, Y = 0L
													}, new Extents {
														Cx = excelWidthInEmus, Cy = excelHeightInEmus
													}
												}
											) {
												// A vertical cell turns the picture by 270 degrees,
												// which is why GetImagesValues swaps its width and
												// height.
												Rotation = GetTextOrientation(cell)
											}, new PresetGeometry(new OpenXmlElement[] { new AdjustValueList() }) {
												Preset = ShapeTypeValues.Rectangle
											}
										}
									)
								}
							), new ClientData()
						);
						
						drawingsPart.WorksheetDrawing.Append(new OpenXmlElement[] { twoCellAnchor });
					}
				}
			}
		}
		
		private static (int columnOffsetFrom, int rowOffsetFrom, int columnOffsetTo, int rowOffsetTo, long excelImageWidthInEmus, long excelImageHeightInEmus) GetImagesValues(
			TableCell cell, SfImage image)
		{
			// 9525 EMUs make one pixel at 96 DPI, because there are 914400 EMUs per inch.
			const int PixelsToEmusRelation = 9525;
			// In a vertical cell the image's height is used as its width and the other way round,
			// so the offsets fit the rotated picture.
			long excelImageWidth = cell.TextOrientation == Textorientation.OrientationEnum.Vertical ? image.Height : image.Width;
			long excelImageHeight = cell.TextOrientation == Textorientation.OrientationEnum.Vertical ? image.Width : image.Height;
			long excelImageWidthInEmus = excelImageWidth * PixelsToEmusRelation;
			long excelImageHeightInEmus = excelImageHeight * PixelsToEmusRelation;
			int eltenoCellWidth = cell.Size.Width;
			int eltenoCellHeight = cell.Size.Height;
			
			ComputeRowOffset(
				cell.VerticalTextAlignmentInternal, eltenoCellHeight, (int)excelImageHeight, PixelsToEmusRelation, out int rowOffsetFrom, out int rowOffsetTo);
			ComputeColumnOffset(
				cell.HorizontalTextAlignment, PixelsToEmusRelation, eltenoCellWidth, (int)excelImageWidth, out int columnOffsetFrom, out int columnOffsetTo);
			
			return (columnOffsetFrom, rowOffsetFrom, columnOffsetTo, rowOffsetTo, excelImageWidthInEmus, excelImageHeightInEmus);
		}
		
		private static int GetTextOrientation(TableCell cell)
		{
			// Rotation is currently specified in 60000ths of a degree, so -90 is specified as rotation=-5400000, clockwise rotation of 180 degs is specified as
			// 10800000, or 270 degs as 16200000.
			return cell.TextOrientation == Textorientation.OrientationEnum.Vertical ? 16200000 : 0;
		}
		
		private static void ComputeRowOffset(
			VerticalTextAlign verticalTextAlign, int cellHeight, int imgHeight, int emusResolutionRelation, out int rowOffsetFrom, out int rowOffsetTo)
		{
			if (verticalTextAlign == VerticalTextAlign.Bottom)
			{
				// Bottom alignment puts the top edge one image height above the cell's bottom. For
				// a cell 50 px high and an image 20 px high, the offsets are 30*9525=285750 and
				// 46*9525=438150.
				rowOffsetFrom = (cellHeight - imgHeight) * emusResolutionRelation;
				rowOffsetTo = (cellHeight - 4) * emusResolutionRelation;
			}
			else if (verticalTextAlign == VerticalTextAlign.Top)
			{
				rowOffsetFrom = 4 * emusResolutionRelation;
				rowOffsetTo = imgHeight * emusResolutionRelation;
			}
			else
			{
				// Any alignment other than Top or Bottom centres the image. Integer division drops
				// half pixels, so a gap of 31 px gives an offset of 15.
				int verticalOffset = (cellHeight - imgHeight) / 2;
				rowOffsetFrom = verticalOffset * emusResolutionRelation;
				rowOffsetTo = (verticalOffset + imgHeight) * emusResolutionRelation;
			}
		}
		
		private static void ComputeColumnOffset(
			TextAlign horizontalTextAlign, int emusResolutionRelation, int cellWidth, int imgWidth, out int columnOffsetFrom, out int columnOffsetTo)
		{
			if (horizontalTextAlign == TextAlign.Left)
			{
				// Left alignment starts 4 px in, giving 38100 EMUs.
				columnOffsetFrom = 4 * emusResolutionRelation;
				columnOffsetTo = imgWidth * emusResolutionRelation;
			}
			else if (horizontalTextAlign == TextAlign.Right)
			{
				columnOffsetFrom = (cellWidth - imgWidth) * emusResolutionRelation;
				columnOffsetTo = (cellWidth - 4) * emusResolutionRelation;
			}
			else
			{
				// Centring a 40 px image in a 100 px cell gives an offset of 30, so the offsets
				// are 285750 and 666750 EMUs.
				int horizontalOffset = (cellWidth - imgWidth) / 2;
				columnOffsetFrom = horizontalOffset * emusResolutionRelation;
				columnOffsetTo = (horizontalOffset + imgWidth) * emusResolutionRelation;
			}
		}
	}
}
