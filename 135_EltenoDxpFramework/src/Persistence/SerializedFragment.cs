using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// A serialized fragment containing zero or more fragment holes, see <see cref="FragmentHoleInfo"/>.
	/// </summary>
	/// <typeparam name="T">The persisted type of the fragment content.</typeparam>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal class SerializedFragment<T> : ISerializable
	{
		/// <summary>
		/// Name of the embedded resource that carries the content bytes.
		/// </summary>
		internal const string ContentBytesEmbeddedResourceName = "ContentBytes";

		/// <summary>
		/// The fragment content bytes.
		/// </summary>
		internal byte[] contentBytes;
		FragmentHoleInfo[] fragmentHoles;
		KeyValuePair<long, EmbeddedResource>[] fragmentEmbeddedResources;

		/// <summary>
		/// Retreives child Fragments
		/// </summary>
		/// <returns>List of child Fragmens</returns>
		public FragmentHoleInfo[] GetHoles()
		{
			return fragmentHoles;
		}

		/// <summary>
		/// Retreives child EmbeddedResources
		/// </summary>
		public KeyValuePair<long, EmbeddedResource>[] GetEmbeddedResources()
		{
			return fragmentEmbeddedResources;
		}

		/// <summary>
		/// Opens a memory stream containing content bytes of the fragment.
		/// </summary>
		/// <returns>Memory stream.</returns>
		public System.IO.Stream Open()
		{
			return new System.IO.MemoryStream(contentBytes);
		}

		/// <summary>
		/// Constructs an instance.
		/// </summary>
		internal SerializedFragment(byte[] content, FragmentHoleInfo[] holes, KeyValuePair<long, EmbeddedResource>[] embeddedResources)
		{
			this.contentBytes = content;
			this.fragmentHoles = holes;
			this.fragmentEmbeddedResources = embeddedResources;
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected SerializedFragment(SerializationInfo info, StreamingContext context)
		{
			// The content arrives as an embedded resource rather than inline bytes. The key names
			// here must match those written in GetObjectData.
			var er = (EmbeddedResource)info.GetValue("contentBytes", typeof(EmbeddedResource));

			using (var stream = er.OpenRead())
			{
				contentBytes = stream.ReadSpecificLength(stream.Length);
				fragmentHoles = info.GetValue<FragmentHoleInfo[]>("fragmentHoles");
				fragmentEmbeddedResources = info.GetValue<KeyValuePair<long, EmbeddedResource>[]>("fragmentEmbeddedResources");
			}
		}

		/// <summary>
		/// Serializes this instance into SerializationInfo object.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The bytes are written by a callback when the resource itself is written, so
			// contentBytes must still be set at that time.
			var emb = new EmbeddedResource(ContentBytesEmbeddedResourceName, (stream) =>
			{
				stream.Write(contentBytes, 0, contentBytes.Length);
			});
			info.AddValue("contentBytes", emb);
			info.AddValue("fragmentHoles", fragmentHoles);
			info.AddValue("fragmentEmbeddedResources", fragmentEmbeddedResources);
		}

	}

	/// <summary>
	/// The fragment holes and embedded resources scheduled in a serialization context.
	/// </summary>
	class SerializedFragmentContext
	{
		private FragmentHoleInfo[] fragmentHoles;
		private KeyValuePair<long, EmbeddedResource>[] fragmentEmbeddedResources;

		/// <summary>
		/// Retreives child Fragments
		/// </summary>
		/// <returns>List of child Fragmens</returns>
		public FragmentHoleInfo[] GetHoles()
		{
			return fragmentHoles;
		}

		/// <summary>
		/// Retreives child EmbeddedResources
		/// </summary>
		public KeyValuePair<long, EmbeddedResource>[] GetEmbeddedResources()
		{
			return fragmentEmbeddedResources;
		}

		internal SerializedFragmentContext(SerializationContext serializationContext)
		{
			// A snapshot taken at construction; holes or resources scheduled afterwards are not
			// included.
			this.fragmentHoles = serializationContext.GetScheduledHoles();
			this.fragmentEmbeddedResources = serializationContext.GetScheduledEmbeddedResources();
		}
	}
}
