/*
 * Holds a named, read-only list of short formatting symbols, kept sorted from the highest exponent
 * to the lowest. The sort comes from ShortFormattingSymbol.CompareTo, which negates the exponent
 * comparison. Construction rejects an empty list, and rejects any two symbols that share their
 * text or their exponent. The Standard scheme is built fresh on every access and tagged with a
 * fixed id. A scheme carrying that id answers Symbols with the standard symbols instead of its own
 * list. Serialization stores the id, the name and the symbol array, and a second list sorted by
 * symbol length is cached on first use.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Properties;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Data.Formatters
{
	/// <summary>
	/// Defines a list of short formatting symbols, each with a symbol and associated exponent.
	/// </summary>
	[Serializable]
	[PersistenceVersion(4, 20)]
	[ApiVersion("2.2.0")]
	public sealed class ShortFormattingSymbolScheme : ISerializable
	{
		/// <summary>
		/// Id given only to schemes made by Standard. Symbols and EqualsByStandardId use it to
		/// recognise them.
		/// </summary>
		private const string StandardSchemeId = "Elteno.ShortFormattingSymbolScheme.Standard";

		private readonly string standardId;
		private readonly string name;
		private readonly IList<ShortFormattingSymbol> symbols;

		/// <summary>
		/// Both caches are NonSerialized, so they are null after deserialization and are rebuilt
		/// lazily on first access.
		/// </summary>
		[NonSerialized]
		private IList<ShortFormattingSymbol> standardSymbols;

		[NonSerialized]
		private List<ShortFormattingSymbol> symbolsByLength;

		/// <summary>
		/// Constructor. Creates a new short formatting symbol scheme with the specified name and symbol list.
		/// </summary>
		/// <param name="name">The localized name of the scheme.</param>
		/// <param name="symbols">List of short formatting symbols.</param>
		[ApiVersion("2.2.0")]
		public ShortFormattingSymbolScheme(string name, IList<ShortFormattingSymbol> symbols)
			: this(null, name, symbols)
		{
		}

		/// <summary>
		/// Constructor for C++ copying.
		/// </summary>
		/// <param name="scheme"></param>
		internal ShortFormattingSymbolScheme(ShortFormattingSymbolScheme scheme)
			: this(scheme.standardId, scheme.name, scheme.WritableListCopy)
		{
		}

		/// <summary>
		/// Validation runs before any field is set. The caller's list is copied before sorting, so
		/// the caller's list is never reordered. Example: given K at 3 and M at 6, the stored order
		/// is M then K. A list with "K" at 3 and "T" at 3 is rejected because the exponents match.
		/// </summary>
		private ShortFormattingSymbolScheme(string standardId, string name, IList<ShortFormattingSymbol> symbols)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			Robustness.ValidateArgumentNotNull("symbols", symbols);
			if (symbols.Count == 0)
			{
				throw new ArgumentException("The specified symbol list must not be empty.", "symbols");
			}
			if (HasDuplicateSymbols(symbols))
			{
				throw new ArgumentException("The specified symbol list must not have duplicate item.", "symbols");
			}

			this.standardId = standardId;
			this.name = name;
			List<ShortFormattingSymbol> sortedSymbols = new List<ShortFormattingSymbol>(symbols);
			sortedSymbols.Sort();
			this.symbols = sortedSymbols.AsReadOnly();
		}

		#region ISerialiable members and PersistenceVersion

		/// <summary>
		/// If the stream has no StandardId entry, GetString throws SerializationException, and the
		/// scheme is read as a non-standard one. The symbols are neither revalidated nor resorted
		/// here. GetObjectData writes the already sorted list, so the stored order comes back.
		/// </summary>
		private ShortFormattingSymbolScheme(SerializationInfo info, StreamingContext context)
		{
			try
			{
				this.standardId = info.GetString("StandardId");
			}
			catch (SerializationException)
			{
				this.standardId = null;
			}
			this.name = info.GetString("Name");
			this.symbols = (ShortFormattingSymbol[])info.GetValue("List", typeof(ShortFormattingSymbol[]));
		}

		#endregion

		/// <summary>
		/// Gets the standard short formatting scheme containing the symbols "M" and 'K'.
		/// </summary>
		[ApiVersion("2.2.0")]
		public static ShortFormattingSymbolScheme Standard
		{
			[ApiVersion("2.2.0")]
			get
			{
				// The two symbols come from resources with exponents 6 and 3, and the constructor
				// sorts them regardless of the order they are added in.
				List<ShortFormattingSymbol> symbols = new List<ShortFormattingSymbol>(2);
				symbols.Add(new ShortFormattingSymbol(Properties.Resources.ShortFormattingSymbolStandardExponent6, 6));
				symbols.Add(new ShortFormattingSymbol(Properties.Resources.ShortFormattingSymbolStandardExponent3, 3));

				return new ShortFormattingSymbolScheme(StandardSchemeId, Properties.Resources.ShortFormattingSymbolStandardName, symbols);
			}
		}

		/// <summary>
		/// Gets the name of the scheme.
		/// </summary>
		[ApiVersion("2.2.0")]
		public string Name
		{
			[ApiVersion("2.2.0")]
			get { return name; }
		}

		/// <summary>
		/// Gets the symbols list.
		/// </summary>
		[ApiVersion("2.2.0")]
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public IList<ShortFormattingSymbol> Symbols
		{
			[ApiVersion("2.2.0")]
			get
			{
				// For a standard scheme, the symbols of a freshly built Standard are returned and
				// cached on this instance. The stored list is ignored, so the symbols always
				// follow the current resources.
				if (StandardId != null)
				{
					if (this.standardSymbols == null)
					{
						this.standardSymbols = ShortFormattingSymbolScheme.Standard.symbols;
					}
					return this.standardSymbols;
				}
				return this.symbols;
			}
		}

		internal string StandardId
		{
			get { return this.standardId; }
		}

		[DoNotUseOutsideAssembly]
		internal IList<ShortFormattingSymbol> SymbolsByLength
		{
			get
			{
				if (this.symbolsByLength == null)
				{
					// Copies Symbols and orders it longest text first, so "Mn" comes before "K".
					// List.Sort is not stable, so symbols of equal length may appear in any order.
					this.symbolsByLength = new List<ShortFormattingSymbol>(Symbols);

					this.symbolsByLength.Sort(delegate(ShortFormattingSymbol a, ShortFormattingSymbol b)
					{ return b.Symbol.Length.CompareTo(a.Symbol.Length); });
				}
				return this.symbolsByLength;
			}
		}

		/// <summary>
		/// Deep copy of the stored list, not of Symbols. Each element goes through the
		/// ShortFormattingSymbol copy constructor, which validates the symbol and exponent again.
		/// </summary>
		internal List<ShortFormattingSymbol> WritableListCopy
		{
			get
			{
				List<ShortFormattingSymbol> copy = new List<ShortFormattingSymbol>(symbols.Count);
				foreach (ShortFormattingSymbol symbol in symbols)
				{
					copy.Add(new ShortFormattingSymbol(symbol));
				}
				return copy;
			}
		}

		#region Public Methods

		/// <summary>
		/// Checks if this object is equal to the one specified.
		/// </summary>
		/// <param name="obj">The object to check equality with.</param>
		[ApiVersion("2.2.0")]
		public override bool Equals(object obj)
		{
			// Compares the names, then the symbol lists position by position. Because both lists
			// are sorted by exponent, the order originally passed to the constructor does not
			// matter. StandardId is not compared.
			if (obj == null || this.GetType() != obj.GetType())
				return false;

			ShortFormattingSymbolScheme sfss = (ShortFormattingSymbolScheme)obj;

			if (Name != sfss.Name || Symbols.Count != sfss.Symbols.Count)
				return false;

			IList<ShortFormattingSymbol> compSymbols = sfss.Symbols;

			for (int i = 0; i < Symbols.Count; i++)
			{
				if (!symbols[i].Equals(compSymbols[i]))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Returns a hash code for this object.
		/// </summary>
		[ApiVersion("2.2.0")]
		public override int GetHashCode()
		{
			unchecked
			{
				// Combines the name and each stored symbol in their sorted order, multiplying by
				// 37 at each step inside unchecked so overflow wraps.
				int hash = 23;
				hash = hash * 37 + this.name.GetHashCodeOrdinal();
				foreach (ShortFormattingSymbol symbol in symbols)
				{
					hash = hash * 37 + symbol.GetHashCode();
				}
				return hash;
			}
		}

		/// <summary>
		/// <see cref="System.Runtime.Serialization.ISerializable.GetObjectData"/>
		/// </summary>
		[ApiVersion("2.2.0")]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("StandardId", this.standardId, typeof(string));
			info.AddValue("Name", this.name, typeof(string));
			// The symbols are stored as an array, matching the array type the deserialization
			// constructor reads back.
			ShortFormattingSymbol[] symbolsArray = new ShortFormattingSymbol[this.symbols.Count];
			this.symbols.CopyTo(symbolsArray, 0);
			info.AddValue("List", symbolsArray, typeof(ShortFormattingSymbol[]));
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// True only when both schemes carry a non-null id and the ids match. Two custom schemes
		/// never match here, even when their symbols are identical.
		/// </summary>
		internal bool EqualsByStandardId(ShortFormattingSymbolScheme other)
		{
			return StandardId != null && other.StandardId != null && object.Equals(StandardId, other.StandardId);
		}

		#endregion

		/// <summary>
		/// Compares every pair of distinct instances. EqualsPartially reports a duplicate when the
		/// texts match ordinally or when the exponents are equal.
		/// </summary>
		private static bool HasDuplicateSymbols(IList<ShortFormattingSymbol> symbols)
		{
			foreach (ShortFormattingSymbol symbol1 in symbols)
			{
				foreach (ShortFormattingSymbol symbol2 in symbols)
				{
					if (!ReferenceEquals(symbol1, symbol2))
					{
						if (symbol1.EqualsPartially(symbol2))
						{
							return true;
						}
					}
				}
			}
			return false;
		}
	}
}
