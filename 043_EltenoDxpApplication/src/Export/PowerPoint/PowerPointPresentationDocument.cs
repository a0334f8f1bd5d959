/*
 * Opens an existing .pptx file with the Open XML SDK and reports how many slides it has, plus how
 * many pictures and shapes each slide holds. The document is opened in the constructor and stays
 * open until Dispose, so the slide wrappers and their counts can only be used while the owning
 * instance is still undisposed.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;

namespace Elteno.Dxp.Application.Export.PowerPoint {
    internal class PowerPointPresentationDocument : System.IDisposable {
        private readonly PresentationDocument presentationDocument;

        public PowerPointPresentationDocument(string filePath, bool isEditable) {
            // The file is opened immediately, editable or read-only as the flag says, and remains
            // open until Dispose.
            presentationDocument = PresentationDocument.Open(filePath, isEditable);
        }

        public int NumberOfSlides {
            get {
                return presentationDocument.PresentationPart.SlideParts.Count();
            }
        }

        #region IDisposable Members

        public void Dispose() {
            if (presentationDocument != null) {
                presentationDocument.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// The Select is lazy, so the sequence must be enumerated before the document is disposed.
        /// </summary>
        public IEnumerable<SlidePartWrapper> GetSlideParts() {
            return presentationDocument.PresentationPart.SlideParts.Select(slidePart => new SlidePartWrapper(slidePart));
        }

        internal class SlidePartWrapper {
            private readonly SlidePart slidePart;

            internal SlidePartWrapper(SlidePart slidePart) {
                this.slidePart = slidePart;
            }

            /// <summary>
            /// Counts only direct children of the shape tree; pictures nested inside group shapes
            /// are not included.
            /// </summary>
            public int NumberOfPictures {
                get {
                    return slidePart.Slide.CommonSlideData.ShapeTree.Count(
                        openXmlElement => openXmlElement is Picture);
                }
            }

            /// <summary>
            /// Counts only top-level Shape elements; pictures and nested shapes are excluded.
            /// </summary>
            public int NumberOfShapes {
                get {
                    return slidePart.Slide.CommonSlideData.ShapeTree.Count(
                        openXmlElement => openXmlElement is Shape);
                }
            }
        }
    }
}
