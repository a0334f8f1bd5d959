using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment
{
	/// <summary>
	/// General definition of MDX metadata. Subclasses include <see cref="DimensionDefinition"/>, <see cref="HierarchyDefinition"/>,
	/// and <see cref="MeasureDefinition"/>.
	/// </summary>
	internal abstract class MdxEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MdxEntity"/> class.
		/// </summary>
		/// <param name="uniqueName">Name of the unique.</param>
		/// <param name="caption">The caption.</param>
		protected MdxEntity(string uniqueName, string caption)
		{
			// A null unique name becomes empty, and a null caption falls back to the unique name.
			UniqueIdentifier = uniqueName ?? string.Empty;
			Caption = caption ?? UniqueIdentifier;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MdxEntity"/> class.
		/// </summary>
		/// <param name="uniqueName">Name of the unique.</param>
		/// <param name="caption">The caption.</param>
		/// <param name="dataType">The data type.</param>
		protected MdxEntity(string uniqueName, string caption, DataValueType dataType)
			: this(uniqueName, caption)
		{
			DataType = dataType;
		}

		/// <summary>
		/// Gets the unique string identifier.
		/// </summary>
		public string UniqueIdentifier { get; private set; }

		/// <summary>
		/// Gets the caption.
		/// </summary>
		public string Caption { get; private set; }

		/// <summary>
		/// Gets or sets the data type.
		/// </summary>
		public DataValueType DataType { get; set; }

		/// <summary>
		/// Gets the user friendly name based on the Unique Identifier.
		/// </summary>
		internal string GetUserFriendlyName()
		{
			// Parses names of the form [a].[b].[c]. For example "[Date].[Year]" gives "Year
			// (Date)", and anything else is returned unchanged.
			var parts = new List<string>();
			var i = 0;
			while (i < UniqueIdentifier.Length) {
				var nextQuote = UniqueIdentifier.IndexOf(']', i);
				// Checks that the bracket closes the name or is followed by a dot; a missing ']'
				// gives -1 here.
				var nextEndedQuote = nextQuote == UniqueIdentifier.Length - 1 || UniqueIdentifier[nextQuote + 1] == '.';
				if ((UniqueIdentifier[i] != '[') || (!nextEndedQuote)) {
					return UniqueIdentifier;
				}
				i++;
				parts.Add(UniqueIdentifier.Substring(i, nextQuote - i));
				// Skips the ']' and the '.' that follows.
				i = nextQuote + 2;
			}

			// An empty identifier leaves parts empty, and this index then throws.
			var sb = new StringBuilder(parts[parts.Count - 1]);
			if (parts.Count > 1) {
				sb.AppendFormat(CultureInfo.InvariantCulture, " ({0})", string.Join(", ", parts.Take(parts.Count - 1)));
			}

			return sb.ToString();
		}
	}
}
