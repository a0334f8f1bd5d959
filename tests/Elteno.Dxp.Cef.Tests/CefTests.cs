/*
 * Exercises the embedded browser parts from the caller's side. These are CefOffScreenBrowser
 * screenshots and script evaluation, MessageBus.Eval with no browser, and CefBrowserControl hosted
 * in a form. The tests also cover sub-process type detection, the BitmapData pixel buffer and the
 * CSV output of PerformanceLogger. The constructor calls Runtime.Initialize before every test, so
 * each browser is created on an initialised runtime. The Cef runtime collection keeps these tests
 * from running in parallel with others in that collection. Browsers, screenshots, bitmaps and the
 * pixel-data handle are released through using blocks.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Cef;
using Elteno.Dxp.Cef.Loader;
using Xunit;

namespace Elteno.Dxp.Cef.Tests
{
    /// <summary>
    /// The browser parts as their callers use them: the off-screen browser of the HTML renderer,
    /// the MessageBus eval round trip, the Windows Forms browser control and the sub-process
    /// program, on the in-process CEF stand-in.
    /// </summary>
    [Collection("Cef runtime")]
    public class CefTests
    {
        /// <summary>
        /// A loopback address. The same URI is also the Url that the browser control is expected to
        /// report.
        /// </summary>
        private static readonly Uri PageUri = new Uri("http://127.0.0.1/page.html");

        public CefTests()
        {
            // xUnit builds a new instance of the class for each test, so this runs before every
            // test and must succeed each time.
            Assert.True(Runtime.Initialize());
        }

        [Fact]
        public void OffScreenBrowserLoadsPageAndHandsBackScreenshotOfAskedSize()
        {
            // No device pixel ratio is given, so the screenshot's width and height equal the
            // requested 64 by 48.
            using (var browser = new CefOffScreenBrowser(PageUri, new Size(64, 48)))
            using (BrowserScreenshot screenshot = browser.TakeScreenshot(1000))
            {
                // The page ran no handshake script, so the last frame comes back unconfirmed.
                Assert.Equal(BrowserScreenshot.Status.WaitForHandshake, screenshot.CurrentStatus);
                Assert.True(screenshot.HasBitmapData);
                Assert.Equal(64, screenshot.Width);
                Assert.Equal(48, screenshot.Height);
                // 64 pixels times 4 bytes per pixel is 256, so rows carry no padding.
                Assert.Equal(64 * 4, screenshot.Stride);

                // The pixel is copied out inside the using block, while the object returned with
                // scan0 is still alive.
                using (screenshot.ReadUnmanagedBitmapData(out IntPtr scan0))
                {
                    var firstPixel = new byte[4];
                    Marshal.Copy(scan0, firstPixel, 0, 4);
                    Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, firstPixel);
                }
            }
        }

        [Fact]
        public void OffScreenBrowserScalesByDevicePixelRatioAndRejectsRatiosBelowOne()
        {
            // A device pixel ratio of 2 doubles the bitmap, so 30 by 20 becomes 60 by 40.
            using (var browser = new CefOffScreenBrowser(PageUri, new Size(30, 20), null, 2))
            using (BrowserScreenshot screenshot = browser.TakeScreenshot(500))
            {
                Assert.Equal(60, screenshot.Width);
                Assert.Equal(40, screenshot.Height);

                // Resize takes a size and a ratio. Here it only has to run without throwing before
                // the browser is disposed.
                browser.Resize(new Size(10, 10), 1);
            }

            // A ratio of 0 is refused when the browser is constructed.
            Assert.Throws<ArgumentException>(() => new CefOffScreenBrowser(PageUri, new Size(30, 20), null, 0));
        }

        [Fact]
        public void EvalGoesThroughTheMessageBusToTheRendererAndBack()
        {
            using (var browser = new CefOffScreenBrowser(PageUri, new Size(20, 20)))
            {
                // The script's value comes back as a string: the array [42, 'x'] joined with '-'
                // gives 42-x.
                EvalResult result = browser.Eval("[6 * 7, 'x'].join('-')", 5000);
                // Passing Error as the assertion message shows the renderer's error text if the
                // eval fails.
                Assert.True(result.Success, result.Error);
                Assert.Equal("42-x", result.Result);

                // The renderer adds the EltenoCef object to every new page; an off-screen browser
                // registers no control type, so the answer is empty rather than null.
                EvalResult controlType = browser.Eval("EltenoCef.getControlType()", 5000);
                Assert.Equal(string.Empty, controlType.Result);

                // A script that throws replies with the error instead of a result.
                EvalResult failed = browser.Eval("throw new Error('boom')", 5000);
                Assert.False(failed.Success);
                Assert.Null(failed.Result);
                Assert.Contains("boom", failed.Error);
            }
        }

        [Fact]
        public void EvalWithoutBrowserAnswersAtOnceWithAnError()
        {
            // With a null browser, Eval returns a failed result at once instead of throwing.
            EvalResult result = MessageBus.Eval(null, "1", 100);
            Assert.False(result.Success);
            Assert.Equal("No browser instance", result.Error);
        }

        [Fact]
        public void BrowserControlLoadsItsUrlPaintsItsSizeAndTellsThePageItsType()
        {
            // The control sits in a shown form, and the loop below pumps window messages so that
            // DocumentCompleted can be raised on this thread.
            using (var form = new Form { ClientSize = new Size(120, 80) })
            using (var control = new CefBrowserControl { Dock = DockStyle.Fill, Url = PageUri.ToString() })
            {
                bool completed = false;
                control.DocumentCompleted += (s, e) => completed = true;
                form.Controls.Add(control);
                form.Show();

                // Polls every 10 milliseconds for at most 10 seconds, so a page that never
                // completes fails the assert instead of hanging the run.
                var deadline = DateTime.Now.AddSeconds(10);
                while (!completed && DateTime.Now < deadline)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }

                Assert.True(completed);
                Assert.Equal(PageUri.ToString(), control.Url);
                using (Bitmap bitmap = control.GetBitmap())
                {
                    // Dock.Fill sizes the control to the form's client area, and GetBitmap must
                    // match the control's client size exactly.
                    Assert.Equal(control.ClientSize, bitmap.Size);
                }

                EvalResult controlType = control.Eval("EltenoCef.getControlType()", 5000);
                // The control reports its full type name to the page, unlike the off-screen
                // browser above, which answers with an empty string.
                Assert.Equal(typeof(CefBrowserControl).FullName, controlType.Result);
                form.Close();
            }
        }

        [Fact]
        public void BrowserControlLetsListenersCancelNavigationsAndPopups()
        {
            // The handlers are called directly, without a window or a real navigation, so only the
            // listener logic is tested.
            using (var control = new CefBrowserControl())
            {
                // Without listeners nothing is cancelled.
                Assert.False(control.HandleRequestBeforeBrowse("http://127.0.0.1/a", true, false));
                Assert.False(((ICefBrowserControl)control).HandleBeforePopup("http://127.0.0.1/b", true, "_blank"));

                // Setting Handled cancels only targets that end in /blocked, compared ordinally.
                control.BrowserNavigate += (s, e) => e.Handled = e.TargetUrl.EndsWith("/blocked", StringComparison.Ordinal);
                Assert.True(control.HandleRequestBeforeBrowse("http://127.0.0.1/blocked", true, false));
                Assert.False(control.HandleRequestBeforeBrowse("http://127.0.0.1/open", true, false));

                // A listener that throws cancels the popup.
                control.NewWindow += (s, e) => throw new InvalidOperationException();
                Assert.True(((ICefBrowserControl)control).HandleBeforePopup("http://127.0.0.1/b", true, "_blank"));
            }
        }

        [Fact]
        public void SubProcessReadsItsTypeFromTheCommandLineAndExitsCleanly()
        {
            // Only the --type= switch decides, and other switches such as --lang are skipped.
            // gpu-process maps to Gpu, an unlisted type to Other, and no type at all to None.
            Assert.Equal(SubProcessType.Renderer, SubProcessUtility.GetProcessType(new[] { "--lang=en", "--type=renderer" }));
            Assert.Equal(SubProcessType.Gpu, SubProcessUtility.GetProcessType(new[] { "--type=gpu-process" }));
            Assert.Equal(SubProcessType.Utility, SubProcessUtility.GetProcessType(new[] { "--type=utility" }));
            Assert.Equal(SubProcessType.Other, SubProcessUtility.GetProcessType(new[] { "--type=crashpad-handler" }));
            Assert.Equal(SubProcessType.None, SubProcessUtility.GetProcessType(new string[0]));

            // Both a renderer sub-process and an empty command line return exit code 0.
            Assert.Equal(0, Runtime.ExecuteSubProcess(new[] { "--type=renderer" }));
            Assert.Equal(0, Runtime.ExecuteSubProcess(new string[0]));
        }

        [Fact]
        public void BitmapDataKeepsBgraPixelsAndWritesTopDownBmp()
        {
            // A zero width is rejected at construction.
            Assert.Throws<ArgumentException>(() => new BitmapData(0, 2));

            using (var bitmap = new BitmapData(2, 2))
            {
                var color = Color.FromArgb(10, 20, 30, 40);
                // Alpha 10, red 20, green 30 and blue 40 read back as the same Color, so the
                // storage order stays hidden from callers.
                bitmap.SetPixel(1, 1, color);
                Assert.Equal(color, bitmap.GetPixel(1, 1));
                // x = 2 is one past the last column of a 2 by 2 bitmap.
                Assert.Throws<ArgumentOutOfRangeException>(() => bitmap.GetPixel(2, 0));

                // Clone copies the pixels, so clearing the source afterwards leaves the clone's
                // pixel at the earlier color.
                using (var clone = bitmap.Clone())
                {
                    bitmap.Clear(Color.Red);
                    Assert.Equal(color, clone.GetPixel(1, 1));
                    // Compared through ToArgb because Color equality also looks at whether a color
                    // is named, and Color.Red is named while the pixel read back is not.
                    Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(1, 1).ToArgb());
                }

                // Source and target rectangles must be the same size, so a 1 by 1 source into a 2
                // by 1 target is refused.
                Assert.Throws<ArgumentException>(() => bitmap.CopyFrom(bitmap, new Rectangle(0, 0, 1, 1), new Rectangle(0, 0, 2, 1)));

                using (var stream = new MemoryStream())
                {
                    bitmap.SaveBmp(stream);
                    byte[] bmp = stream.ToArray();
                    // 70 bytes is the 14-byte BMP file header, plus the 40-byte info header, plus
                    // 2 by 2 pixels at 4 bytes each (16). Offset 2 holds the whole file size.
                    Assert.Equal(70, bmp.Length);
                    Assert.Equal(70, BitConverter.ToInt32(bmp, 2));
                    // Offset 22 is the height field of the info header, and a negative height of
                    // -2 marks a top-down image of 2 rows.
                    Assert.Equal(-2, BitConverter.ToInt32(bmp, 22));
                }
            }
        }

        [Fact]
        public void PerformanceLoggerWritesNestedCallsAsCsv()
        {
            // GetTempFileName creates an empty file, which WriteCsv fills and the finally block
            // deletes.
            var file = Path.GetTempFileName();
            try
            {
                // With logging off, Begin returns null, and a using statement accepts null without
                // calling Dispose.
                Assert.Null(PerformanceLogger.Begin("not logging"));
                // IsLogging is static, so it is switched off again before the file is written.
                PerformanceLogger.IsLogging = true;
                // The inner scope opens inside the outer one, so it is written with level 1 and
                // the outer with level 0.
                using (PerformanceLogger.Begin("outer"))
                using (PerformanceLogger.Begin("inner;with \"quotes\""))
                {
                }
                PerformanceLogger.IsLogging = false;
                PerformanceLogger.WriteCsv(file);

                string[] lines = File.ReadAllLines(file);
                // A header and three more lines are expected, and only the header and the last two
                // lines are checked in detail.
                Assert.Equal(4, lines.Length);
                Assert.Equal("ThreadId;StartTime;EndTime;Duration;Level;What", lines[0]);
                Assert.EndsWith(";0;outer", lines[2]);
                // The What field holds the separator and quotes, so it is wrapped in quotes and
                // each inner quote is doubled.
                Assert.EndsWith(";1;\"inner;with \"\"quotes\"\"\"", lines[3]);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
