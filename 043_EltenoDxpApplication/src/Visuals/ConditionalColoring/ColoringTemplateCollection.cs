using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Provides a collection of Colorings.
	/// </summary>
	[Serializable]
	[ApiVersion("3.1.0")]
	[PersistenceVersion(6, 0)]
	public sealed class ColoringTemplateCollection : DocumentNode, IEnumerable<Coloring>
	{
		#region Property names
		/// <summary>
		/// Defines the property names used for XML serialization.
		/// </summary>
		[ApiVersion("3.1.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Gets a string referring to the colorings in this collection.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");

			// No public constructor.
			protected PropertyNames()
			{
			}
		}
		#endregion

		/// <summary>
		/// Colorings are keyed by their display name, so two templates in this collection never
		/// share a name; every add path runs the name through MakeUniqueName first.
		/// </summary>
		private readonly UndoableKeyedCollection<string, Coloring> items;

		[DoNotUseOutsideAssembly]
		internal ColoringTemplateCollection()
		{
			// The display name property is passed as the key, which ties lookups by name to each
			// coloring's DisplayName.
			CreateProperty(PropertyNames.Items, Coloring.PropertyNames.DisplayName, out items);
		}

		private ColoringTemplateCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items,
				Coloring.PropertyNames.DisplayName, out items);
		}

		/// <summary>
		/// Gets the number of colorings in this collection.
		/// </summary>
		public int Count
		{
			[ApiVersion("3.1.0")]
			get { return items.Count; }
		}

		/// <summary>
		/// Gets an item with a given 0-based index in this collection.
		/// </summary>
		public Coloring this[int index]
		{
			[ApiVersion("3.1.0")]
			get
			{
				return items[index];
			}
		}

		/// <summary>
		/// Gets the coloring with a given display name in this collection.  
		/// Throws an InvalidOperationException if no item with the specified name exists.
		/// </summary>
		public Coloring this[string name]
		{
			[ApiVersion("3.1.0")]
			get
			{
				return items[name];
			}
		}

		/// <summary>
		/// Adds a new standard coloring with display name specified by a desiredName parameter.
		/// If a name collision is detected, a new unique name will be generated.
		/// The actual name for the new coloring can be found by examining DisplayName of the return value.
		/// </summary>
		[ApiVersion("3.1.0")]
		public Coloring AddNew(string preferredName)
		{
			// Passing false to the constructor creates a standard coloring rather than whatever
			// the other flag value selects.
			Coloring newTemplate = new Coloring(MakeUniqueName(preferredName), false);
			items.Add(newTemplate);
			return newTemplate;
		}

		/// <summary>
		/// Adds a copy of a given coloring to this collection.  The coloring is added with the same
		/// name as the coloring copied from or, if a name collision is detected, with a generated
		/// unique name. The actual name for the new coloring can be found by examining DisplayName
		/// of the return value.
		/// </summary>
		[ApiVersion("3.1.0")]
		public Coloring AddCopy(Coloring template)
		{
			Robustness.ValidateArgumentNotNull("template", template);
			return AddCopy(template, template.DisplayName);
		}

		/// <summary>
		/// Adds a copy of a given coloring to this collection with display name specified by a 
		/// preferredName parameter. If a name collision is detected, a new unique name will be
		/// generated.  The actual name for the new coloring can be found by examining DisplayName of
		/// the return value.
		/// </summary>
		[ApiVersion("3.1.0")]
		public Coloring AddCopy(Coloring template, string preferredName)
		{
			Robustness.ValidateArgumentNotNull("template", template);
			// Copying, renaming and adding run as one transaction, so undo treats them as a single
			// step and a failure part way leaves no half-added copy.
			Transactions.ExecuteTransaction(delegate
				{
					Coloring copy = template.Copy();
					copy.DisplayName = MakeUniqueName(preferredName);
					items.Add(copy);
				});
			// The new copy is read back as the last item, which relies on Add appending at the
			// end.
			return items[Count - 1];
		}

		/// <summary>
		/// Creates a copy of a given coloring from the library and adds it to this collection. The
		/// coloring is added with the same name as the coloring copied from or, if a name collision
		/// is detected, with a generated unique name. The actual name for the new coloring can be
		/// found by examining DisplayName of the return value.
		/// </summary>
		[ApiVersion("3.1.0")]
		public Coloring AddFromLibrary(LibraryItem colorLibraryItem)
		{
			Robustness.ValidateArgumentNotNull("colorLibraryItem", colorLibraryItem);
			// The library manager comes from the document context; a collection not yet attached
			// to one has no such service and this throws.
			LibraryManager libraryManager = Context.GetService<LibraryManager>();
			if (libraryManager == null)
			{
				throw new InvalidOperationException("Failed to get LibraryManager service.");
			}

			InternalLibraryManager internalLibraryManager = libraryManager.InternalLibraryManager;

			// The library entry is looked up by the item's Id and built into a new coloring, so
			// later library edits do not reach this copy.
			Coloring coloring = Coloring.Create(internalLibraryManager.GetEntry(colorLibraryItem.Id, LibraryEntry.Fields.Properties), internalLibraryManager);
			coloring.DisplayName = MakeUniqueName(coloring.DisplayName);
			items.Add(coloring);
			return coloring;
		}

		/// <summary>
		/// Creates a coloring from a input stream and adds it to this collection. The coloring is added
		/// with its given name or, if a name collision is detected, with a generated unique name.
		/// The actual name for the new coloring can be found by examining DisplayName
		/// of the return value.
		/// </summary>
		[ApiVersion("3.1.0")]
		public Coloring AddFromStream(System.IO.Stream stream)
		{
			Coloring coloring = new Coloring();
			// The name is taken from the loaded scheme, so renaming can only happen after
			// LoadScheme has read the stream.
			coloring.LoadScheme(stream);
			coloring.DisplayName = MakeUniqueName(coloring.DisplayName);
			items.Add(coloring);
			return coloring;
		}

		/// <summary>
		/// Returns True if an item with the given display name exists in this collection, False otherwise.
		/// </summary>
		[ApiVersion("3.1.0")]
		public bool Contains(string name)
		{
			return items.ContainsKey(name);
		}

		/// <summary>
		/// Tries to get the item with the given display name. Returns true if an item was found; false otherwise.
		///</summary>
		[ApiVersion("3.1.0")]
		public bool TryGetValue(string name, out Coloring value)
		{
			return items.TryGetValue(name, out value);
		}

		/// <summary>
		/// Removes a given item from this collection.
		/// </summary>
		[ApiVersion("3.1.0")]
		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		/// <summary>
		/// Clears this collection of all colorings.
		/// </summary>
		[ApiVersion("3.1.0")]
		public void Clear()
		{
			items.Clear();
		}

		IEnumerator<Coloring> IEnumerable<Coloring>.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<Coloring>)this).GetEnumerator();
		}

		/// <summary>
		/// Replaces the template called name with a copy of the given coloring, keeping the old
		/// name and position; an unknown name is ignored without error.
		/// </summary>
		internal void UpdateTemplate(string name, Coloring newCollection)
		{
			if (!Contains(name))
			{
				return;
			}

			Transactions.ExecuteTransaction(delegate()
			{
				Coloring oldColoring = items[name];

				Coloring copy = newCollection.Copy();
				// The incoming coloring's own name is discarded so the key, and references by
				// name, stay the same.
				copy.DisplayName = oldColoring.DisplayName;

				// Removing and inserting at the same index keeps the template order; both steps
				// sit in one transaction so undo restores the old template in one step.
				int index = items.IndexOf(oldColoring);
				items.RemoveAt(index);
				items.Insert(index, copy);
			});
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, items);
		}

		private string MakeUniqueName(string name)
		{
			// A free name is returned unchanged, so a template only gets a generated name when it
			// would clash.
			if (!Contains(name))
			{
				return name;
			}

			// Only names already in this collection count as taken; the unique name is built
			// against that set.
			Set<string> takenNames = new Set<string>();
			foreach (Coloring rules in items)
			{
				takenNames.Add(rules.DisplayName);
			}
			return Data.NameString.CreateUniqueName(name, takenNames);
		}
	}
}
