using System;
using System.IO;
using System.Linq;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using DrawingPowerPoint = DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Packaging;
using PptPackaging = DocumentFormat.OpenXml.Packaging;
using PptPresentation = DocumentFormat.OpenXml.Presentation;
using SfPpt = Elteno.Dxp.Application.Export.PowerPoint.PowerPointSlideShapesXml;

namespace Elteno.Dxp.Application.Export.PowerPoint
{    
    /// <summary>
    /// Extensions to help create PowerPoint slide presentation using OpenXml.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class PowerPointExportXmlExtensions
    {
        /// <summary>
        /// The title to show on the export is a text box at the top of the document. Following are the offsets.
        /// </summary>
        private const int TitleXOffsetFullScreen = 36; // pixels
        private const int TitleYOffsetFullScreen = 22; // pixels
        private const int TitleXOffsetWideScreen = 66; // pixels
        private const int TitleYOffsetWideScreen = 28; // pixels
        private const int TitleBoxWidthFullScreen = 650; // pixels
        private const int TitleBoxWidthWideScreen = 820; // pixels

        /// <summary>
        /// Clones the given existing slide part.
        /// </summary>
        /// <param name="sourceSlide">source slide part</param>
        /// <returns>clones slide part</returns>
        internal static PptPackaging.SlidePart Clone(this PptPackaging.SlidePart sourceSlide)
        {
            // Get the presentation part
            PptPackaging.PresentationPart presentationPart = sourceSlide.GetParentParts().OfType<PptPackaging.PresentationPart>().Single();

            // Get the slide that we need to clone
            var clonedSlide = (PptPresentation.Slide)sourceSlide.Slide.CloneNode(true);

            // Add a slide part in the presentation
            PptPackaging.SlidePart slidePart = presentationPart.AddNewPart<PptPackaging.SlidePart>();

            // Save the clone to the slide part
            clonedSlide.Save(slidePart);
            
            // Set reference to slide layout part that is referred from clonedSlide.
            slidePart.AddPart(sourceSlide.SlideLayoutPart);
            return slidePart;
        }

        /// <summary>
        /// Inserts the new slide before the given reference slide in the slide sequence.
        /// </summary>
        /// <param name="presentationPart">Presentation part containing the reference slide.</param>
        /// <param name="newSlidePart">New slide that needs to be inserted.</param>
        /// <param name="referenceSlidePart">Reference slide before which the new slide should be added.</param>
        internal static void InsertBefore(this PptPackaging.PresentationPart presentationPart, PptPackaging.SlidePart newSlidePart, PptPackaging.SlidePart referenceSlidePart)
        {
            var slideIdList = presentationPart.Presentation.SlideIdList;

            // Get ID of the reference part from the presentation part.
            var refSlideRefId = presentationPart.GetIdOfPart(referenceSlidePart);

            // Get reference slide ID
            var referenceSlide = slideIdList.ChildElements.Cast<PptPresentation.SlideId>().FirstOrDefault(x => x.RelationshipId.Value.Equals(refSlideRefId, StringComparison.OrdinalIgnoreCase));

            // Figure out maximum id for the new slide.
            var maxSlideId = slideIdList.ChildElements.Cast<PptPresentation.SlideId>().Max(x => x.Id.Value) + 1;

            // Create new slide Id
            var newSlideId = new PptPresentation.SlideId();

            // Insert slide before the reference slide.
            slideIdList.InsertBefore(newSlideId, referenceSlide);

            // Set parameters to slide.
            newSlideId.Id = maxSlideId;
            // The new slide part must already be a child of this presentation part, as Clone makes
            // it, or GetIdOfPart throws.
            newSlideId.RelationshipId = presentationPart.GetIdOfPart(newSlidePart);
        }

        /// <summary>
        /// Delete specified slide from the package, which deletes the slide id from the <see cref="DocumentFormat.OpenXml.Presentation.SlideIdList"/> , and any custom show referring to the given slide.
        /// </summary>
        /// <param name="presentationPart">PresentationPart containing the slide layout.</param>
        /// <param name="slideToDelete">Slide that should be deleted.</param>
        internal static void DeleteSlide(this PptPackaging.PresentationPart presentationPart, PptPackaging.SlidePart slideToDelete)
        {
            // Get the presentation from the part
            var presentation = presentationPart.Presentation;

            // Get the slide id list in the presentation
            var slideIdList = presentation.SlideIdList;

            // Get ID of the reference part.
            var refSlideRefId = presentationPart.GetIdOfPart(slideToDelete);

            // Get the slide id
            var slideId = slideIdList.ChildElements.Cast<PptPresentation.SlideId>().FirstOrDefault(x => x.RelationshipId.Value.Equals(refSlideRefId, StringComparison.OrdinalIgnoreCase));
            // A slide that is not listed in the id list is left alone, and its part is not
            // deleted.
            if (slideId == null)
            {
                return;
            }

            // The relationship id is read before the id element is detached. It is still needed to
            // clean up custom shows and to find the part.
            string slideRelationShipId = slideId.RelationshipId;

            // Remove the slide id
            slideIdList.RemoveChild(slideId);

            // Removing any referencing custom show id
            if (presentation.CustomShowList != null)
            {
                foreach (var customShow in presentation.CustomShowList.Elements<PptPresentation.CustomShow>())
                {
                    if (customShow.SlideList != null)
                    {
                        // Matching entries are collected first and removed after the loop, because
                        // removing children while enumerating Elements would change the sequence
                        // being walked.
                        var deleteSlideIdList = new System.Collections.Generic.LinkedList<PptPresentation.SlideListEntry>();
                        foreach (var slideListEntry in customShow.SlideList.Elements())
                        {
                            var entry = (PptPresentation.SlideListEntry)slideListEntry;
                            // Custom show entries are compared with the captured relationship id
                            // using case-sensitive equality, unlike the case-insensitive id list
                            // lookup above.
                            if (entry.Id != null && (string)entry.Id == slideRelationShipId)
                            {
                                deleteSlideIdList.AddLast(entry);
                            }
                        }

                        foreach (var slide in deleteSlideIdList)
                        {
                            customShow.SlideList.RemoveChild(slide);
                        }
                    }
                }
            }

            // Get the slide part that is referred to by this slide id
            var slidePart = presentationPart.GetPartById(slideRelationShipId) as PptPackaging.SlidePart;

            // Delete the slide part
            presentationPart.DeletePart(slidePart);
        }

        /// <summary>
        /// Add textbox as title on the slide
        /// </summary>
        /// <param name="slidePart">Current slide on which title should be added.</param>
        /// <param name="title">Title to be added.</param>
        /// <param name="emuPerPixel">EMU to pixel conversion factor.</param>
        /// <param name="layout">Layout of the slides, i.e. Full screen or Widescreen</param>
        /// <param name="id">Id of the title shape</param>
        internal static void AddTitle(this PptPackaging.SlidePart slidePart, IPowerPointSlideTitle title, double emuPerPixel, PptLayoutFormat layout, uint id)
        {
            var shape = new PptPresentation.Shape();

            var nonVisualShapeProperties = new PptPresentation.NonVisualShapeProperties();
            // The shape name is derived from the caller's id, so ids given for one slide should
            // differ to keep names and ids distinct.
            var nonVisualDrawingProperties = new PptPresentation.NonVisualDrawingProperties { Id = id, Name = string.Format(System.Globalization.CultureInfo.InvariantCulture, "TextBox {0}", id) };
            var nonVisualShapeDrawingProperties = new PptPresentation.NonVisualShapeDrawingProperties();
            var shapeLocks = new DrawingPowerPoint.ShapeLocks { NoGrouping = true };
            nonVisualShapeDrawingProperties.Append(shapeLocks);
            var applicationNonVisualDrawingProperties = new PptPresentation.ApplicationNonVisualDrawingProperties();
            // The shape is marked as the title placeholder, so formatting not set here comes from
            // the slide layout's title.
            var placeholderShape = new PptPresentation.PlaceholderShape { Type = PptPresentation.PlaceholderValues.Title };
            applicationNonVisualDrawingProperties.Append(placeholderShape);

            nonVisualShapeProperties.Append(nonVisualDrawingProperties);
            nonVisualShapeProperties.Append(nonVisualShapeDrawingProperties);
            nonVisualShapeProperties.Append(applicationNonVisualDrawingProperties);

            var shapeProperties = new PptPresentation.ShapeProperties();
            var transform2D = new DrawingPowerPoint.Transform2D();
            // Position depends only on the layout. Any layout other than FullScreen_4_3 gets the
            // widescreen values. For example, with 9525 EMU per pixel the widescreen x offset of
            // 66 pixels becomes 628650 EMU.
            var offset = new DrawingPowerPoint.Offset { X = layout == PptLayoutFormat.FullScreen_4_3 ? ConvertPixelToEmu(TitleXOffsetFullScreen, emuPerPixel) : ConvertPixelToEmu(TitleXOffsetWideScreen, emuPerPixel), Y = layout == PptLayoutFormat.FullScreen_4_3 ? ConvertPixelToEmu(TitleYOffsetFullScreen, emuPerPixel) : ConvertPixelToEmu(TitleYOffsetWideScreen, emuPerPixel) };
            // Width comes from the layout constants, but height comes from the title itself.
            var extents = new DrawingPowerPoint.Extents { Cx = layout == PptLayoutFormat.FullScreen_4_3 ? ConvertPixelToEmu(TitleBoxWidthFullScreen, emuPerPixel) : ConvertPixelToEmu(TitleBoxWidthWideScreen, emuPerPixel), Cy = ConvertPixelToEmu(title.Height, emuPerPixel) };
            transform2D.Append(offset);
            transform2D.Append(extents);
            shapeProperties.Append(transform2D);

            var textBody = new PptPresentation.TextBody();
            var bodyProperties = new DrawingPowerPoint.BodyProperties();
            var listStyle = new DrawingPowerPoint.ListStyle();
            var paragraphProperties = new DrawingPowerPoint.ParagraphProperties() { Alignment = DrawingPowerPoint.TextAlignmentTypeValues.Center };
            var paragraph = new DrawingPowerPoint.Paragraph();
            var titleRun = new DrawingPowerPoint.Run();
            // DrawingML font sizes are in hundredths of a point, so 18.5 pt becomes 1850. The cast
            // truncates finer fractions, so 10.257 pt becomes 1025.
            var titleRunProperties = new DrawingPowerPoint.RunProperties { Language = System.Globalization.CultureInfo.CurrentCulture.Name, FontSize = (int)(title.FontSize * 100), Bold = title.FontBold, Dirty = false };
            var latinFont = new DrawingPowerPoint.LatinFont { Typeface = title.FontName };
            titleRunProperties.Append(latinFont);
            var titleText = new DrawingPowerPoint.Text();
            titleText.Text = title.Text;
            titleRun.Append(titleRunProperties);
            titleRun.Append(titleText);
            var endParagraphRunProperties = new DrawingPowerPoint.EndParagraphRunProperties { Language = System.Globalization.CultureInfo.CurrentCulture.Name, Dirty = false };
            paragraph.Append(paragraphProperties);
            paragraph.Append(titleRun);
            paragraph.Append(endParagraphRunProperties);

            textBody.Append(bodyProperties);
            textBody.Append(listStyle);
            textBody.Append(paragraph);

            shape.Append(nonVisualShapeProperties);
            shape.Append(shapeProperties);
            shape.Append(textBody);

            slidePart.Slide.CommonSlideData.ShapeTree.Append(shape);
        }

        /// <summary>
        /// Adds a shape to the slide.
        /// </summary>
        /// <param name="slidePart">Current slide on which shape should be added.</param>
        /// <param name="slideShape">Shape to be added.</param>
        /// <param name="emuPerPixel">EMU to pixel conversion factor.</param>
        /// <param name="id">Id of the shape</param>
        internal static void AddShape(this PptPackaging.SlidePart slidePart, IPowerPointSlideShape slideShape, double emuPerPixel, uint id)
        {
            // The text box with a title is checked first, and at most one of the two text box
            // forms is added for a shape.
            if (slideShape is SfPpt.TextBoxWithTitle textBoxWithTitle)
            {
                AddTextBoxWithATitleShape(slidePart, textBoxWithTitle, emuPerPixel, id);
            }
            else if (slideShape is SfPpt.TextBox textBox)
            {
                AddTextBoxShape(slidePart, textBox, emuPerPixel, id);
            }

            // Pictures are tested separately and take no id. A shape that matches none of these
            // types adds nothing.
            if (slideShape is SfPpt.Picture picture)
            {
                AddPictureShape(slidePart, picture, emuPerPixel);
            }
        }

        /// <summary>
        /// Adds a picture to the slide.
        /// </summary>
        /// <param name="slidePart">Current slide on which picture should be added.</param>
        /// <param name="picture">Picture to be added.</param>
        /// <param name="emuPerPixel">EMU to pixel conversion factor.</param>
        private static void AddPictureShape(PptPackaging.SlidePart slidePart, SfPpt.Picture picture, double emuPerPixel)
        {
            // the template file has rId2 so use this for the first picture.
            PptPresentation.Picture slidePicture;
            // The template slide's first picture is reused as is while its blip still points at
            // rId2. Any later picture clones that first picture and appends the copy. The slide
            // must already hold at least one picture and one blip, or First throws.
            if (slidePart.Slide.Descendants<DrawingPowerPoint.Blip>().First().Embed.ToString().EqualsOrdinal("rId2"))
            {
                // Don't need to clone.
                slidePicture = slidePart.Slide.Descendants<PptPresentation.Picture>().First();
            }
            else
            {
                // The clone copies the first picture's size, offset and blip reference, and all
                // three are overwritten below, so the copy only supplies the element structure.
                slidePicture = (PptPresentation.Picture)(slidePart.Slide.Descendants<PptPresentation.Picture>().First()).Clone();
                slidePart.Slide.CommonSlideData.ShapeTree.AppendChild(slidePicture);
            }

            // Resize the picture
            var shapeTransform = slidePicture.ShapeProperties.Transform2D.Extents;
            shapeTransform.Cx = ConvertPixelToEmu(picture.Bounds.Width, emuPerPixel);
            shapeTransform.Cy = ConvertPixelToEmu(picture.Bounds.Height, emuPerPixel);

            // Set picture at a given offset
            var shapeOffset = slidePicture.ShapeProperties.Transform2D.Offset;
            shapeOffset.X = ConvertPixelToEmu(picture.Bounds.X, emuPerPixel);
            shapeOffset.Y = ConvertPixelToEmu(picture.Bounds.Y, emuPerPixel);

            // Add the image part.
            var imagePart = slidePart.AddImagePart(GetImagePartType(picture.ImageFormat));

            // Get the stream for the file.
            using (FileStream stream = new FileStream(picture.FileName, FileMode.Open))
            {
                // Feed the data from image file it to the image part.
                imagePart.FeedData(stream);
            }

            // Once the image part is created, no need to store the image on file system. Just delete it.
            InternalIOUtilities.TryDeleteFile(picture.FileName);

            // Set the picture's image part id relation.
            string rId = slidePart.GetIdOfPart(imagePart);
            // The picture filled here is always the last blip in document order. That is the
            // reused first picture when it is alone, or the clone just appended to the end of the
            // shape tree. Placing the clone anywhere else would point a different picture at the
            // new image.
            var lastBlip = slidePart.Slide.Descendants<DrawingPowerPoint.Blip>().Last();
            if (lastBlip != null)
            {
                lastBlip.Embed = rId;
            }
        }

        /// <summary>
        /// Adds a textbox with a title to the slide.
        /// </summary>
        /// <param name="slidePart">Current slide on which textbox should be added.</param>
        /// <param name="textBoxWithTitle">TextBox with title to be added.</param>
        /// <param name="emuPerPixel">EMU to pixel conversion factor.</param>
        /// <param name="id">Id of the shape</param>
        private static void AddTextBoxWithATitleShape(PptPackaging.SlidePart slidePart, SfPpt.TextBoxWithTitle textBoxWithTitle, double emuPerPixel, uint id)
        {
            var shape = new PptPresentation.Shape();

            var nonVisualShapeProperties = new PptPresentation.NonVisualShapeProperties();
            var nonVisualDrawingProperties = new PptPresentation.NonVisualDrawingProperties { Id = id, Name = string.Format(System.Globalization.CultureInfo.InvariantCulture, "TextBox {0}", id) };
            var nonVisualShapeDrawingProperties = new PptPresentation.NonVisualShapeDrawingProperties { TextBox = true };
            var applicationNonVisualDrawingProperties = new PptPresentation.ApplicationNonVisualDrawingProperties();

            nonVisualShapeProperties.Append(nonVisualDrawingProperties);
            nonVisualShapeProperties.Append(nonVisualShapeDrawingProperties);
            nonVisualShapeProperties.Append(applicationNonVisualDrawingProperties);


            var shapeProperties = new PptPresentation.ShapeProperties();
            var transform2D = new DrawingPowerPoint.Transform2D();
            var offset = new DrawingPowerPoint.Offset { X = ConvertPixelToEmu(textBoxWithTitle.Bounds.X, emuPerPixel), Y = ConvertPixelToEmu(textBoxWithTitle.Bounds.Y, emuPerPixel) };
            var extents = new DrawingPowerPoint.Extents { Cx = ConvertPixelToEmu(textBoxWithTitle.Bounds.Width, emuPerPixel), Cy = ConvertPixelToEmu(textBoxWithTitle.Bounds.Height, emuPerPixel) };
            transform2D.Append(offset);
            transform2D.Append(extents);
            var presetGeometry = new DrawingPowerPoint.PresetGeometry { Preset = DrawingPowerPoint.ShapeTypeValues.Rectangle };
            var adjustValueList = new DrawingPowerPoint.AdjustValueList();
            presetGeometry.Append(adjustValueList);
            var noFill = new DrawingPowerPoint.NoFill();

            shapeProperties.Append(transform2D);
            shapeProperties.Append(presetGeometry);
            shapeProperties.Append(noFill);

            var textBody = new PptPresentation.TextBody();
            var bodyProperties = new DrawingPowerPoint.BodyProperties { Vertical = DrawingPowerPoint.TextVerticalValues.Horizontal, RightToLeftColumns = false };
            // ShapeAutoFit lets the box grow to fit its text, so the height from Bounds is only a
            // starting size.
            var shapeAutoFit = new DrawingPowerPoint.ShapeAutoFit();
            bodyProperties.Append(shapeAutoFit);
            var listStyle = new DrawingPowerPoint.ListStyle();
            var titleParagraph = new DrawingPowerPoint.Paragraph();

            // Run Title
            var titleRun = new DrawingPowerPoint.Run();
            // The heading run is always bold and uses the body font name, but with its own size.
            var titleRunProperties = new DrawingPowerPoint.RunProperties { Language = System.Globalization.CultureInfo.CurrentCulture.Name, FontSize = (int)(textBoxWithTitle.TitleFontSize * 100), Bold = true, Dirty = false };
            titleRunProperties.SetAttribute(new DocumentFormat.OpenXml.OpenXmlAttribute(string.Empty, "smtClean", string.Empty, "0"));
            var titleLatinFont = new DrawingPowerPoint.LatinFont { Typeface = textBoxWithTitle.FontName };
            titleRunProperties.Append(titleLatinFont);
            var titleText = new DrawingPowerPoint.Text();
            titleText.Text = textBoxWithTitle.Title;
            titleRun.Append(titleRunProperties);
            titleRun.Append(titleText);
            titleParagraph.Append(titleRun);

            var textParagraph = new DrawingPowerPoint.Paragraph();

            // Run Text
            var textRun = new DrawingPowerPoint.Run();
            var textRunProperties = new DrawingPowerPoint.RunProperties { Language = System.Globalization.CultureInfo.CurrentCulture.Name, FontSize = (int)(textBoxWithTitle.FontSize * 100), Dirty = false };
            textRunProperties.SetAttribute(new DocumentFormat.OpenXml.OpenXmlAttribute(string.Empty, "smtClean", string.Empty, "0"));
            var textLatinFont = new DrawingPowerPoint.LatinFont { Typeface = textBoxWithTitle.FontName };
            textRunProperties.Append(textLatinFont);
            var textText = new DrawingPowerPoint.Text();
            textText.Text = textBoxWithTitle.Text;
            textRun.Append(textRunProperties);
            textRun.Append(textText);

            // The end-of-paragraph properties repeat the body font and size, so text typed after
            // the run keeps the same look.
            var endParagraphRunProperties = new DrawingPowerPoint.EndParagraphRunProperties { Language = System.Globalization.CultureInfo.CurrentCulture.Name, FontSize = (int)(textBoxWithTitle.FontSize * 100), Dirty = false };
            var endParagraphLatinFont = new DrawingPowerPoint.LatinFont { Typeface = textBoxWithTitle.FontName };
            endParagraphRunProperties.Append(endParagraphLatinFont);

            textParagraph.Append(textRun);
            textParagraph.Append(endParagraphRunProperties);

            textBody.Append(bodyProperties);
            textBody.Append(listStyle);
            // Heading and text are separate paragraphs, so the text always starts on a new line
            // below the heading.
            textBody.Append(titleParagraph);
            textBody.Append(textParagraph);

            shape.Append(nonVisualShapeProperties);
            shape.Append(shapeProperties);
            shape.Append(textBody);

            slidePart.Slide.CommonSlideData.ShapeTree.Append(shape);
        }

        /// <summary>
        /// Adds a textbox to the slide.
        /// </summary>
        /// <param name="slidePart">Current slide on which textbox should be added.</param>
        /// <param name="textBox">TextBox to be added.</param>
        /// <param name="emuPerPixel">EMU to pixel conversion factor.</param>
        /// <param name="id">Id of the shape</param>
        private static void AddTextBoxShape(PptPackaging.SlidePart slidePart, SfPpt.TextBox textBox, double emuPerPixel, uint id)
        {
            var shape = new PptPresentation.Shape();
            var nonVisualShapeProperties = new PptPresentation.NonVisualShapeProperties();
            var nonVisualDrawingProperties = new PptPresentation.NonVisualDrawingProperties { Id = id, Name = string.Format(System.Globalization.CultureInfo.InvariantCulture, "TextBox {0}", id) };
            var nonVisualShapeDrawingProperties = new PptPresentation.NonVisualShapeDrawingProperties { TextBox = true };
            var applicationNonVisualDrawingProperties = new PptPresentation.ApplicationNonVisualDrawingProperties();

            nonVisualShapeProperties.Append(nonVisualDrawingProperties);
            nonVisualShapeProperties.Append(nonVisualShapeDrawingProperties);
            nonVisualShapeProperties.Append(applicationNonVisualDrawingProperties);


            var shapeProperties = new PptPresentation.ShapeProperties();
            var transform2D = new DrawingPowerPoint.Transform2D();
            var offset = new DrawingPowerPoint.Offset { X = ConvertPixelToEmu(textBox.Bounds.X, emuPerPixel), Y = ConvertPixelToEmu(textBox.Bounds.Y, emuPerPixel) };
            var extents = new DrawingPowerPoint.Extents { Cx = ConvertPixelToEmu(textBox.Bounds.Width, emuPerPixel), Cy = ConvertPixelToEmu(textBox.Bounds.Height, emuPerPixel) };
            transform2D.Append(offset);
            transform2D.Append(extents);
            var presetGeometry = new DrawingPowerPoint.PresetGeometry { Preset = DrawingPowerPoint.ShapeTypeValues.Rectangle };
            var adjustValueList = new DrawingPowerPoint.AdjustValueList();
            presetGeometry.Append(adjustValueList);
            var noFill = new DrawingPowerPoint.NoFill();

            shapeProperties.Append(transform2D);
            shapeProperties.Append(presetGeometry);
            shapeProperties.Append(noFill);

            var textBody = new PptPresentation.TextBody();
            var bodyProperties = new DrawingPowerPoint.BodyProperties { Vertical = DrawingPowerPoint.TextVerticalValues.Horizontal, RightToLeftColumns = false };
            var shapeAutoFit = new DrawingPowerPoint.ShapeAutoFit();
            bodyProperties.Append(shapeAutoFit);
            var listStyle = new DrawingPowerPoint.ListStyle();
            var paragraph = new DrawingPowerPoint.Paragraph();

            var textRun = new DrawingPowerPoint.Run();
            var textRunProperties = new DrawingPowerPoint.RunProperties { Language = System.Globalization.CultureInfo.CurrentCulture.Name, FontSize = (int)(textBox.FontSize * 100) };
            textRunProperties.SetAttribute(new DocumentFormat.OpenXml.OpenXmlAttribute(string.Empty, "smtClean", string.Empty, "0"));
            var textLatinFont = new DrawingPowerPoint.LatinFont { Typeface = textBox.FontName };
            textRunProperties.Append(textLatinFont);
            var textText = new DrawingPowerPoint.Text();
            textText.Text = textBox.Text;
            textRun.Append(textRunProperties);
            textRun.Append(textText);

            // Same as the run above, so the paragraph end keeps the box's font and size.
            var endParagraphRunProperties = new DrawingPowerPoint.EndParagraphRunProperties { Language = System.Globalization.CultureInfo.CurrentCulture.Name, FontSize = (int)(textBox.FontSize * 100) };
            var endParagraphLatinFont = new DrawingPowerPoint.LatinFont { Typeface = textBox.FontName };
            endParagraphRunProperties.Append(endParagraphLatinFont);

            paragraph.Append(textRun);
            paragraph.Append(endParagraphRunProperties);

            textBody.Append(bodyProperties);
            textBody.Append(listStyle);
            textBody.Append(paragraph);

            shape.Append(nonVisualShapeProperties);
            shape.Append(shapeProperties);
            shape.Append(textBody);

            slidePart.Slide.CommonSlideData.ShapeTree.Append(shape);
        }

        /// <summary>
        /// Gets the documentFormat ImagePartType given the Elteno image format.
        /// </summary>
        /// <param name="format">Elteno image format</param>
        /// <returns>documentFormat OpenXml image part type</returns>
        private static PptPackaging.PartTypeInfo GetImagePartType(SfImageFormat format)
        {
            // Formats are matched by their Guid rather than by reference.
            if (format.Guid.Equals(SfImageFormat.Bmp.Guid))
            {
                return PptPackaging.ImagePartType.Bmp;
            }
            if (format.Guid.Equals(SfImageFormat.Emf.Guid))
            {
                return PptPackaging.ImagePartType.Emf;
            }
            if (format.Guid.Equals(SfImageFormat.Gif.Guid))
            {
                return PptPackaging.ImagePartType.Gif;
            }
            if (format.Guid.Equals(SfImageFormat.Icon.Guid))
            {
                return PptPackaging.ImagePartType.Icon;
            }
            if (format.Guid.Equals(SfImageFormat.Jpeg.Guid))
            {
                return PptPackaging.ImagePartType.Jpeg;
            }
            if (format.Guid.Equals(SfImageFormat.Png.Guid))
            {
                return PptPackaging.ImagePartType.Png;
            }
            if (format.Guid.Equals(SfImageFormat.Tiff.Guid))
            {
                return PptPackaging.ImagePartType.Tiff;
            }
            if (format.Guid.Equals(SfImageFormat.Wmf.Guid))
            {
                return PptPackaging.ImagePartType.Wmf;
            }
            // Any format not listed above ends the picture export with this exception.
            throw new ArgumentException("Unsupported image format specified.");
        }

        private static long ConvertPixelToEmu(float pixelsValue, double emuPerPixel)
        {
            // The value is rounded to the nearest EMU before the cast to long. 100.4 pixels at
            // 9525 EMU per pixel gives 956310. Negative pixel values give negative EMU.
            return (long)Math.Round(pixelsValue * emuPerPixel);
        }
    }
}
