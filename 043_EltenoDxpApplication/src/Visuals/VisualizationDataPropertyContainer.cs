/*
 * Collects, at construction, every node under a visualization that implements
 * IDefinesImplicitDataProperties, together with the union of the property names those nodes
 * declare. It then answers name checks and property lookups from what it collected. The
 * constructor walks the visualization's subtree recursively, skipping nested visualizations. It
 * fills a case-insensitive name set and an ordered list of definer nodes, and both are stored as
 * document properties and serialized. PropertyExists consults only the name set, while GetProperty
 * and GetProperties query each definer in walk order.
 */
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
	[NotPersisted]
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal class VisualizationDataPropertyContainer : DocumentNode
	{
		#region Fields

		/// <summary>
		/// Definer nodes in the order the tree walk reached them. GetProperty returns the first
		/// non-null answer, so this order decides which definer wins when two declare the same
		/// name.
		/// </summary>
		private readonly UndoableCrossReferenceList<DocumentNode> propertyDefiners;
		/// <summary>
		/// Read-only after construction, so it keeps the names gathered when the container was
		/// built.
		/// </summary>
		private readonly ImmutableSet<string> implicitProperties;

		#endregion

		#region Constructors

		public VisualizationDataPropertyContainer(Visualization visualization)
		{
			this.CreateProperty(PrivatePropertyNames.PropertyDefiners, out this.propertyDefiners);

			// Names are compared ignoring case, so "Sales" and "SALES" count as one entry.
			var set = new ImmutableSetBuilder<string>(StringComparer.OrdinalIgnoreCase);
			// The visualization is passed both as the root and as the starting node, so the root
			// itself is not treated as a nested visualization.
			GetImplicitProperties(visualization, visualization, set, this.propertyDefiners);
			this.CreateReadOnlyProperty(PrivatePropertyNames.ImplicitProperties, set.Build(), out this.implicitProperties);
		}

		#endregion

		#region Methods

		private VisualizationDataPropertyContainer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.DeserializeProperty(info, context, PrivatePropertyNames.PropertyDefiners, out this.propertyDefiners);
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ImplicitProperties, out this.implicitProperties);
		}

		/// <summary>
		/// Answered from the name set alone; definers are not queried.
		/// </summary>
		public bool PropertyExists(string name)
		{
			return this.implicitProperties.Contains(name);
		}

		public IDataProperty GetProperty(string name)
		{
			foreach (IDefinesImplicitDataProperties d in this.propertyDefiners)
			{
				var property = d.GetProperty(name);
				if (property != null)
				{
					return property;
				}
			}

			return null;
		}

		public IEnumerable<IDataProperty> GetProperties()
		{
			foreach (IDefinesImplicitDataProperties d in this.propertyDefiners)
			{
				foreach (var p in d.GetProperties())
				{
					yield return p;
				}
			}
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.propertyDefiners);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ImplicitProperties, this.implicitProperties);
		}

		private static void GetImplicitProperties(Visualization visualization, Node node, ImmutableSetBuilder<string> propertyNames, IList<DocumentNode> propertyDefiners)
		{
			// A nested visualization ends this branch so its properties are not mixed in; the root
			// passes because it equals visualization.
			if (node is Visualization && visualization != node)
			{
				return;
			}

			var definer = node as IDefinesImplicitDataProperties;
			if (definer != null)
			{
				propertyNames.AddRange(definer.GetPropertyNames());
				propertyDefiners.Add((DocumentNode)node);
			}

			// Recurses into each child depth-first, so a parent definer is appended before its
			// descendants.
			node.ForEachChild(child =>
							  {
								  GetImplicitProperties(visualization, child, propertyNames, propertyDefiners);
							  }, false);
		}

		#endregion

		#region Classes

		private abstract class PrivatePropertyNames : PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}
			#region Properties

			public static readonly PropertyName PropertyDefiners = CreatePropertyName("PropertyDefiners");

			public static readonly PropertyName ImplicitProperties = CreatePropertyName("ImplicitProperties");

			#endregion
		}

		#endregion
	}
}
