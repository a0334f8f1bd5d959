using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// A mutable representation of a prompt value
	/// </summary>
	[DataAccessApi]
	public sealed class MutablePromptValue
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MutablePromptValue"/> class
		/// </summary>
		public MutablePromptValue()
		{
			// Path starts empty and cannot be replaced, only edited in place.
			Path = new List<string>();
		}

		/// <summary>
		/// Gets or sets the prompt value
		/// </summary>
		public object Value { get; set; }

		/// <summary>
		/// Gets or sets the display name
		/// </summary>
		public string DisplayName { get; set; }

		/// <summary>
		/// Gets or sets the invariant display name
		/// </summary>
		public string InvariantDisplayName { get; set; }

		/// <summary>
		/// Gets or sets the extended path where the prompt value lives
		/// </summary>
		public IList<string> Path { get; private set; }

		/// <summary>
		/// Converts this mutable prompt value to an immutable state
		/// </summary>
		public PromptValue AsImmutable()
		{
			// DisplayName and InvariantDisplayName may be null; no value is validated here.
			return new PromptValue(Value, Path, DisplayName, InvariantDisplayName);
		}
	}
}
