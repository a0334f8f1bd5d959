using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access.Libraries {

	/// <summary>A mapping of resource names to values (mainly URLs) for display purpose in a data library.</summary>
	[DataAccessApi]
	public sealed class AdapterLibraryResources {

		/// <summary>Default empty data library resources.</summary>
		public static readonly AdapterLibraryResources Default = new(new Dictionary<string, string>());

		/// <summary>The value to display for the 'empty library' description shown the assistant when clicking a library with no items.</summary>
		public static readonly Resource EmptyLibraryDescription = new(nameof(EmptyLibraryDescription), () => Elteno.Dxp.Data.Access.Properties.Resources.AdapterLibrary_EmptyLibraryDescription);

		/// <summary>The value (URI) to display for the 'empty library' link shown the assistant when clicking a library with no items.</summary>
		public static readonly Resource EmptyLibraryLink = new(nameof(EmptyLibraryLink));

		/// <summary>The value to display for the 'empty library' link text shown the assistant when clicking a library with no items.</summary>
		public static readonly Resource EmptyLibraryLinkText = new(nameof(EmptyLibraryLinkText));

		/// <summary>The value to display for the 'empty library' link shown the assistant when clicking a library with no items. The string is an SVG icon.</summary>
		public static readonly Resource EmptyLibrarySvg = new(nameof(EmptyLibrarySvg));

		/// <summary>The value to display as the details message of an empty library.</summary>
		public static readonly Resource EmptyDetailsMessage = new(nameof(EmptyDetailsMessage));

		/// <summary>The value to display for the 'Drag and drop a library item to this area or click the <code>{0}</code> button to open a library item for data selection.' when open a library item in the data assistant.</summary>
		public static readonly Resource OpenLibraryItemDescriptionFormat = new(nameof(OpenLibraryItemDescriptionFormat), () => Elteno.Dxp.Data.Access.Properties.Resources.AdapterLibrary_OpenItemDescriptionFormat);

		/// <summary>The value to display for the 'Sign-in required' information message.</summary>
		public static readonly Resource SignInRequiredMessage = new(nameof(SignInRequiredMessage), () => Elteno.Dxp.Data.Access.Properties.Resources.AdapterLibrary_SignInRequiredMessage);

		/// <summary>The value to display for the 'Sign-in required' description.</summary>
		public static readonly Resource SignInRequiredDescription = new(nameof(SignInRequiredDescription));

		/// <summary>The value (URI) to display for the 'Sign-in required' help link.</summary>
		public static readonly Resource SignInRequiredHelpLink = new(nameof(SignInRequiredHelpLink));

		/// <summary>The value to display for the 'Sign-in required' help link text.</summary>
		public static readonly Resource SignInRequiredHelpLinkText = new(nameof(SignInRequiredHelpLinkText), () => Elteno.Dxp.Data.Access.Properties.Resources.AdapterLibrary_SignInHelpLinkText);

		/// <summary>The value to display for the 'Sign-in required' button with the 'Sign In' text.</summary>
		public static readonly Resource SignInButtonText = new(nameof(SignInButtonText), () => Elteno.Dxp.Data.Access.Properties.Resources.AdapterLibrary_SignInButtonText);

		/// <summary>Represents a resource piece of information such as the name and a delegate to an (optional) default value.</summary>
		public sealed class Resource {

			internal string Name { get; }

			internal Func<string> DefaultLocalizedValue { get; }

			internal Resource(string name, Func<string> defaultLocalizedValue = null) {
				Name = name;
				DefaultLocalizedValue = defaultLocalizedValue;
			}
		}

		/// <summary>Builds a <see cref="AdapterLibraryResources"/> instance.</summary>
		[DataAccessApi]
		public sealed class Builder {
			/// <summary>
			/// Keys are resource names, so setting the same resource twice keeps the last value.
			/// </summary>
			private readonly Dictionary<string, string> resources = new();

			/// <summary>Sets or gets a custom resource item.</summary>
			/// <param name="res">The resource item.</param>
			public string this[Resource res] {
				// Reading a resource that was never set throws KeyNotFoundException; defaults are
				// applied only by the built instance.
				get { return resources[res.Name]; }
				set { resources[res.Name] = value; }
			}

			/// <summary>Builds a <see cref="AdapterLibraryResources"/> instance using the current properties.</summary>
			public AdapterLibraryResources Build() {
				// The built instance keeps a reference to the builder's dictionary, so resources
				// set after Build still show up in it.
				return new AdapterLibraryResources(resources);
			}

			[DataAccessApi]
			public static implicit operator AdapterLibraryResources(Builder b) {
				return b.Build();
			}
		}

		private readonly IReadOnlyDictionary<string, string> resources;

		internal AdapterLibraryResources(IReadOnlyDictionary<string, string> resources) {
			this.resources = resources;
		}

		/// <summary>Gets a resource item, or its default value (null if it has none) when the item is not set.</summary>
		public string this[Resource res] { get { return resources.TryGetValue(res.Name, out var val) ? val : res.DefaultLocalizedValue?.Invoke(); } }
	}
}
