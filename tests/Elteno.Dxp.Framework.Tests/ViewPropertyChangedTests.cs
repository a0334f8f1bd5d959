/*
 * Attaches a Page whose Zoom is an UndoableViewProperty starting at 100 and asks GetChanged
 * through IUndoableNodeBase with both argument values. Unchanged, neither call reports a change.
 * After Zoom is set to 150 in a transaction, GetChanged(true) does.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Whether a view property reports a change, asked for all views at once.
	/// </summary>
	public class ViewPropertyChangedTests
	{
		[Serializable]
		[PersistenceVersion(1, 0)]
		public sealed class Page : DocumentNode
		{
			public new abstract class PropertyNames : DocumentNode.PropertyNames
			{
				protected PropertyNames() : base() { }

				public static readonly PropertyName Zoom = CreatePropertyName("Zoom");
			}

			public Page()
			{
				CreateProperty(PropertyNames.Zoom, out Zoom, 100);
			}

			private Page(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				DeserializeProperty(info, context, PropertyNames.Zoom, out Zoom);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				SerializeProperty(info, context, Zoom);
			}

			internal readonly UndoableViewProperty<int> Zoom;
		}

		[Fact]
		public void AnUnchangedViewPropertyIsNotChangedInAnyView()
		{
			AttachedDocument.Run(new Page(), manager =>
			{
				// The interface reference is taken once and still sees the later change, because
				// it is the same property object.
				IUndoableNodeBase zoom = manager.Document.Zoom;

				Assert.False(zoom.GetChanged(false));
				Assert.False(zoom.GetChanged(true));

				manager.Document.Transactions.ExecuteTransaction(() => manager.Document.Zoom.Value = 150);

				Assert.True(zoom.GetChanged(true));
			});
		}
	}
}
