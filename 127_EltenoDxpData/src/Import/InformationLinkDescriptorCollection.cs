using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// This class represents a collection of descriptors for information link elements.
	/// Instances of this class are returned by the <see cref="Elteno.Dxp.Data.Import.InformationLinkLibrary"/> class.
	/// The collection is loaded lazily. If you want to load the collection synchronously you can iterate
	/// over it. If you want to load it asynchronously you can use
	/// the `begin*` and `end*` methods in <see cref="Elteno.Dxp.Data.Import.InformationLinkLibrary"/>.
	/// </summary>
	[ApiVersion("2.2.0")]
	public sealed class InformationLinkDescriptorCollection : IEnumerable<InformationLinkDescriptor>
	{
		private Guid[] identifiers;
		private InformationLinkDescriptor[] descriptors;

		private readonly int chunkSize = 50;
		
		[DoNotUseOutsideAssembly]
		internal InformationLinkDescriptorCollection(InternalInformationModelManager manager, IList<Guid> identifiers)
		{
			Manager = manager;
			this.identifiers = new Guid[identifiers.Count];
			identifiers.CopyTo(this.identifiers, 0);
			this.descriptors = new InformationLinkDescriptor[identifiers.Count];
			LoadChunk(0);
		}
		
		private InternalInformationModelManager Manager { get; set; }

		/// <summary>
		/// Loads the chunk starting at pos and returns the descriptor at pos, which may be null.
		/// Results are placed by their position in the returned list, so this assumes the manager
		/// returns elements in the order the ids were asked for. Elements that are not information
		/// links leave their slot null.
		/// </summary>
		private InformationLinkDescriptor LoadChunk(int pos)
		{
			if (Count == 0)
				return null;

			IList<Guid> tmp = new List<Guid>();
			// For example, with 120 ids and pos 100 the chunk covers ids 100 to 119.
			for (int i = pos; i < Math.Min(Count, pos + chunkSize); i++)
				tmp.Add(identifiers[i]);

			try
			{
				IList<InformationModelElement> elements = Manager.LoadElements(tmp);
				for (int i = 0; i < elements.Count; i++)
				{
					InformationModelElement element = elements[i];
					if (element as InformationLinkElement != null)
					{
						descriptors[pos + i] = new InformationLinkDescriptor((InformationLinkElement)element, Manager);
					}
				}

				return descriptors[pos];
			}
			catch (InformationModelException e)
			{
				throw new ImportException("Search failed", e);
			}
		}

		/// <summary>
		/// Gets the first descriptor in the collection or null if the collection
		/// is empty.
		/// </summary>
		[ApiVersion("2.2.0")]
		public InformationLinkDescriptor First
		{
			[ApiVersion("2.2.0")]
			get { return Count == 0 ? null : descriptors[0]; }
		}

		/// <summary>
		/// Gets the number of descriptors in this collection.
		/// </summary>
		[ApiVersion("2.2.0")]
		public int Count
		{
			[ApiVersion("2.2.0")]
			get { return identifiers.Length; }
		}

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		/// <returns>An enumerator over the descriptors.</returns>
		[ApiVersion("2.2.0")]
		public IEnumerator<InformationLinkDescriptor> GetEnumerator()
		{
			for (int i = 0; i < descriptors.Length; i++)
			{
				// A slot that is still null makes this reload its chunk. Ids that are not
				// information links therefore cost a server call on every pass and still yield
				// null.
				yield return descriptors[i] == null ? LoadChunk(i) : descriptors[i];
			}
		}

		[ApiVersion("2.2.0")]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
