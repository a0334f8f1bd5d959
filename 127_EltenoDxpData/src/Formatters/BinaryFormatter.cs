namespace Elteno.Dxp.Data.Formatters
{
	using System;
	using System.Runtime.Serialization;

	using Elteno.Dxp.Data.Properties;
	using Elteno.Dxp.Framework.Persistence;

	/// <summary>
	/// The formatter of the binary data type. A binary value is shown as a fixed text, not as its
	/// bytes; null shows as the empty value. Binary values cannot be parsed from text.
	/// </summary>
	[Serializable]
	[PersistenceVersion(1, 0)]
	public sealed class BinaryFormatter : DataFormatterBase
	{
		internal BinaryFormatter()
		{
		}

		private BinaryFormatter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Formats a <see cref="BinaryLargeObject"/> as the binary value text, and anything else
		/// as the empty value.
		/// </summary>
		public override string Format(object obj)
		{
			if (obj is BinaryLargeObject)
			{
				return Resources.BinaryFormatterText;
			}

			return FormatInvalid(null);
		}

		/// <summary>
		/// Parses the empty value text to null; binary values cannot be parsed from text.
		/// </summary>
		/// <exception cref="FormatException">The text is not the empty value text.</exception>
		public override object Parse(string str)
		{
			if (str == FormatInvalid(null))
			{
				return null;
			}

			throw new FormatException("Binary values cannot be parsed from text");
		}

		internal static BinaryFormatter CreateDefault()
		{
			var formatter = new BinaryFormatter();
			formatter.SetReadOnly();
			return formatter;
		}

		internal static BinaryFormatter CreateDefaultInvariant()
		{
			var formatter = new BinaryFormatter
			{
				CultureName = string.Empty
			};

			formatter.SetReadOnly();
			return formatter;
		}
	}
}
