/*
 * A serializable document node for the K-means tool that holds no data of its own. Construction
 * and serialization only delegate to the CustomNode base.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Application.Calculations
{
	[Serializable]
	[PersistenceVersion(10, 10)]
	[DoNotUseOutsideAssembly]
	internal class KMeansToolState : CustomNode
	{
		public KMeansToolState() : base() {}

		protected KMeansToolState(SerializationInfo info, StreamingContext context)
			: base(info, context) {}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
}
