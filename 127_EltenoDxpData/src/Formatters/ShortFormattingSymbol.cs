using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Formatters
{
	/// <summary>
	/// Defines a short formatting symbol object with a symbol and associated exponent.
	/// </summary>
	[Serializable]
	[PersistenceVersion(4, 0)]
	[ApiVersion("2.2.0")]
	public sealed class ShortFormattingSymbol : ISerializable, IComparable<ShortFormattingSymbol>
	{
		private readonly string symbol;
		private readonly int exponent;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="symbol">The symbol within the scheme.</param>
		/// <param name="exponent">The exponent value for the symbol, usually a multiple of 3.</param>
		[ApiVersion("2.2.0")]
		public ShortFormattingSymbol(string symbol, int exponent)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("symbol", symbol);
			// The range follows double's decimal exponent limits, so 10 raised to the exponent
			// stays representable or becomes a subnormal value.
			Robustness.ValidateArgumentRange("exponent", -324, 308, exponent);

			foreach (char c in symbol)
			{
				if (!IsValidCharacter(c))
				{
					// Digits and braces are rejected because they would mix with the number text
					// or with {0} placeholders in the format patterns.
					throw new ArgumentException(Localization.Format("Character \"{0}\" is invalid.", c), "symbol");
				}
			}

			this.symbol = symbol;
			this.exponent = exponent;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="symbol">The symbol within the scheme.</param>
		[DoNotUseOutsideAssembly]
		internal ShortFormattingSymbol(ShortFormattingSymbol symbol)
			: this(symbol.Symbol, symbol.Exponent)
		{
		}

		#region ISerializable Members

		private ShortFormattingSymbol(SerializationInfo info, StreamingContext context)
		{
			// Values read from a stream are not checked again the way the public constructor
			// checks them.
			this.symbol = info.GetString("Symbol");
			this.exponent = info.GetInt32("Exponent");
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the symbol.
		/// </summary>
		[ApiVersion("2.2.0")]
		public string Symbol
		{
			[ApiVersion("2.2.0")]
			get { return symbol; }
		}

		/// <summary>
		/// Gets the exponent.
		/// </summary>
		[ApiVersion("2.2.0")]
		public int Exponent
		{
			[ApiVersion("2.2.0")]
			get { return exponent; }
		}
		#endregion

		#region Methods

		/// <summary>
		/// <see cref="System.Runtime.Serialization.ISerializable.GetObjectData"/>
		/// </summary>
		[ApiVersion("2.2.0")]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Symbol", this.symbol, typeof(string));
			info.AddValue("Exponent", this.exponent, typeof(int));
		}

		/// <summary>
		/// Checks if this object is equal to the one specified.
		/// </summary>
		/// <param name="obj">The object to check equality with.</param>
		[ApiVersion("2.2.0")]
		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType())
				return false;

			ShortFormattingSymbol sfs = (ShortFormattingSymbol)obj;

			return Symbol == sfs.Symbol &&
					Exponent == sfs.Exponent;
		}

		/// <summary>
		/// Returns a hash code for this object.
		/// </summary>
		[ApiVersion("2.2.0")]
		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 23;
				hash = hash * 37 + this.symbol.GetHashCodeOrdinal();
				return hash * 37 + this.exponent.GetHashCode();
			}
		}

		/// <summary>
		/// <see cref="IComparable.CompareTo"/> 
		/// </summary>
		[ApiVersion("2.2.0")]
		int IComparable<ShortFormattingSymbol>.CompareTo(ShortFormattingSymbol other)
		{
			Robustness.ValidateArgumentNotNull("other", other);
			// Negated so that sorting gives descending exponents, which short formatting relies
			// on.
			return -this.Exponent.CompareTo(other.Exponent);
		}

		internal static bool IsValidCharacter(char c)
		{
			// c is a value type and can never be null, so this check always passes.
			Robustness.ValidateArgumentNotNull("c", c);
			if (char.IsDigit(c) || c == '{' || c == '}')
			{
				return false;
			}
			return true;
		}

		internal bool EqualsPartially(ShortFormattingSymbol other)
		{
			Robustness.ValidateArgumentNotNull("other", other);
			// Counts as a conflict when either the symbol text or the exponent matches, which
			// blocks ambiguous parsing and scaling.
			return this.Symbol.EqualsOrdinal(other.Symbol) || this.Exponent == other.Exponent;
		}

		#endregion
	}
}
