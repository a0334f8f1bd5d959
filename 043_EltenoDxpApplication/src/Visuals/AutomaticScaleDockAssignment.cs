using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Property that implement the logic for automatically assigning scale docks to categories.
	/// </summary>
	[PersistenceVersion(11, 0)]
	[DoNotUseOutsideAssembly]
	[Serializable]
	internal class AutomaticScaleDockAssignment : StatefulRuntimeProperty<ScaleDockAssignment>
	{
		/// <summary>
		/// Shared starting value holding an empty mapping.
		/// </summary>
		private static readonly ScaleDockAssignment EmptyScaleDockAssignment = new ScaleDockAssignment(new ImmutableDictionary<CategoryKey, ScaleDock>());

		/// <summary>
		/// The constructor passing in an initial value to the base class constructor
		/// </summary>
		public AutomaticScaleDockAssignment() : base(EmptyScaleDockAssignment)
		{
		}

		/// <summary>
		/// A constructor that sets an assignment as the initial value
		/// </summary>
		public AutomaticScaleDockAssignment(ScaleDockAssignment initialAssignment) : base(initialAssignment)
		{
		}

		public AutomaticScaleDockAssignment(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Keeps every existing category's dock and only appends categories not seen before, so
		/// docks stay stable as data changes.
		/// </summary>
		internal override ScaleDockAssignment ComputeNextValue(ScaleDockAssignment oldAssignment)
		{
			var scaleAxis = Context.GetAncestor<ScaleAxis>();

            var newMappingBuilder = new ImmutableDictionaryBuilder<CategoryKey, ScaleDock>(oldAssignment.Mapping);

            foreach (var colorCategoryKey in scaleAxis.GetColorCategories())
            {
                if (!newMappingBuilder.ContainsKey(colorCategoryKey))
                {
                    // Only have two left/right docks so alternate between them.
                    newMappingBuilder.Add(colorCategoryKey, (newMappingBuilder.Count % 2 == 0) ? ScaleDock.Near : ScaleDock.Far);
                }
            }

			return new ScaleDockAssignment(newMappingBuilder.Build());
		}

		/// <summary>
		/// Last evaluated value
		/// </summary>
		public ScaleDockAssignment LastEvaluatedValue
		{
			get { return GetLastEvaluatedValue(); }
		}

		/// <summary>
		/// Recomputed only when the scale axis reports that a new view was added.
		/// </summary>
		internal override Trigger CreateTrigger()
		{
			var scaleAxis = Context.GetAncestor<ScaleAxis>();
			return scaleAxis.GetNewViewAddedTrigger();
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
}
