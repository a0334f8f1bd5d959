using System;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Represents a collection of visual panels.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal class VisualPanelCollection: DocumentNodeList<VisualPanel>
	{
		/// <summary>
		/// Internal so only this assembly creates panel collections; the deserialization
		/// constructor below rebuilds them from saved documents.
		/// </summary>
		internal VisualPanelCollection() { }

		#region Internal members

		/// <summary>
		/// Find visual panel corresponding to given visual.
		/// </summary>
		internal VisualPanel this[Visual visual]
		{
			get
			{
				Robustness.ValidateArgumentNotNull("visual", visual);
				// Matches by reference identity, not equality, so a visual equal to but distinct
				// from a panel's visual is not found. First throws InvalidOperationException when
				// no panel holds the visual; callers must know the visual is on this collection's
				// page.
				return this.First(p => ReferenceEquals(visual, p.Visual));
			}
		}

		#endregion

		#region Deserialization and persistence code

		/// <summary>Deserialization constructor. Invoked automatically when the object is deserialized. </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Serialization context.</param>
		protected VisualPanelCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

		#endregion

		/// <summary>
		/// A read-only view into the <see cref="VisualPanelCollection"/>. This view only contains properties accessible to <see cref="ApiStability.Stable"/> API users.
		/// </summary>
		public abstract new class PropertyNames: DocumentNodeListBase<VisualPanel>.PropertyNames
		{
			/// <summary>Prevents construction of the <see cref="PropertyNames"/> class outside the internal assembly.</summary>
			protected PropertyNames()
			{
			}
		}
	}

	/// <summary>
	/// Represents a collection of analysis document page splitters.
	/// </summary>
	[Serializable]
    [PersistenceVersion(2, 0)]
	class SplitterCollection: DocumentNodeList<SplitterModel>
	{
        ///<summary>Constructor</summary>
		public SplitterCollection() { }

		#region Deserialization and persistence code

		/// <summary>Deserialization constructor. Invoked automatically when the object is deserialized. </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Serialization context.</param>
		protected SplitterCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

		#endregion

		/// <summary>
		/// A read-only view into the <see cref="SplitterCollection"/>. This view only contains properties accessible to <see cref="ApiStability.Stable"/> API users.
		/// </summary>
		public abstract new class PropertyNames: DocumentNodeListBase<SplitterModel>.PropertyNames
		{
			/// <summary>Prevents construction of the <see cref="PropertyNames"/> class outside the internal assembly.</summary>
			protected PropertyNames()
			{
			}
		}
	}

	/// <summary>
	/// Represents a collection of analysis document page crossings.
	/// </summary>
	[Serializable]
    [PersistenceVersion(2, 0)]
	class CrossCollection: DocumentNodeList<CrossModel>
	{
        ///<summary>Constructor</summary>
		public CrossCollection() { }

		#region Deserialization and persistence code

		/// <summary>Deserialization constructor. Invoked automatically when the object is deserialized. </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Serialization context.</param>
		protected CrossCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

		#endregion

		/// <summary>
		/// A read-only view into the <see cref="CrossCollection"/>. This view only contains properties accessible to <see cref="ApiStability.Stable"/> API users.
		/// </summary>
		public abstract new class PropertyNames: DocumentNodeListBase<CrossModel>.PropertyNames
		{
			/// <summary>Prevents construction of the <see cref="PropertyNames"/> class outside the internal assembly.</summary>
			protected PropertyNames()
			{
			}
		}
	}

}
