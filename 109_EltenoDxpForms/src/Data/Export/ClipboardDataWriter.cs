using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Export
{
	[DoNotUseOutsideAssembly]
	internal static class ClipboardDataWriter
	{
		/// <summary>
		/// Writes the tabular text export of a cross table or summary table to the clipboard
		/// </summary>
		/// <param name="plot">The visualization to export</param>
		public static void WriteCrossTableOrSummaryTable( Visualization plot )
		{
			var ps = ( ( DocumentNode )plot ).Context.GetService<ProgressService>();

			try
			{
				// A cancel from the progress dialog surfaces as ProgressCanceledException, which
				// is caught below so cancelling just ends the copy.
				ps.ExecuteWithProgress(
						Resources.ProgressTitle_CopyData,
						Resources.ProgressDescription_CopyData,
						() =>
						{
							// Uses the current culture so the exported text is formatted the way
							// the user sees it.
							TextWriter tw = new StringWriter( CultureInfo.CurrentCulture );
							if ( plot is IExportableTabularVisualization ex )
								ex.ExportText( tw );
							Clipboard.Clear();
							ClipboardHelper.TrySetText( tw.ToString(), true );
						} );
			} catch ( ProgressCanceledException )
			{
				// Handle cancel
			}
		}

		/// <summary>
		/// Writes the plot details for the visualization to the clipboard
		/// </summary>
		/// <param name="plot">The visualization to get details from</param>
		public static void WritePlotDetails( Visualization plot )
		{
			Robustness.ValidateArgumentNotNull( "plot", plot );
			using ( Stream ms = new HybridStream( "hcd" ) )
			{
				var ps = ( ( DocumentNode )plot ).Context.GetService<ProgressService>();
				try
				{
					ps.ExecuteWithProgress(
						Resources.ProgressTitle_CopyData,
						Resources.ProgressDescription_CopyData,
						() =>
						{
							plot.WriteDetails( ms );
							// Rewind after writing, because the stream is positioned at its end.
							ms.Seek( 0, SeekOrigin.Begin );
							var sr = new StreamReader( ms );
							var t = sr.ReadToEnd();
							// The clipboard is left as is when the plot writes no details.
							if ( t.Length > 0 )
							{
								Clipboard.Clear();
								ClipboardHelper.TrySetText( t, true );
							}
						} );
				}
				catch ( ProgressCanceledException )
				{
					// Handle cancel
				}
			}
		}

		/// <summary>
		/// Writes the data from a <see cref="TablePlotBase"/> to the clipboard.
		/// </summary>
		/// <param name="tablePlot">The table plot to get details from</param>
		/// <param name="onlyMarkedRows">Set to <code>true</code> to only copy lines with marked items, else <code>false</code>.</param>
		public static void WriteTablePlot( TablePlotBase tablePlot, bool onlyMarkedRows )
		{
			Robustness.ValidateArgumentNotNull( "tablePlot", tablePlot );

			var ps = ( ( DocumentNode )tablePlot ).Context.GetService<ProgressService>();
			try
			{
				ps.ExecuteWithProgress(
					Resources.ProgressTitle_CopyData,
					Resources.ProgressDescription_CopyData,
					() =>
					{
						// With no columns there is nothing to copy, and the clipboard is left
						// untouched.
						if ( tablePlot.TableColumns.Count == 0 )
						{
							return;
						}

						var columns = new List<string>();
						foreach ( var col in tablePlot.TableColumns )
						{
							columns.Add( col.Name );
						}

						// One data object carries two renderings: the spreadsheet output as
						// Unicode text and the Stdf output under a custom format name.
						var dataObject = new DataObject();
						// GetFormat registers the format name with Windows if it is not yet known.
						var textFormat = DataFormats.GetFormat( "Elteno.DataFormat.Text" );

						DataWriter un = new SpreadsheetDataWriter();
						var memstr = new HybridStream( "hce" );
						using ( var reader = tablePlot.CreateRowReaderForExport( columns, onlyMarkedRows ) )
						{
							un.Write( memstr, reader );
						}
						memstr.Seek( 0, SeekOrigin.Begin );
						var sr = new StreamReader( memstr );
						dataObject.SetText( sr.ReadToEnd(), TextDataFormat.UnicodeText );
						memstr.Dispose();
						
						un = new StdfDataWriter();
						memstr = new HybridStream( "hcs" );
						// A fresh reader is needed for each writer, because the first one was
						// consumed and disposed.
						using ( var reader = tablePlot.CreateRowReaderForExport( columns, onlyMarkedRows ) )
						{
							un.Write( memstr, reader );
						}
						memstr.Seek( 0, SeekOrigin.Begin );
						sr = new StreamReader( memstr );
						dataObject.SetData( textFormat.Name, sr.ReadToEnd() );
						memstr.Dispose();

						Clipboard.Clear();
						ClipboardHelper.TrySetDataObject( dataObject, true );
					} );
			}
			catch ( ProgressCanceledException )
			{
				// Handle cancel
			}
		}

	}
}
