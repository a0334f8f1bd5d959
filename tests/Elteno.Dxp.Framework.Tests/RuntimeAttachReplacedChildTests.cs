using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// A node that replaces its part while its subtree is configured for runtime attach, as a
	/// runtime property's computed node may do in OnConfigure.
	/// </summary>
	public class RuntimeAttachReplacedChildTests
	{
		[Serializable]
		[PersistenceVersion(1, 0)]
		public sealed class Leaf : DocumentNode
		{
			public Leaf() { }

			private Leaf(SerializationInfo info, StreamingContext context) : base(info, context) { }
		}

		[Serializable]
		[PersistenceVersion(1, 0)]
		public sealed class Part : DocumentNode
		{
			public new abstract class PropertyNames : DocumentNode.PropertyNames
			{
				protected PropertyNames() : base() { }

				public static readonly PropertyName Leaf = CreatePropertyName("Leaf");
			}

			private readonly UndoableProperty<Leaf> leaf;

			public Part(Leaf leaf)
			{
				CreateProperty(PropertyNames.Leaf, out this.leaf, leaf);
			}

			private Part(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				DeserializeProperty(info, context, PropertyNames.Leaf, out this.leaf);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				SerializeProperty(info, context, this.leaf);
			}
		}

		[Serializable]
		[PersistenceVersion(1, 0)]
		public sealed class Whole : DocumentNode
		{
			public new abstract class PropertyNames : DocumentNode.PropertyNames
			{
				protected PropertyNames() : base() { }

				public static readonly PropertyName Part = CreatePropertyName("Part");
			}

			private readonly UndoableProperty<Part> part;

			public Whole(Part part)
			{
				CreateProperty(PropertyNames.Part, out this.part, part);
			}

			private Whole(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				DeserializeProperty(info, context, PropertyNames.Part, out this.part);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				SerializeProperty(info, context, this.part);
			}

			protected override void OnConfigure()
			{
				this.part.Value = new Part(new Leaf());
			}
		}

		[Fact]
		public void TheReplacedPartIsDisposedWithItsLeaf()
		{
			var leaf = new Leaf();
			var part = new Part(leaf);
			var whole = new Whole(part);

			((IDocumentNode)whole).ConfigureAndRuntimeAttach();

			Assert.Equal(InternalNodeState.Disposed, ((INode)part).InternalNodeState);
			Assert.Equal(InternalNodeState.Disposed, ((INode)leaf).InternalNodeState);
		}
	}
}
