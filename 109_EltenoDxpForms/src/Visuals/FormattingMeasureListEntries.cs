/*
 * Supplies formatting measure rows to a categorical list from a streaming snapshot whose value is
 * a list of FormattingMeasure for a visualization. The abstract, non-generic base lets callers
 * hold the rows without knowing the visualization type.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Application.FormatterSettings;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Visuals
{
	[DoNotUseOutsideAssembly]
	internal abstract class FormattingMeasureListEntries : CategoricalValues<FormattingMeasureListEntry, string>
	{
		protected FormattingMeasureListEntries() {}
	}


	[DoNotUseOutsideAssembly]
	internal sealed class FormattingMeasureListEntries<T> : FormattingMeasureListEntries where T : Visualization
	{
		public FormattingMeasureListEntries(StreamingSnapshotResult<T, List<FormattingMeasure>> streamingSnapshotResult)
		{
			this.streamingSnapshotResult = streamingSnapshotResult;
		}

		public override int? Count
		{
			get
			{
				// A null count means the snapshot has no value yet.
				if (streamingSnapshotResult.Value == null)
					return null;
				else
					return streamingSnapshotResult.Value.Count;
			}
		}

		public override void Dispose()
		{
			// Disposing the list also disposes the snapshot result it was given.
			streamingSnapshotResult.Dispose();
		}

		public override KeyValuePair<string, string> GetDisplayEntry(int rowIndex)
		{
			KeyValuePair<string, string> displayEntry = new KeyValuePair<string, string>();
			// The display entry is computed inside the snapshot's Read callback, captured in a
			// local, and returned after Read completes.
			streamingSnapshotResult.Read(delegate(T visualization)
			                             	{
			                             		FormattingMeasure expressionCalculation = streamingSnapshotResult.Value[rowIndex];
			                             		displayEntry = expressionCalculation.GetDisplayEntry();
			                             	});
			return displayEntry;
		}

		public override FormattingMeasureListEntry GetEntry(int rowIndex)
		{
			// Unlike GetDisplayEntry, this reads Value directly, outside Read.
			return streamingSnapshotResult.Value[rowIndex].Entry;
		}

		private readonly StreamingSnapshotResult<T, List<FormattingMeasure>> streamingSnapshotResult;
	}
}
