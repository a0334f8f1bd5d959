/*
 * Holds the start and end characters that mark a token. ToJsonBundle and the bundle constructor
 * store each character as a one-character string keyed by its property name.
 */
using System.Globalization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access
{
	[DataAccessApi]
	public sealed class TokenSpecification
	{
		private readonly char startCharacter;
		private readonly char endCharacter;

		public TokenSpecification(char startCharacter, char endCharacter)
		{
			this.startCharacter = startCharacter;
			this.endCharacter = endCharacter;
		}

		internal TokenSpecification(JsonBundle bundle)
		{
			// Only the first character of each stored string is used, and an empty string throws
			// IndexOutOfRangeException.
			startCharacter = bundle.GetString(nameof(StartCharacter))[0];
			endCharacter = bundle.GetString(nameof(EndCharacter))[0];
		}

		public char StartCharacter
		{
			get { return startCharacter; }
		}

		public char EndCharacter
		{
			get { return endCharacter; }
		}

		internal JsonBundle ToJsonBundle()
		{
			return new JsonBundle
			{
				[nameof(StartCharacter)] = startCharacter.ToString(CultureInfo.InvariantCulture),
				[nameof(EndCharacter)] = endCharacter.ToString(CultureInfo.InvariantCulture),
			};
		}
	}
}
