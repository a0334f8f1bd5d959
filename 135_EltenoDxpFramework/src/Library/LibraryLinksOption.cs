using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Library
{
	/// <summary>
	/// Representation of the different way to build library links with.
	/// </summary>
	[ApiVersion("3.3.0")]
	public sealed class LibraryLinksOption
	{
		/// <summary>
		/// Build links with the Id to the Library Item.
		/// </summary>
		public static LibraryLinksOption Id { [ApiVersion("3.3.0")] get { return SingletonId; } }

		/// <summary>
		/// Build links with the path to the Library Item.
		/// </summary>
		public static LibraryLinksOption Path { [ApiVersion("3.3.0")] get { return SingletonPath; } }

		/// <summary>
		/// Private constructor, so only the Id and Path singletons exist.
		/// </summary>
		LibraryLinksOption(MelbeNoLink.PreferredOutput preferredOutput)
		{
			options = preferredOutput;
		}

		/// <summary>
		/// The flags here are combined with an encoding flag by LibraryLinks before building a URL.
		/// </summary>
		internal MelbeNoLink.PreferredOutput PreferredOutput { get { return options; } }

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			var other = obj as LibraryLinksOption;
			// Equality compares the flags, not the reference, so an equal option with the same
			// flags matches.
			return other != null && this.options == other.options;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			return options.GetHashCode();
		}

		static readonly LibraryLinksOption SingletonId = new LibraryLinksOption(MelbeNoLink.PreferredOutput.LibraryIdentifier);
		static readonly LibraryLinksOption SingletonPath = new LibraryLinksOption(MelbeNoLink.PreferredOutput.Path);
		readonly MelbeNoLink.PreferredOutput options;
	}
}
