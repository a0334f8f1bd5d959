/*
 * Collects slide models and writes them out as a .pptx package. ExportToPptx copies a template
 * presentation into the stream, reopens it as an editable Open XML package and updates the
 * thumbnail. For each model slide it copies the template's last slide, adds the title and shapes,
 * and inserts the copy before the template. It then deletes the template and resets the package
 * properties with counts taken from the finished slides. Width and Height set the coordinate space
 * of the models; dividing the template's slide height by Height converts those coordinates to
 * slide units.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Internal;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;
using Shape = DocumentFormat.OpenXml.Presentation.Shape;

namespace Elteno.Dxp.Application.Export.PowerPoint
{
    /// <summary>
    /// A general class for generating Powerpoint documents (presentations)
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class PowerPointPresentationXml : IPowerPointPresentation
    {
        /// <summary>
        /// Callers fill this through Slides before exporting; each model slide becomes one output
        /// slide.
        /// </summary>
        private readonly PowerPointSlidesXml slides = new PowerPointSlidesXml();

        /// <summary>
        /// Initializes a new instance of the <see cref="PowerPointPresentationXml"/> class which has the specified width and height.
        /// </summary>
        /// <param name="width">The width of the presentation being generated.</param>
        /// <param name="height">The height of the presentation being generated.</param>
        public PowerPointPresentationXml(int width, int height)
        {
            Width = width;
            Height = height;
        }


        /// <summary>
        /// Gets the collection of slides in this presentation.
        /// </summary>
        /// <returns>The collection containing the slides in this presentation.</returns>
        public IPowerPointSlides Slides
        {
            get
            {
                return slides;
            }
        }

        public float Height { get; private set; }

        public float Width { get; private set; }

        /// <summary>
        /// Exports the powerpoint document to a powerpoint package in the provided export result.
        /// </summary>
        /// <param name="result">The result to export to.</param>
        /// <param name="layout">Sets the layout of the slides.</param>
        public void ExportToPptx(ExportResult result, PptLayoutFormat layout)
        {
            // Adds a single part with the PresentationML content type to the result and writes the
            // whole package into that part's stream.
            string partName = "presentation.pptx";
            var resultStream = result.AddPart(partName, new ContentType("application/vnd.openxmlformats-officedocument.presentationml.presentation"));
            using (Stream stream = resultStream.GetStream())
            {
                ExportToPptx(stream, layout);
            }
        }

        /// <summary>
        /// Walks only top-level shapes, their TextBody children, paragraphs, runs and text. Words
        /// are counted by splitting each text element on single spaces, so empty pieces count: "a
        /// b" gives 3 and "" gives 1. A word split across two runs is counted twice.
        /// </summary>
        private static void CalculateNumberOfWordsParagraphsAndSlides(PresentationDocument document, out int wordCount, out int paragraphCount, out int slideCount)
        {
            slideCount = 0;
            paragraphCount = 0;
            wordCount = 0;
            foreach (var slidePart in document.PresentationPart.SlideParts)
            {
                slideCount++;
                foreach (var openXmlElement in slidePart.Slide.CommonSlideData.ShapeTree)
                {
                    var shape = openXmlElement as Shape;
                    if (shape != null)
                    {                        
                        foreach (var xmlElement in shape)
                        {
                            var textBody = xmlElement as TextBody;
                            if (textBody != null)
                            {
                                foreach (var element in textBody)
                                {
                                    var paragraph = element as A.Paragraph;
                                    if (paragraph != null)
                                    {
                                        paragraphCount++;
                                        foreach (var openXmlElement1 in paragraph)
                                        {
                                            var run = openXmlElement1 as A.Run;
                                            if (run != null)
                                            {
                                                foreach (var textElement in run)
                                                {
                                                    var textObject = textElement as A.Text;
                                                    if (textObject != null)
                                                    {
                                                        wordCount += textObject.Text.Split(new[] { ' ' }).Length;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private static void SetPackageProperties(PresentationDocument document)
        {
            document.PackageProperties.Creator = string.Empty;
            document.PackageProperties.Title = string.Empty;
            document.PackageProperties.Revision = "1";
            // Formatted with the round-trip pattern and parsed back with RoundtripKind, so Created
            // and Modified get one identical value.
            string now = System.DateTime.Now.ToString("o", CultureInfo.InvariantCulture);
            document.PackageProperties.Created = XmlConvert.ToDateTime(now, XmlDateTimeSerializationMode.RoundtripKind);
            document.PackageProperties.Modified = XmlConvert.ToDateTime(now, XmlDateTimeSerializationMode.RoundtripKind);
            document.PackageProperties.LastModifiedBy = string.Empty;
            // The word, paragraph and slide counts are written only when the template contains an
            // extended properties part.
            var extendedPart = document.GetPartsOfType<ExtendedFilePropertiesPart>().FirstOrDefault();
            if (extendedPart != null)
            {
                extendedPart.Properties.TotalTime.Text = "0";
                int totalWordCount, numberOfParagraphs, numberOfSlides;
                // Counts come from the document as it is now, so this must run after the model
                // slides are inserted and the template slide is deleted.
                CalculateNumberOfWordsParagraphsAndSlides(document, out totalWordCount, out numberOfParagraphs, out numberOfSlides);
                extendedPart.Properties.Slides.Text = numberOfSlides.ToString(CultureInfo.InvariantCulture);
                extendedPart.Properties.Paragraphs.Text = numberOfParagraphs.ToString(CultureInfo.InvariantCulture);
                extendedPart.Properties.Words.Text = totalWordCount.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Leaves the template thumbnail unchanged if there is no thumbnail part, no slide, or no
        /// picture on the first slide; otherwise it feeds the bytes of the first picture's file
        /// from disk.
        /// </summary>
        private void UpdateThumbnail(PresentationDocument presentationDocument)
        {
            var thumbnailPart = presentationDocument.GetPartsOfType<ThumbnailPart>().FirstOrDefault();
            PowerPointSlideXml firstSlide = slides.FirstOrDefault();

            if (thumbnailPart == null || firstSlide == null)
            {
                return;
            }

            var firstPicture = firstSlide.Shapes.OfType<PowerPointSlideShapesXml.Picture>().FirstOrDefault();
            if (firstPicture != null)
            {
                string fileName = firstPicture.FileName;

                using (var fs = new FileStream(fileName, FileMode.Open))
                {
                    thumbnailPart.FeedData(fs);
                }
            }
        }

        /// <summary>
        /// Exports the powerpoint document to a powerpoint package written to the provided stream.
        /// </summary>
        /// <param name="stream">The stream to export to.</param>
        /// <param name="layout">Sets the slide layout</param>
        public void ExportToPptx(Stream stream, PptLayoutFormat layout)
        {
            // Only WideScreen_16_9 selects the widescreen template; every other layout value uses
            // the standard one.
            if (layout == PptLayoutFormat.WideScreen_16_9)
            {
                // The template bytes are written at the stream's current position, and the same
                // stream is then reopened as an editable package, so it has to be writable as well
                // as readable and seekable.
                stream.Write(Resources.TemplateWidescreenPresentation, 0, Resources.TemplateWidescreenPresentation.Length);
            }
            else
            {
                stream.Write(Resources.TemplatePresentation, 0, Resources.TemplatePresentation.Length);
            }

            using (var presentationDocument = PresentationDocument.Open(stream, true))
            {
                PresentationPart presentationPart = presentationDocument.PresentationPart;
                // The template's last slide is the prototype for every output slide and is removed
                // at the end.
                SlidePart templateSlidePart = presentationPart.SlideParts.Last();
               
                UpdateThumbnail(presentationDocument);
                // The slide height Cy is in EMUs; for example a 6858000 EMU high template and a
                // Height of 540 give 12700 EMU per export unit.
                double pptPointsPerExportPixel = (int)presentationPart.Presentation.SlideSize.Cy / Height;
                // Shape ids keep counting up across all slides, so every id in the presentation is
                // unique; a title, when present, takes its slide's first id.
                uint shapeId = 1;

                foreach (PowerPointSlideXml slide in slides)
                {
                    var slidePart = templateSlidePart.Clone();

                    if (slide.Shapes.Title.Exists)
                    {
                        slidePart.AddTitle(slide.Shapes.Title, pptPointsPerExportPixel, layout, shapeId++);
                    }

                    foreach (IPowerPointSlideShape shape in slide.Shapes)
                    {
                        slidePart.AddShape(shape, pptPointsPerExportPixel, shapeId++);
                    }
                    // Inserting each slide before the template keeps the models' order and leaves
                    // the template in last place for the deletion below.
                    presentationPart.InsertBefore(slidePart, templateSlidePart);
                }
                presentationPart.DeleteSlide(templateSlidePart);
                SetPackageProperties(presentationDocument);
            }
        }
    }
}
