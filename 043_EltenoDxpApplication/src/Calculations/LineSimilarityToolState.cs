using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Calculations {

	/// <summary>
	/// Store the tool state of the Line Similarity dialog and the Line Similarity Line Chart tool.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[Serializable]
	[PersistenceVersion(10, 10)]
	internal class LineSimilarityToolState : CustomNode {

		/// <summary>
		/// Declares no state of its own, so everything is persisted through the base node.
		/// </summary>
		public LineSimilarityToolState() {
		}

		protected LineSimilarityToolState(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
		}
	}
}
