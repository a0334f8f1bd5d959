/*
 * Builds the copy entries of a table cell's context menu and carries out the copy when one is
 * clicked. AddCopyCellItems adds an image, value or link item depending on the cell, each marked
 * by a private string tag and wired to the caller's handler, then appends tool menu entries for
 * the cell's value. HandleCopyCell takes such an item as sender and reads its tag back to decide
 * what to put on the clipboard.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Elteno.Dxp.Application.Visuals;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Forms.Framework.Menu;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// TableCopyCellContextMenuUtilities
    /// </summary>
    /// <exclude/>
    [DoNotUseOutsideAssembly]
    internal static class TableCopyCellContextMenuUtilities
    {
        /// <summary>
        /// These tags are the only link between the items built here and HandleCopyCell; changing a
        /// value on one side alone makes that item copy nothing.
        /// </summary>
        private const string CopyCellValueTag = "_CopyCellValue_";

        private const string CopyCellLinkTag = "_CopyCellLink_";

        private const string CopyCellImageTag = "_CopyCellImage_";

        internal static void AddCopyCellItems(ToolStripItemCollection copyValueMenuEntries, TablePlotBase tablePlot, TableCell currentCell, EventHandler copyCellHandler, int tableColumn)
        {
            // A cell that can hold an image offers only the image entry, and only if it currently
            // yields an image; otherwise the value and link entries depend on non-empty text and
            // link.
            if (currentCell.CanHaveImage)
            {
                // The image is fetched only to test that one exists and is disposed at once; the
                // copy path fetches it again when clicked.
                using (Image image = currentCell.GetImage())
                {
                    if (image != null)
                    {
                        ToolStripMenuItem item = new ToolStripMenuItem();
                        item.Text = Resources.TablePlotCopyCellImage;
                        item.Tag = CopyCellImageTag;
                        item.Click += copyCellHandler;
                        copyValueMenuEntries.Add(item);
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(currentCell.Text))
                {
                    AddCopyCellValue(copyValueMenuEntries, copyCellHandler);
                }

                if (!string.IsNullOrEmpty(currentCell.Link))
                {
                    ToolStripMenuItem item = new ToolStripMenuItem();
                    item.Text = Resources.TablePlotCopyCellLink;
                    item.Tag = CopyCellLinkTag;
                    item.Click += copyCellHandler;
                    copyValueMenuEntries.Add(item);
                }
            }

            var dataValue = currentCell.DataValue;
            var contentType = tablePlot.TableColumns[tableColumn].ContentType;
            var dataType = tablePlot.TableColumns[tableColumn].DataType;

            // The tool entries get the raw data value together with the column's data and content
            // types, not the displayed text.
            var copyDataContext = new CopyCellValueContext(dataValue, dataType, contentType);

            // The same collection is filled twice, first with entries for primaryMenu false and
            // then for true, so the two groups follow the copy items in that order.
            ToolsMenuHelper.PopulateToolsMenu(tablePlot.Context.GetService<IServiceProvider>(), MenuCategory.Default, copyDataContext, copyValueMenuEntries, primaryMenu: false);
            ToolsMenuHelper.PopulateToolsMenu(tablePlot.Context.GetService<IServiceProvider>(), MenuCategory.Default, copyDataContext, copyValueMenuEntries, primaryMenu: true);
        }

        internal static void AddCopyCellValue(ToolStripItemCollection copyValueMenuEntries, EventHandler copyCellHandler)
        {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Text = Resources.TablePlotCopyCellValue;
            item.Tag = CopyCellValueTag;
            item.Click += copyCellHandler;
            copyValueMenuEntries.Add(item);
        }

        /// <summary>
        /// Throws when the sender is not a menu item; otherwise the tag picks one of three copy
        /// paths, and an unknown tag does nothing beyond clearing the clipboard.
        /// </summary>
        internal static void HandleCopyCell(object sender, TableCell currentCell)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (!(sender is ToolStripMenuItem))
            {
                throw ExceptionHelper.Argument("Sender needs to be a ToolStripMenuItem.");
            }

            // Clearing comes first, so a click on an item with no tag, or on a cell whose text or
            // link is now empty, leaves the clipboard empty rather than holding older content.
            ClipboardHelper.Clear();

            string itemData = item.Tag as string;
            if (string.IsNullOrEmpty(itemData))
            {
                return;
            }

            if (itemData.Equals(CopyCellValueTag))
            {
                // Specially handled here because we don't want to truncate
                // string cells as we do with the CF value renderer:
                if (currentCell.DataValue?.HasValidValue == true)
                {
                    StringFormatter stringFormatter = null;

                    DataColumn dataColumn = currentCell.TableColumn.DataColumn;
                    // A clone of the formatter is used so that switching off truncation below does
                    // not change the column's own formatter.
                    if (dataColumn?.DataType == DataType.String && dataColumn.Properties.Formatter is StringFormatter)
                    {
                        stringFormatter = (StringFormatter)((StringFormatter)dataColumn.Properties.Formatter).Clone();
                    }

                    global::Elteno.Dxp.Data.VirtualColumns.VirtualColumn virtualColumn = currentCell.TableColumn.VirtualColumn;
                    // When both the data column and the virtual column have a string formatter,
                    // the virtual column's wins because it is checked last.
                    if (virtualColumn?.DataType == DataType.String && virtualColumn.Properties.Formatter is StringFormatter)
                    {
                        stringFormatter = (StringFormatter)((StringFormatter)virtualColumn.Properties.Formatter).Clone();
                    }

                    // Without a string formatter, or without a valid value, the code falls through
                    // to copying the cell's displayed text.
                    if (stringFormatter != null)
                    {
                        stringFormatter.Truncate = false;
                        ClipboardHelper.TrySetText(stringFormatter.Format(currentCell.DataValue.ValidValue), retryOnError: true);
                        return;
                    }
                }

                string text = currentCell.Text;

                if (string.IsNullOrEmpty(text))
                {
                    return;
                }

                ClipboardHelper.TrySetText(text, retryOnError: true);
            }
            else if (itemData.Equals(CopyCellLinkTag))
            {
                string text = currentCell.Link;

                if (string.IsNullOrEmpty(text))
                {
                    return;
                }

                ClipboardHelper.TrySetText(text, retryOnError: true);
            }
            else if (itemData.Equals(CopyCellImageTag))
            {
                // The image itself comes from GetImage below, which prefers the raw stored value
                // over the table's rendered image.
                if (!currentCell.CanHaveImage)
                {
                    return;
                }

                using (Image image = GetImage(currentCell))
                {
                    if (image == null)
                    {
                        return;
                    }

                    // Draw the image onto a white background. We add white background 
                    // here because the system tables do so as well. It is not  
                    // the best solution but it is good to at least have the same
                    // behavior.
                    // If the background colors get configurable in the future
                    // we may want to copy the current background color instead.
                    using (Bitmap bitmap = new Bitmap(image.Width, image.Height))
                    {
                        using (Graphics graphics = Graphics.FromImage(bitmap))
                        {
                            graphics.Clear(Color.White);
                            graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                        }

                        DataObject dataObject = new DataObject();
                        dataObject.SetImage(bitmap);
                        ClipboardHelper.TrySetDataObject(dataObject, retryOnError: true);
                    }
                }
            }
        }

        /// <summary>
        /// Tries to get the image that the cell contains. If the table plot sets the DataValue we try to take it from
        /// there before calling GetImage.
        /// </summary>
        private static Image GetImage(TableCell cell)
        {
            DataValue dataValue = cell.DataValue;

            // No data value means no image at all, even when the cell could render one.
            if (dataValue == null)
            {
                return null;
            }

            // A present but invalid value falls back to the table's rendered image.
            if (!dataValue.HasValidValue)
            {
                return cell.GetImage();
            }

            BinaryLargeObject blob = dataValue.ValidValue as BinaryLargeObject;
            if (blob != null)
            {
                // Bytes that are not a readable image make FromStream throw ArgumentException,
                // which is caught so the rendered image is used instead.
                try
                {
                    using (Stream stream = blob.GetByteStream())
                    using (Image streamImage = Image.FromStream(stream))
                    {
                        // Copying into a new Bitmap lets the stream and decoded image be disposed
                        // here while the caller still gets a usable image it must dispose.
                        return new Bitmap(streamImage);
                    }
                }
                catch (ArgumentException)
                {
                    // Ignore and use the image the table plot has provided.
                }
            }

            // Also reached when the valid value is not a binary object.
            return cell.GetImage();
        }
    }
}
