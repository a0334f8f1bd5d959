using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Search;

namespace Elteno.Dxp.Data.Collections
{
	internal static partial class SearchableCollection
	{
		/// <summary>
		/// Filters a collection of items based on a search pattern.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The filter is sequence-based, which means only items that match the search pattern are returned in the resulting collection.
		/// The original ordering of the collection is preserved for the search results.
		/// All items that matches the specified search will be returned. No un-matching items will be returned.
		/// An empty search result is possible. In that case an empty <see cref="IEnumerable{T}"/> is returned.
		/// </para>
		/// <para>
		/// A search is performed by specifying a string of search criteria. The available criteria are:
		/// <list type="bullet">
		///		<item><term>Text</term>
		///			<description>A word or phrase to search for. This is the default choice if anything but an explicit criterion is specified.
		///				Items that contain any of the words defined contains characters in the words or sentence will match.</description></item>
		///		<item><term>Name=<em>text</em></term>
		///			<description>Searches items based on their name. The <c>Name</c> search supports text with embedded wildcards but no quotes so they have to be escaped by their enclosing characters.</description></item>
		///		<item><term>Property=<em>text</em></term>
		///			<description>Specifies exact match of a specific property (e.g. <c>Industry="Science and technology"</c>. If a more complex OR condition on a property is desired, use the syntax <c>Industry=("Science or technology" "Media and telecommunications")</c>.</description></item>
		///		<item><term><em>criteria</em> AND <em>criteria</em></term>
		///			<description>Used to combine criteria so that both must be fulfilled in order for the item to match. <c>and</c> is not case sensitive.</description></item>
		///		<item><term><em>criteria</em> OR <em>criteria</em></term>
		///			<description>Used to combine criteria so that either, or both, of them must be fulfilled in order for the item to match. <c>or</c> is not case sensitive.</description></item>
		///		<item><term>NOT <em>criteria</em></term>
		///			<description>Used to combine criteria so that they return all items that does not fulfill the criteria. <c>Not</c> is not case sensitive.</description></item>
		/// </list>
		/// Parenthesis can be used to group criteria together and operators AND, OR and NOT are available.
		/// </para>
		/// </remarks>
		/// <typeparam name="T">An item of a collection providing name and property support for searching.</typeparam>
		/// <param name="searchPattern">The search pattern as defined above.</param>
		/// <param name="collection">The collection to perform the filter on.</param>
		/// <returns>An filtered collection, which is lazily evaluated.</returns>
		public static IEnumerable<T> FindAll<T>(string searchPattern, IEnumerable<T> collection) where T : INamable
		{
			// A null, empty or "*" pattern returns the input unfiltered and skips parsing.
			if ("*".EqualsOrdinal(searchPattern) || string.IsNullOrEmpty(searchPattern))
			{
				return collection;
			}

			try
			{
				return FindAll(ExpressionParser.ParseColumnSearchExpression(searchPattern), collection);
			}
			catch (ExpressionParseException ex)
			{
#pragma warning disable DF0001
				// Parse errors are rethrown as ArgumentException with the pattern text, keeping
				// the parse error as the inner exception.
				throw new ArgumentException("Invalid search expression: " + searchPattern, ex);
#pragma warning restore DF0001
			}
		}

		/// <summary>
		/// Runs lazily through yield, so the collection is not read until the result is enumerated,
		/// and it is read again on every enumeration.
		/// </summary>
		public static IEnumerable<T> FindAll<T>(SearchExpression expressionHandle, IEnumerable<T> collection) where T : INamable
		{
			foreach (T item in collection)
			{
				// A property that cannot be resolved is passed to the matcher as null, not treated
				// as an error.
				if (expressionHandle.Match<T>(item, (T t, string name, out object value) => { TryGet(t, name, out value); return true; }))
				{
					yield return item;
				}
			}
		}

        [SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", MessageId = "System.String.IndexOf(System.String,System.StringComparison)", Justification = "Reviewed.")]
		private static bool TryGet<T>(T t, string propertyName, out object value) where T : INamable
		{
			// "Name" is matched ignoring case and always takes priority over any property of the
			// same name.
			if ("Name".Equals(propertyName, StringComparison.OrdinalIgnoreCase))
			{
				value = t.Name;
				return true;
			}

			// Items that are not property containers only answer "Name"; all other properties
			// resolve to not found.
			var hasProps = t as ISearchablePropertyContainer;
			if (hasProps != null && hasProps.HasPropertyValue(propertyName))
			{
				value = hasProps.GetPropertyValue(propertyName);
				return true;
			}

			value = null;
			return false;
		}
	}
}
