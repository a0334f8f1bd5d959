/*
 * Sort-by-category values for a streaming combo box. The non-generic base lets callers hold these
 * values without knowing the node type. The generic class exposes a streaming snapshot's value as
 * its items and disposes the snapshot when it is itself disposed.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	internal abstract class SortByCategories
		: StreamingComboBoxValues<CategoryKey>
	{
	}

	internal class SortByCategories<TNode>
		: SortByCategories
		where TNode : DocumentNode
	{
		private readonly StreamingSnapshotResult<TNode, List<KeyValuePair<CategoryKey, string>>> streamingSnapshotResult;

		public SortByCategories(StreamingSnapshotResult<TNode, List<KeyValuePair<CategoryKey, string>>> streamingSnapshotResult)
		{
			this.streamingSnapshotResult = streamingSnapshotResult;
		}

		public override void Dispose()
		{
			this.streamingSnapshotResult.Dispose();
		}

		public override List<KeyValuePair<CategoryKey, string>> Items
		{
			get
			{
				// A null value here makes StreamingComboBox.OnNewResult dispose this object and
				// keep its old entries.
				return streamingSnapshotResult.Value;
			}
		}
	}
}
