using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Shows all of the tags in an analysis.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public sealed class TagPanel : Panel
	{
		/// <summary>
		/// Constructor intended for internal calls only.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal TagPanel()
		{
		}

		/// <summary>
		/// Deserialization constructor, called through reflection; the base restores all state.
		/// </summary>
		private TagPanel(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		/// <summary>
		/// The tag panel is hidden while viewing.
		/// </summary>
		internal override bool IsVisibleInViewing => false;

		/// <summary>
		/// Called by reflection when serializing instances of the class.
		/// </summary>
		/// <param name="info">SerializationInfo.</param>
		/// <param name="context">StreamingContext.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// There is no state of its own to add, so serialization is fully delegated to the base
			// panel.
			base.GetObjectData(info, context);
		}
	}
}
