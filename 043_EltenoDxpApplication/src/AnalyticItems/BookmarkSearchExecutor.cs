/*
 * Compiles a search expression once and matches bookmarks against it. Property names in the
 * expression resolve case-insensitively to Name, Author and Modified, plus Visibility and
 * Components when the constructor flag is set.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Application.AnalyticItems
{
	internal sealed class BookmarkSearchExecutor
	{
		public const string SearchPropertyAuthor = "Author";

		public const string SearchPropertyComponents = "Components";

		public const string SearchPropertyModified = "Modified";

		public const string SearchPropertyName = "Name";

		public const string SearchPropertyVisibility = "Visibility";

		private readonly SearchExpression<Bookmark> searchExpression;

		public BookmarkSearchExecutor(string expression, bool includeComponentAndVisibility)
		{
			// Returning false with a null value reports the name as unresolved; Visibility and
			// Components also end here when includeComponentAndVisibility is false.
			searchExpression = new SearchExpression<Bookmark>(expression, delegate(Bookmark bookmark, string propertyName, out object value)
			{
				if (StringComparer.OrdinalIgnoreCase.Equals("Name", propertyName))
				{
					value = bookmark.Name;
					return true;
				}
				if (StringComparer.OrdinalIgnoreCase.Equals("Author", propertyName))
				{
					value = bookmark.Author;
					return true;
				}
				if (StringComparer.OrdinalIgnoreCase.Equals("Modified", propertyName))
				{
					value = bookmark.Modified;
					return true;
				}
				if (includeComponentAndVisibility)
				{
					if (StringComparer.OrdinalIgnoreCase.Equals("Visibility", propertyName))
					{
						value = (bookmark.IsPublic ? "Public" : "Personal");
						return true;
					}
					if (StringComparer.OrdinalIgnoreCase.Equals("Components", propertyName))
					{
						List<object> list = new List<object>();
						// Lists the name of every non-zero enum value whose bits are all set in
						// Components. A bookmark with two flags set yields both names, and one
						// with none yields just None.
						foreach (BookmarkComponentFlags value2 in Enum.GetValues(typeof(BookmarkComponentFlags)))
						{
							if (value2 != 0 && (bookmark.Components & value2) == value2)
							{
								list.Add(Enum.GetName(typeof(BookmarkComponentFlags), value2));
							}
						}
						if (list.Count == 0)
						{
							list.Add("None");
						}
						value = list;
						return true;
					}
				}
				value = null;
				return false;
			});
		}

		public bool Match(Bookmark bookmark)
		{
			// An expression that failed to parse matches no bookmark instead of being evaluated.
			if (!searchExpression.IsValid)
			{
				return false;
			}
			return searchExpression.Match(bookmark);
		}
	}
}
