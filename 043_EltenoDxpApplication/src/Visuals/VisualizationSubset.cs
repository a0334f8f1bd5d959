using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Instructs data providers to exclude certain rows from visualization. Implementations will
	/// typically use a where-clause expression or a <see cref="DataSelection"/> instance to
	/// determine which rows should be included or excluded.
	/// </summary>
	[Serializable]
	[PersistenceVersion(12, 0)]
	[ApiVersion("5.5.0")]
	public abstract class VisualizationSubset : DocumentNode
	{
		#region PropertyNames

		/// <summary>
		/// Defines the property names that are exclusive to the VisualizationSubset.
		/// </summary>
		[ApiVersion("5.5.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Protected constructor to disallow creating instances of this class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The name of the manual display name property.
			/// </summary>
			[ApiVersion("5.5.0")]
			public static readonly PropertyName ManualDisplayName = DocumentNode.PropertyNames.CreatePropertyName("ManualDisplayName");

			/// <summary>
			/// The name of the enabled property.
			/// </summary>
			[ApiVersion("5.5.0")]
			public static readonly PropertyName Enabled = DocumentNode.PropertyNames.CreatePropertyName("Enabled");

			/// <summary>
			/// The name of the interactive property.
			/// </summary>
			[ApiVersion("5.5.0")]
			public static readonly PropertyName Interactive = DocumentNode.PropertyNames.CreatePropertyName("Interactive");
		}

		#endregion PropertyNames

		/// <summary>
		/// Each field is an undoable document property, so changes made through the setters take
		/// part in undo and transactions.
		/// </summary>
		private readonly UndoableProperty<string> manualDisplayName;
		private readonly UndoableProperty<bool> enabled;
		private readonly UndoableProperty<bool> interactive;


		[DoNotUseOutsideAssembly]
		internal VisualizationSubset()
		{
			// The empty string here is the "no manual name" marker that DisplayName tests for; new
			// subsets start enabled and interactive.
			CreateProperty(PropertyNames.ManualDisplayName, out this.manualDisplayName, String.Empty);
			CreateProperty(PropertyNames.Enabled, out this.enabled, true);
			CreateProperty(PropertyNames.Interactive, out this.interactive, true);
		}

		[Protected]
		[DoNotUseOutsideAssembly]
		internal VisualizationSubset(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The three properties must be read under the same names GetObjectData writes them
			// with, or deserialization won't find them.
			DeserializeProperty(info, context, PropertyNames.ManualDisplayName, out manualDisplayName);
			DeserializeProperty(info, context, PropertyNames.Enabled, out enabled);
			DeserializeProperty(info, context, PropertyNames.Interactive, out interactive);
		}

		/// <summary>
		/// Gets a display name. The display name is either a manually assigned display name, or
		/// it is automatically generated based on the type.
		/// </summary>
		[ApiVersion("5.5.0")]
		public string DisplayName
		{
			get
			{
				// Null and empty both count as "not set", so either one falls back to the name the
				// subclass generates.
				string result = ManualDisplayName;
				return String.IsNullOrEmpty(result) ? DisplayNameCore : result;
			}
		}

		/// <summary>
		/// Gets or sets whether the subset is enabled. A disabled subset isn't used in any way.
		/// </summary>
		[ApiVersion("5.5.0")]
		public bool Enabled
		{
			get { return this.enabled.Value; }
			set { this.enabled.Value = value; }
		}

		/// <summary>
		/// Gets or sets the manually assigned display name. If no manual display name is assigned,
		/// the value of this property is the empty string.
		/// </summary>
		/// <seealso cref="DisplayName"/>
		[ApiVersion("5.5.0")]
		public string ManualDisplayName
		{
			get { return manualDisplayName.Value; }
			set { manualDisplayName.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether the subset is interactive. An interactive subset is interactive
		/// in e.g. a details visualization.
		/// </summary>
		[ApiVersion("5.5.0")]
		public bool Interactive
		{
			get { return this.interactive.Value; }
			set { this.interactive.Value = value; }
		}

		/// <summary>
		/// Implemented by subclasses to provide information about any auto-generated display name.
		/// </summary>
		protected virtual string DisplayNameCore
		{
			// The base gives no generated name, so a subclass that doesn't override this shows an
			// empty DisplayName until a manual name is set.
			get { return String.Empty; }
		}

		/// <summary>
		/// Implemented by subclasses to configure the plot data for this subset.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal abstract void ConfigurePlotData(PlotDataConfigurationBuilder conf, string name, IEnumerable<DataMarkingSelection> detailsVisMarkings, DataSelectionCombinationMethod markingCombinationMethod, string ambientWhereClause);

		/// <summary>
		/// This returns a duplicate of the whole subtree, so the copy can be added to another
		/// collection without sharing nodes with this one.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal VisualizationSubset Copy()
		{
			return DuplicateSubtree<VisualizationSubset>();
		}

		/// <summary>
		/// Returns whether the provided subset has the same properties. Should not check references, bindings, etc.
		/// </summary>
		internal virtual bool SameAs(VisualizationSubset otherSubset)
		{
			// Only these three values are compared. A subclass with more state must override this
			// and call the base, or InitFrom will take differing subsets as equal and skip the
			// copy.
			if (this.manualDisplayName.Value != otherSubset.manualDisplayName.Value ||
				this.enabled.Value != otherSubset.enabled.Value ||
				this.interactive.Value != otherSubset.interactive.Value)
			{
				return false;
			}
			return true;
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base data has to be written first, matching the base(info, context) call in the
			// deserialization constructor.
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.manualDisplayName);
			SerializeProperty(info, context, this.enabled);
			SerializeProperty(info, context, this.interactive);
		}
	}
}
