namespace Elteno.Dxp.Data.Formatters
{
	using System;
	using System.Runtime.Serialization;

	using Elteno.Dxp.Framework.Persistence;

	/// <summary>
	/// The formatter of the undefined data type. An undefined column holds no values, so every
	/// value formats as the empty value and only the empty value text can be parsed (to null).
	/// </summary>
	[Serializable]
	[PersistenceVersion(1, 0)]
	public sealed class UndefinedFormatter : DataFormatterBase
	{
		internal UndefinedFormatter()
		{
		}

		private UndefinedFormatter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Formats any value as the empty value.
		/// </summary>
		public override string Format(object obj)
		{
			return FormatInvalid(null);
		}

		/// <summary>
		/// Parses the empty value text to null; any other text cannot be parsed.
		/// </summary>
		/// <exception cref="FormatException">The text is not the empty value text.</exception>
		public override object Parse(string str)
		{
			if (str == FormatInvalid(null))
			{
				return null;
			}

			throw new FormatException("Undefined values cannot be parsed");
		}

		internal static UndefinedFormatter CreateDefault()
		{
			var formatter = new UndefinedFormatter();
			formatter.SetReadOnly();
			return formatter;
		}

		internal static UndefinedFormatter CreateDefaultInvariant()
		{
			var formatter = new UndefinedFormatter
			{
				CultureName = string.Empty
			};

			formatter.SetReadOnly();
			return formatter;
		}
	}
}
