/*
 * Provides two implementations of the slide, slide shape and slide title interfaces for PowerPoint
 * export. The COM-backed classes drive the PowerPoint object model through late-bound reflection
 * calls in PPComHelper; they cache title values locally and release the COM wrappers they obtain.
 * The Xml classes only record what is added: a slide list holds slides, each slide owns a shape
 * list, and each added picture or text box becomes a Shape subclass holding its arguments, which
 * is read back later by enumeration. The COM-backed objects need Dispose to release their COM
 * references, while the Xml objects hold only managed data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Export.PowerPoint {
    [DoNotUseOutsideAssembly]
    internal class PowerPointSlideShapes : IPowerPointSlideShapes, IDisposable {
        /// <summary>
        /// Late-bound Shapes collection of one slide; every call on it goes through PPComHelper.
        /// </summary>
        private object ppshapes;
        /// <summary>
        /// Title wrapper fetched on first use and reused after that.
        /// </summary>
        private PowerPointSlideTitle ppTitle;

        internal PowerPointSlideShapes(object shapes) {
            ppshapes = shapes;
        }

        public IPowerPointSlideTitle Title {
            get {
                // A failed fetch leaves ppTitle null and returns null, so the next read tries
                // PowerPoint again instead of caching the failure.
                if (ppTitle == null) {
                    try {
                        ppTitle = new PowerPointSlideTitle(PPComHelper.GetProperty(ppshapes, "Title"));
                    } catch (TargetInvocationException) {
                        ppTitle = null;
                        return null;
                    } catch (COMException) {
                        ppTitle = null;
                        return null;
                    }
                }

                return ppTitle;
            }
        }

        public IPowerPointSlideShape AddPicture(string fileName, SfImageFormat imageFormat, RectangleF bounds) {
            //Inserts an embedded image
            object[] addPictureParam = new object[7] { fileName, false, true, bounds.Left, bounds.Top, bounds.Width, bounds.Height };
            object ppshape = PPComHelper.InvokeMethod(ppshapes, "AddPicture", addPictureParam);

            //The image is already inserted to the presentation, so it is safe to delete it now
            InternalIOUtilities.TryDeleteFile(fileName);

            // By the time the shape is returned, the file at fileName has been removed, so callers
            // must pass a file they no longer need.
            return new PowerPointSlideShape(ppshape);
        }

        public IPowerPointSlideShape AddTextbox(string text, string fontname, float fontsize, RectangleF bounds, string title, float titlefontsize, bool bold) {
            //msoTextOrientationHorizontal = 1
            object[] addTextboxParam = new object[5] { 1, bounds.Left, bounds.Top, bounds.Width, bounds.Height };
            // The new shape's TextFrame.TextRange holds the text, and its Font receives the
            // settings below.
            object ppshape = PPComHelper.InvokeMethod(ppshapes, "AddTextbox", addTextboxParam);

            object textframe = PPComHelper.GetProperty(ppshape, "TextFrame");
            object textrange = PPComHelper.GetProperty(textframe, "TextRange");
            object font = PPComHelper.GetProperty(textrange, "Font");
            PPComHelper.SetProperty(font, "Name", fontname);
            // With a title, the range holds the title, a line break and the text, all at fontsize;
            // then characters 1 to title.Length get the title size and bold. For example, title
            // Sales and text Q1 give Sales, a newline and Q1, with only the five title characters
            // restyled.
            if (title.Length > 0) {
                PPComHelper.SetProperty(font, "Size", fontsize);
                PPComHelper.SetProperty(textrange, "Text", title + System.Environment.NewLine);
                object[] textParam = new object[1] { text };
                PPComHelper.InvokeMethod(textrange, "InsertAfter", textParam);
                // PowerPoint character positions start at 1, so Characters(1, title.Length) covers
                // exactly the title.
                object[] titleCharsParam = new object[2] { 1, title.Length };
                object titlefont = PPComHelper.GetProperty(PPComHelper.InvokeMethod(textrange, "Characters", titleCharsParam), "Font");
                PPComHelper.SetProperty(titlefont, "Size", titlefontsize);
                PPComHelper.SetProperty(titlefont, "Bold", bold);
            } else {
                // Without a title, the whole range is the text at fontsize, and Bold is never set.
                PPComHelper.SetProperty(font, "Size", fontsize);
                PPComHelper.SetProperty(textrange, "Text", text);
            }

            return new PowerPointSlideShape(ppshape);
        }

        public IPowerPointSlideShape AddTextbox(string text, string fontname, float fontsize, RectangleF bounds) {
            return new PowerPointSlideShape(AddTextbox(text, fontname, fontsize, bounds, string.Empty, fontsize, false));
        }

        public void Dispose() {
            if (ppshapes == null && ppTitle == null) {
                return;
            }

            // Only runtime-callable wrappers are released, so a non-COM object passed in is left
            // alone; the cached title releases its own COM object.
            if (ppshapes != null && ppshapes.GetType().IsCOMObject) {
                Marshal.ReleaseComObject(ppshapes);
            }

            if (ppTitle != null) {
                ppTitle.Dispose();
            }
        }

        /// <summary>
        /// Yields no shapes, so enumerating this COM-backed collection never visits the slide's
        /// shapes.
        /// </summary>
        public IEnumerator<IPowerPointSlideShape> GetEnumerator() {
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }

    [DoNotUseOutsideAssembly]
    internal class PowerPointSlideShapesXml : IPowerPointSlideShapes {
        /// <summary>
        /// Shapes kept in the order they were added, which is the order GetEnumerator returns them.
        /// </summary>
        private readonly List<PowerPointSlideShapesXml.Shape> shapes = new List<PowerPointSlideShapesXml.Shape>();
        /// <summary>
        /// One title per slide, created with it and returned on every Title read, so callers set
        /// its properties in place.
        /// </summary>
        private readonly PowerPointSlideTitleXml title = new PowerPointSlideTitleXml();

        public IPowerPointSlideTitle Title
        {
            get { return title; }
        }

        /// <summary>
        /// Nothing is drawn or read here; the file name, format and bounds are stored for whatever
        /// later walks the shapes.
        /// </summary>
        public IPowerPointSlideShape AddPicture(string fileName, SfImageFormat imageFormat, RectangleF bounds) {
            Shape picture = new Picture(fileName, imageFormat, bounds);
            shapes.Add(picture);
            return picture;
        }

        /// <summary>
        /// Recorded as TextBoxWithTitle so the titled form can be told apart by type; because it
        /// derives from TextBox, a check for TextBox also matches it.
        /// </summary>
        public IPowerPointSlideShape AddTextbox(string text, string fontname, float fontsize, RectangleF bounds, string textBoxTitle, float titlefontsize, bool bold) {
            Shape textBoxWithTitle = new TextBoxWithTitle(text, fontname, fontsize, bounds, textBoxTitle, titlefontsize, bold);
            shapes.Add(textBoxWithTitle);
            return textBoxWithTitle;
        }

        public IPowerPointSlideShape AddTextbox(string text, string fontname, float fontsize, RectangleF bounds) {
            Shape textBox = new TextBox(text, fontname, fontsize, bounds);
            shapes.Add(textBox);
            return textBox;
        }

        public IEnumerator<IPowerPointSlideShape> GetEnumerator() {
            return shapes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// Base of the recorded shapes; only the bounds are common to all of them, and they stay
        /// writable after creation.
        /// </summary>
        internal class Shape : IPowerPointSlideShape {
            public Shape(RectangleF bounds) {
                Bounds = bounds;
            }

            public RectangleF Bounds { get; set; }
        }

        internal class Picture : Shape {
            public Picture(string fileName, SfImageFormat imageFormat, RectangleF bounds)
                : base(bounds) {
                FileName = fileName;
                ImageFormat = imageFormat;
            }

            public string FileName { get; set; }

            public SfImageFormat ImageFormat { get; set; }
        }

        internal class TextBox : Shape {
            public TextBox(string text, string fontName, float fontSize, RectangleF bounds)
                : base(bounds) {
                Text = text;
                FontName = fontName;
                FontSize = fontSize;
            }

            public string Text { get; set; }

            public string FontName { get; set; }

            public float FontSize { get; set; }
        }

        internal class TextBoxWithTitle : TextBox {
            public TextBoxWithTitle(string text, string fontname, float fontsize, RectangleF bounds, string title, float titlefontsize, bool bold)
                : base(text, fontname, fontsize, bounds) {
                Title = title;
                TitleFontSize = titlefontsize;
                Bold = bold;
            }

            public string Title { get; set; }

            public float TitleFontSize { get; set; }

            public bool Bold { get; set; }
        }
    }

    [DoNotUseOutsideAssembly]
    internal class PowerPointSlidesXml : IPowerPointSlides, IEnumerable<PowerPointSlideXml> {
        private readonly List<PowerPointSlideXml> slides = new List<PowerPointSlideXml>();

        /// <summary>
        /// Each call appends a new empty slide with its own shape list and title; slides enumerate
        /// in creation order.
        /// </summary>
        public IPowerPointSlide AddSlide(PowerPointSlideLayout slideLayout) {
            PowerPointSlideXml newSlide = new PowerPointSlideXml();
            slides.Add(newSlide);
            return newSlide;
        }

        public IEnumerator<PowerPointSlideXml> GetEnumerator() {
            return slides.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }

    [DoNotUseOutsideAssembly]
    internal class PowerPointSlideTitle : IPowerPointSlideTitle, IDisposable {
        /// <summary>
        /// Late-bound title shape; the fields below keep the last values set, so the getters need
        /// no COM call.
        /// </summary>
        private object ppTitle;
        private float height;
        private string text;
        private string fontName;
        private float fontSize;
        private bool fontBold;

        internal PowerPointSlideTitle(object title) {
            ppTitle = title;
        }

        /// <summary>
        /// Plain stored flag; unlike the other properties, it is not sent to PowerPoint.
        /// </summary>
        public bool Exists { get; set; }

        /// <summary>
        /// Like the other properties, the getter returns the last value set here rather than
        /// PowerPoint's current value, and it is 0 before any set.
        /// </summary>
        public float Height {
            get { return height; }
            set {
                height = value;
                PPComHelper.SetProperty(ppTitle, "Height", value);
            }
        }

        public string Text {
            get { return text; }
            set {
                text = value;

                // The TextFrame and TextRange wrappers are fetched fresh on each set and released
                // right after, so no COM references build up between calls.
                object textframe = PPComHelper.GetProperty(ppTitle, "TextFrame");
                object textrange = PPComHelper.GetProperty(textframe, "TextRange");
                PPComHelper.SetProperty(textrange, "Text", value);

                if (textframe.GetType().IsCOMObject) {
                    Marshal.ReleaseComObject(textframe);
                }

                if (textrange.GetType().IsCOMObject) {
                    Marshal.ReleaseComObject(textrange);
                }
            }
        }

        public string FontName {
            get { return fontName; }
            set {
                fontName = value;

                object textframe = PPComHelper.GetProperty(ppTitle, "TextFrame");
                object textrange = PPComHelper.GetProperty(textframe, "TextRange");
                object font = PPComHelper.GetProperty(textrange, "Font");
                PPComHelper.SetProperty(font, "Name", value);

                if (textframe.GetType().IsCOMObject) {
                    Marshal.ReleaseComObject(textframe);
                }

                if (textrange.GetType().IsCOMObject) {
                    Marshal.ReleaseComObject(textrange);
                }

                if (font.GetType().IsCOMObject) {
                    Marshal.ReleaseComObject(font);
                }
            }
        }

        public float FontSize {
            get { return fontSize; }
            set {
                fontSize = value;

                object textframe = PPComHelper.GetProperty(ppTitle, "TextFrame");
                object textrange = PPComHelper.GetProperty(textframe, "TextRange");
                object font = PPComHelper.GetProperty(textrange, "Font");
                PPComHelper.SetProperty(font, "Size", value);

                if (textframe.GetType().IsCOMObject) {
                    Marshal.ReleaseComObject(textframe);
                }

                if (textrange.GetType().IsCOMObject) {
                    Marshal.ReleaseComObject(textrange);
                }

                if (font.GetType().IsCOMObject) {
                    Marshal.ReleaseComObject(font);
                }
            }
        }

        public bool FontBold {
            get { return fontBold; }
            set {
                fontBold = value;
                // Office tri-state values use -1 for true and 0 for false, so the bool is mapped
                // before it is set on Font.Bold.
                int msoTrue = 0;
                if (value) {
                    msoTrue = -1;
                }

                object textframe = PPComHelper.GetProperty(ppTitle, "TextFrame");
                object textrange = PPComHelper.GetProperty(textframe, "TextRange");
                object font = PPComHelper.GetProperty(textrange, "Font");
                PPComHelper.SetProperty(font, "Bold", msoTrue);

                if (textframe.GetType().IsCOMObject) {
                    Marshal.ReleaseComObject(textframe);
                }

                if (textrange.GetType().IsCOMObject) {
                    Marshal.ReleaseComObject(textrange);
                }

                if (font.GetType().IsCOMObject) {
                    Marshal.ReleaseComObject(font);
                }
            }
        }

        public void Dispose() {
            if (ppTitle == null) {
                return;
            }

            // Only the title wrapper is released; the cached values stay readable through the
            // getters.
            if (ppTitle.GetType().IsCOMObject) {
                Marshal.ReleaseComObject(ppTitle);
            }
        }
    }

    [DoNotUseOutsideAssembly]
    internal class PowerPointSlideTitleXml : IPowerPointSlideTitle {
        /// <summary>
        /// A plain record of title values for the Xml slide; setting them sends nothing anywhere.
        /// </summary>
        public bool Exists { get; set; }

        public float Height { get; set; }

        public string Text { get; set; }

        public string FontName { get; set; }

        public float FontSize { get; set; }

        public bool FontBold { get; set; }
    }

    [DoNotUseOutsideAssembly]
    internal class PowerPointSlideXml : IPowerPointSlide {
        private readonly PowerPointSlideShapesXml shapes = new PowerPointSlideShapesXml();

        public IPowerPointSlideShapes Shapes
        {
            get { return shapes; }
        }
    }

    /// <summary>
    /// Wraps Type.InvokeMember for late-bound calls on COM objects. Each failure is logged and
    /// rethrown with its original stack, so callers such as the Title getter still catch the
    /// exception InvokeMember raised.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class PPComHelper {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(PPComHelper));

        internal static void SetProperty(object obj, string sProperty, object oValue) {
            try {
                obj.GetType().InvokeMember(sProperty, BindingFlags.SetProperty | BindingFlags.Instance, null, obj, new object[] { oValue });
            } catch (Exception ex) {
                Logger.Error("Failed to set property.", ex);
                throw;
            }
        }

        internal static object GetIndexedPropertyValue(object obj, string sProperty, int index) {
            try {
                // Calls the member as a method with the index as its sole argument, which is how a
                // late-bound indexed property is read.
                return obj.GetType().InvokeMember(sProperty, BindingFlags.InvokeMethod | BindingFlags.Instance, null, obj, new object[] { index });
            } catch (Exception ex) {
                Logger.Error("Failed to get indexed property value", ex);
                throw;
            }
        }

        internal static object GetProperty(object obj, string sProperty, object oValue) {
            try {
                return obj.GetType().InvokeMember(sProperty, BindingFlags.GetProperty | BindingFlags.Instance, null, obj, new object[] { oValue });
            } catch (Exception ex) {
                Logger.Error("Failed to get property value", ex);
                throw;
            }
        }

        internal static object GetProperty(object obj, string sProperty) {
            try {
                // Uses no binding flags besides GetProperty and passes no arguments, so this is a
                // plain parameterless property read.
                return obj.GetType().InvokeMember(sProperty, BindingFlags.GetProperty, null, obj, null);
            } catch (Exception ex) {
                Logger.Error("Failed to get property value", ex);
                throw;
            }
        }

        internal static object InvokeMethod(object obj, string sProperty, object[] oParam) {
            try {
                return obj.GetType().InvokeMember(sProperty, BindingFlags.InvokeMethod, null, obj, oParam);
            } catch (Exception ex) {
                Logger.Error("Failed to invkoke method", ex);
                throw;
            }
        }

        /// <summary>
        /// Wraps the single argument in an array and also lets static members bind.
        /// </summary>
        internal static object InvokeMethod(object obj, string sProperty, object oValue) {
            try {
                return obj.GetType().InvokeMember(sProperty, BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Instance, null, obj, new[] { oValue });
            } catch (Exception ex) {
                Logger.Error("Failed to invkoke method", ex);
                throw;
            }
        }
    }
}
