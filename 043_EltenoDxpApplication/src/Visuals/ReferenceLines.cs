/*
 * Holds a plot's reference-line state as a document node with two read-only children, a legend
 * item and a reference line collection. Both are created together by the default constructor, and
 * both are written and read back under the same private property names during serialization.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A collection of <see cref="ReferenceLines"/> belonging to a plot.
	/// </summary>
	#pragma warning disable 618
	[Obsolete("Use FittingModels instead.")]
	[ApiVersion("2.0")]
	[Serializable]
	[PersistenceVersion(2, 0)]
	public sealed class ReferenceLines : DocumentNode
	{
		private readonly LegendReferenceLinesItem legendItem;
		private readonly ReferenceLineCollection items;

		#pragma warning restore 618

		/// <summary>
		/// INTERNAL: Default constructor.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ReferenceLines()
		{
			// The legend item is built with false passed to its constructor. Registering each
			// child as a read-only property assigns the readonly fields through out parameters, so
			// neither child is swapped after construction.
			CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new LegendReferenceLinesItem(false), out legendItem);
			CreateReadOnlyProperty(PrivatePropertyNames.Items, new ReferenceLineCollection(), out items);
		}

		/// <summary>
		/// Reads both children back under the same names that GetObjectData writes them with, so
		/// changing a name in PrivatePropertyNames would stop stored documents from loading those
		/// children.
		/// </summary>
		private ReferenceLines(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out legendItem);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Items, out items);
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, legendItem);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Items, items);
		}

		/// <summary>
		/// Gets the legend item for the reference lines.
		/// </summary>
		#pragma warning disable 618
		[Obsolete("Use FittingModels instead.")]
		public LegendReferenceLinesItem LegendItem
		{
			[ApiVersion("2.0")]
			get => legendItem;
		}
		#pragma warning restore 618

		/// <summary>
		/// Gets all reference lines for this plot.
		/// </summary>
		#pragma warning disable 618
		[Obsolete("Use FittingModels instead.")]
		public ReferenceLineCollection Items
		{
			[ApiVersion("2.0")]
			get => items;
		}
		#pragma warning restore 618

		/// <summary>
		/// These names both register the children and key them in the serialized data.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName LegendItem = CreatePropertyName("LegendItem");
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}
	}
}
