using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a single item that will be used for detail visualizations.
	/// </summary>
	[Serializable]
	[PersistenceVersion(8, 0)]
	[ApiVersion("2.0")]
	public abstract class DetailItem : DocumentNode
	{
		/// <summary>
		/// List of property names for the <see cref="DetailItem"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the PropertyNames class
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Gets a value indicating whether this detail node should be visualized or not.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Visible = CreatePropertyName("Visible");

			internal static new readonly PropertyName DisplayName = CreatePropertyName("DisplayName");
			internal static readonly PropertyName IncludeValueName = CreatePropertyName("IncludeValueName");

		}

		private readonly UndoableProperty<bool> visible;
		private readonly UndoableProperty<bool> includeValueName;

		/// <summary>
		/// Initializes a new instance of the <see cref="DetailItem"/> class.
		/// </summary>
		[Protected]
		internal DetailItem()
		{
			// Both flags default to true on new items.
			CreateProperty(PropertyNames.Visible, out visible, true);

			CreateProperty(PropertyNames.IncludeValueName, out includeValueName, true);
		}

		/// <summary>
		/// Gets the display name for the detail item.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract string DisplayName { get; }

		/// <summary>
		/// Gets or sets a value indicating whether this detail node should be visualized or not.
		/// </summary>
		[ApiVersion("2.0")]
		public bool Visible
		{
			get { return visible.Value; }
			set { visible.Value = value; }
		}

		internal bool IncludeValueName
		{
			get { return includeValueName.Value; }
			set { includeValueName.Value = value; }
		}

		/// <summary>
		/// The default yields nothing; derived items override this to provide their retrievers.
		/// </summary>
		internal virtual IEnumerable<DetailsRetriever> GetDetailGeneratorsCore(DataRowCursorBuilder cursorBuilder)
		{
			yield break;
		}

		internal IEnumerable<DetailsRetriever> GetDetailGenerators(DataRowCursorBuilder cursorBuilder)
		{
			// Hidden items produce no retrievers, including no override.
			if (!Visible)
			{
				yield break;
			}

			TrellisVisualization visualization = Context.GetService<TrellisVisualization>();
			if (visualization != null)
			{
				// An override from the trellis visualization replaces every retriever of this
				// item.
				DetailsRetriever overridenDetailsRetriever = visualization.GetPlotDetailOverride(this, cursorBuilder);
				if (overridenDetailsRetriever != null)
				{
					yield return overridenDetailsRetriever;
					yield break;
				}
			}

			foreach (DetailsRetriever gen in GetDetailGeneratorsCore(cursorBuilder))
			{
				yield return gen;
			}
		}

		/// <summary>
		/// Gets the display name of the detail item
		/// </summary>
		/// <returns>The display name of the detail item</returns>
		public override string ToString()
		{
			return DisplayName;
		}

		#region ISerializable Members

		internal DetailItem(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Visible, out visible);
			// Data persisted before major version 7 has no IncludeValueName, so it is created with
			// its default of true.
			if (GetPersistedVersion(info, context, typeof(DetailItem)).MajorVersion >= 7)
			{
				DeserializeProperty(info, context, PropertyNames.IncludeValueName, out includeValueName);
			}
			else
			{
				CreateProperty(PropertyNames.IncludeValueName, out includeValueName, true);
			}
		}

		/// <summary>
		/// Populates a serialization information object with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The serialization information object to populate.</param>
		/// <param name="context">The streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, visible);
			SerializeProperty(info, context, includeValueName);
		}

		#endregion
	}
}
