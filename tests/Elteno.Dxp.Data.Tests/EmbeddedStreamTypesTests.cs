/*
 * Checks that index maps and data buffers written into an embedded resource stream read back the
 * same, and that a stream holding any other object is refused with a SerializationException before
 * that object is built. Holding writes the graphs into one resource. ReadBack sends a map through
 * ImmutableRowIndexMap's serialized form and back. ManyToManyFrom and DeserializeBuffers reach
 * non-public members through reflection. The static Note.Built flag is shared state that each
 * refusal test resets first and checks last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.Persistence;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The index maps and data buffers that a document embeds as streams read back as they were
	/// written, and an object of a type that is never written there is refused before it is built.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class EmbeddedStreamTypesTests
	{
		/// <summary>A serializable class that notes when it is built from a stream.</summary>
		[Serializable]
		public sealed class Note : ISerializable
		{
			/// <summary>
			/// Only the deserialization constructor sets this, so it stays false when a read
			/// refuses the Note unbuilt; being static, it relies on the collection running these
			/// tests one at a time.
			/// </summary>
			public static bool Built;

			public Note()
			{
			}

			/// <summary>
			/// BinaryFormatter calls this constructor for an ISerializable type when it builds the
			/// object from a stream.
			/// </summary>
			private Note(SerializationInfo info, StreamingContext context)
			{
				Built = true;
			}

			public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
			}
		}

		/// <summary>
		/// The graphs are serialized one after another into a single stream, in the order given.
		/// </summary>
		private static EmbeddedResource Holding(params object[] graphs)
		{
			var resource = new EmbeddedResource("test");
			// Disposing the write stream before returning the resource means every graph has been
			// written when a test reads it.
			using (Stream stream = resource.OpenWrite())
			{
				foreach (object graph in graphs)
				{
					new BinaryFormatter().Serialize(stream, graph);
				}
			}
			return resource;
		}

		/// <summary>
		/// The same persistence context is used for writing and reading, so both go through the
		/// save path.
		/// </summary>
		private static readonly StreamingContext Persistence = new StreamingContext(StreamingContextStates.Persistence, new object());

		/// <summary>
		/// The map is wrapped, written into a SerializationInfo, and then read back by the given
		/// type, as a saved document would restore it.
		/// </summary>
		private static IRowIndexMap ReadBack(IRowIndexMap map, Type type)
		{
			var info = new SerializationInfo(typeof(ImmutableRowIndexMap), new FormatterConverter());
			((ISerializable)ImmutableRowIndexMap.Wrap(map)).GetObjectData(info, Persistence);
			return ImmutableRowIndexMap.DeserializeEmbeddedIndexMap(info, type);
		}

		private static int[][] Mappings(IRowIndexMap map)
		{
			return Enumerable.Range(0, map.BaseRowCount).Select(i => map.GetDerivedRowIndexes(i).ToArray()).ToArray();
		}

		/// <summary>
		/// The constructor is non-public, so reflection calls it.
		/// </summary>
		private static ManyToManyRowIndexMap ManyToManyFrom(SerializationInfo info)
		{
			try
			{
				return (ManyToManyRowIndexMap)Activator.CreateInstance(typeof(ManyToManyRowIndexMap),
					BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { info, Persistence }, null);
			}
			catch (TargetInvocationException e)
			{
				// Reflection wraps the constructor's exception in a TargetInvocationException, so
				// the inner one is thrown for Assert.Throws to see its real type.
				throw e.InnerException;
			}
		}

		private static void DeserializeBuffers(DataManager manager, string[] identifiers, EmbeddedResource resource)
		{
			try
			{
				typeof(DataManager).GetMethod("DeserializeEmbeddedBuffers", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(manager, new object[] { identifiers, resource });
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		[Fact]
		public void IndexMapsReadBackFromTheirEmbeddedStreams()
		{
			DataDocument.Run(document =>
			{
				// Maps of 4 and of 40 entries both read back; the 40 run from 39 down to 0.
				var fewValues = new IndexMap(new[] { 1, 0, 2, 1 });
				Assert.Equal(new[] { 1, 0, 2, 1 }, Enumerable.Range(0, 4).Select(ReadBack(fewValues, typeof(IndexMap)).GetDerivedRowIndex));
				int[] manyValues = Enumerable.Range(0, 40).Select(i => 39 - i).ToArray();
				Assert.Equal(manyValues, Enumerable.Range(0, 40).Select(ReadBack(new IndexMap(manyValues), typeof(IndexMap)).GetDerivedRowIndex));
				Assert.Equal(5, ReadBack(new IdentityIndexMap(5), typeof(IdentityIndexMap)).BaseRowCount);
				var manyToMany = new ManyToManyRowIndexMap(new[] { new IndexSet(3, new[] { 0, 2 }), new IndexSet(3, new[] { 1 }) });
				Assert.Equal(Mappings(manyToMany), Mappings(ReadBack(manyToMany, typeof(ManyToManyRowIndexMap))));

				// This also reads the many-to-many map from its own GetObjectData through its
				// constructor, without the wrapper.
				var info = new SerializationInfo(typeof(ManyToManyRowIndexMap), new FormatterConverter());
				manyToMany.GetObjectData(info, Persistence);
				Assert.Equal(Mappings(manyToMany), Mappings(ManyToManyFrom(info)));
			});
		}

		[Fact]
		public void AnObjectOtherThanAnIndexMapIsRefusedUnbuilt()
		{
			DataDocument.Run(document =>
			{
				Note.Built = false;
				var info = new SerializationInfo(typeof(ImmutableRowIndexMap), new FormatterConverter());
				// A Note sits where the reader expects an IndexMap.
				info.AddValue("EmbeddedResource", Holding(new Note()), typeof(EmbeddedResource));
				Assert.Throws<SerializationException>(() => ImmutableRowIndexMap.DeserializeEmbeddedIndexMap(info, typeof(IndexMap)));

				info = new SerializationInfo(typeof(ManyToManyRowIndexMap), new FormatterConverter());
				info.AddValue("EmbeddedBaseToMap", Holding(new Note()));
				Assert.Throws<SerializationException>(() => ManyToManyFrom(info));
				// One check after both reads covers both refusals.
				Assert.False(Note.Built);
			});
		}

		[Fact]
		public void BuffersReadBackFromTheirEmbeddedStream()
		{
			DataDocument.Run(document =>
			{
				// One value of each kind listed here, binary large object included, goes into an
				// untyped buffer.
				var values = new List<object> { 1, "a", 2.5, new DateTime(2024, 1, 2), TimeSpan.FromHours(1), 3m, true, 4L, BinaryLargeObject.Create(new byte[] { 7 }) };
				DataBuffer<int> numbers = new DataBufferBuilder<int>(new[] { 3, 1, 2 }, false).Build();
				DataBuffer<string> names = new DataBufferBuilder<string>(new[] { "b", "a" }, false).Build();
				// Sorting before the write shows the sorted order is what reads back: "a" then
				// "b".
				names.Sort();
				var days = new PageableList<DateTime>(new[] { new DateTime(2024, 1, 2), new DateTime(2024, 1, 3) });
				days.SetReadOnly();

				// The identifiers are listed in the same order as the graphs written to the
				// stream.
				DeserializeBuffers(document.Data, new[] { "values", "numbers", "names", "days" }, Holding(values, numbers, names, days));

				Assert.Equal(values, document.Data.DataBufferCache.GetBuffer("values").Cast<object>());
				Assert.Equal(new object[] { 3, 1, 2 }, document.Data.DataBufferCache.GetBuffer("numbers").Cast<object>());
				Assert.Equal(new object[] { "a", "b" }, document.Data.DataBufferCache.GetBuffer("names").Cast<object>());
				Assert.Equal(days.Cast<object>(), document.Data.DataBufferCache.GetBuffer("days").Cast<object>());
			});
		}

		[Fact]
		public void AnObjectOtherThanABufferIsRefusedUnbuilt()
		{
			DataDocument.Run(document =>
			{
				Note.Built = false;
				Assert.Throws<SerializationException>(() => DeserializeBuffers(document.Data, new[] { "note" }, Holding(new Note())));
				Assert.False(Note.Built);
			});
		}
	}
}
