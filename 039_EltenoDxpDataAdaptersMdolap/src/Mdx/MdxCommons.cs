/*
 * Helpers for bracketed MDX identifiers and node lists. They split a dotted name into its
 * bracketed parts, strip one bracket pair, and compare syntax-node collections element by element.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	internal static class MdxCommons
	{
		/// <summary>
		/// Each part keeps its brackets, and a doubled ']' is skipped as an escape, e.g.
		/// "[a].[b]]c]" gives "[a]" and "[b]]c]". Text outside brackets, a trailing dot or an
		/// unclosed part gives false and an empty list.
		/// </summary>
		public static bool TrySplitQualifiedIdentifier(string identifier, out IList<string> components)
		{
			var result = new List<string>();

			var index = 0;
			var length = identifier.Length;

			while (index < length)
			{
				int startIndex = index;
				if (identifier[index++] != '[')
				{
					break;
				}

				while (index < length)
				{
					if (identifier[index] == ']')
					{
						index++;

						if (index == length)
						{
							result.Add(identifier.Substring(startIndex));
							components = result;
							return true;
						}
						else if (identifier[index] == '.')
						{
							result.Add(identifier.Substring(startIndex, index - startIndex));
							index++;
							break;
						}
						else if (identifier[index] != ']')
						{
							components = new List<string>();
							return false;
						}
					}

					index++;
				}
			}

			components = new List<string>();
			return false;
		}

		public static bool TryUnescapeIdentifier(string identifier, out string unescaped)
		{
			if (!identifier.StartsWith("[", StringComparison.Ordinal) || !identifier.EndsWith("]", StringComparison.Ordinal))
			{
				unescaped = null;
				return false;
			}

			// Doubled closing brackets become single ones, e.g. "[x]]y]" gives "x]y".
			unescaped = Strings.ReplaceOrdinal(identifier.Substring(1, identifier.Length - 2), "]]", "]");
			return true;
		}

		internal static int StructuralCompareTo<T>(ICollection<T> left, ICollection<T> right)
		where T : AbstractSyntaxTreeNode
		{
			// The shorter collection sorts first. Only equal counts reach the pairwise loop, so
			// the right enumerator needs no end check.
			var result = left.Count - right.Count;
			if (result != 0)
			{
				return result;
			}

			var leftEnumerator = left.GetEnumerator();
			var rightEnumerator = right.GetEnumerator();

			while (leftEnumerator.MoveNext())
			{
				rightEnumerator.MoveNext();

				result = leftEnumerator.Current.StructuralCompareTo(rightEnumerator.Current);
				if (result != 0)
				{
					return result;
				}
			}

			return 0;
		}
	}
}
