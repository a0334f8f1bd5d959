/*
 * Maps the three permission settings between two stores: string properties on a library entry or
 * property sink, and document data properties of class Document. OnOpen copies entry values into
 * the document, and OnSave copies document values back out. The Get and Set overloads each handle
 * one direction. Values travel as the names of the Level members, converted by FromString and
 * ToString. The trigger methods let callers react when the document-side values change.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Translates bookmark and comment permission levels between library entry properties, which
	/// carry the "elteno." prefix, and document properties, which are looked up without it
	/// (comments aside).
	/// </summary>
	internal static class BookmarkPermissions
	{
		public const string LibraryPrefix = "elteno.";

		public const string PrivateBookmarkCreation = "PrivateBookmarkCreation";

		public const string PublicBookmarkCreation = "PublicBookmarkCreation";

		public const string Comments = "Comments";

		/// <summary>
		/// Combines Value-change triggers for whichever of the two bookmark properties exist in the
		/// document; a missing property is simply left out of the composite.
		/// </summary>
		public static Trigger GetPermissionsChangedTrigger(Document document)
		{
			List<Trigger> list = new List<Trigger>();
			DataProperty property = document.Data.Properties.GetProperty(DataPropertyClass.Document, "PrivateBookmarkCreation");
			if (property != null)
			{
				list.Add(Trigger.CreatePropertyTrigger(property, new PropertyName[1]
				{
					DataProperty.PropertyNames.Value
				}));
			}
			DataProperty property2 = document.Data.Properties.GetProperty(DataPropertyClass.Document, "PublicBookmarkCreation");
			if (property2 != null)
			{
				list.Add(Trigger.CreatePropertyTrigger(property2, new PropertyName[1]
				{
					DataProperty.PropertyNames.Value
				}));
			}
			return Trigger.CreateCompositeTrigger(list.ToArray());
		}

		/// <summary>
		/// Uses the same lookup as the comment getters and setters, and returns NeverTrigger when
		/// neither comments property exists.
		/// </summary>
		public static Trigger GetCommentsPermissionsChangedTrigger(Document document)
		{
			DataProperty commentsProperty = GetCommentsProperty(document);
			if (commentsProperty != null)
			{
				return Trigger.CreatePropertyTrigger(commentsProperty, new PropertyName[1]
				{
					DataProperty.PropertyNames.Value
				});
			}
			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Only the first value of the entry property is read. When the entry has no such property,
		/// private and public bookmark creation default to Disabled while comments default to
		/// RequiresReadAccess.
		/// </summary>
		public static Level GetPrivatePermissions(LibraryEntry entry)
		{
			List<string> value;
			if (entry.Properties.TryGetProperty("elteno.PrivateBookmarkCreation", out value))
			{
				return FromString(value[0]);
			}
			return Level.Disabled;
		}

		public static Level GetPublicPermissions(LibraryEntry entry)
		{
			List<string> value;
			if (entry.Properties.TryGetProperty("elteno.PublicBookmarkCreation", out value))
			{
				return FromString(value[0]);
			}
			return Level.Disabled;
		}

		public static Level GetCommentsPermissions(LibraryEntry entry)
		{
			List<string> value;
			if (entry.Properties.TryGetProperty("elteno.Comments", out value))
			{
				return FromString(value[0]);
			}
			return Level.RequiresReadAccess;
		}

		/// <summary>
		/// Unlike the entry overload, a missing property throws InvalidOperationException. An empty
		/// or non-string value falls back to a default: RequiresReadAccess here and for comments,
		/// RequiresReadAndWriteAccess for public bookmarks.
		/// </summary>
		public static Level GetPrivatePermissions(Document document)
		{
			Robustness.Validate(document != null, Localization.FormatInvariant("GetPrivatePermisssions requires document."));
			DataProperty property = document.Data.Properties.GetProperty(DataPropertyClass.Document, "PrivateBookmarkCreation");
			if (property != null)
			{
				string text = property.Value as string;
				if (string.IsNullOrEmpty(text))
				{
					return Level.RequiresReadAccess;
				}
				return FromString(text);
			}
			throw ExceptionHelper.InvalidOperation("The document property '{0}' does not exist.", "PrivateBookmarkCreation");
		}

		public static Level GetPublicPermissions(Document document)
		{
			Robustness.Validate(document != null, Localization.FormatInvariant("GetPublicPermisssions requires document."));
			DataProperty property = document.Data.Properties.GetProperty(DataPropertyClass.Document, "PublicBookmarkCreation");
			if (property != null)
			{
				string text = property.Value as string;
				if (string.IsNullOrEmpty(text))
				{
					return Level.RequiresReadAndWriteAccess;
				}
				return FromString(text);
			}
			throw ExceptionHelper.InvalidOperation("The document property '{0}' does not exist.", "PublicBookmarkCreation");
		}

		public static Level GetCommentsPermissions(Document document)
		{
			Robustness.Validate(document != null, Localization.FormatInvariant("GetCommentsPermissions requires document."));
			DataProperty commentsProperty = GetCommentsProperty(document);
			if (commentsProperty != null)
			{
				string text = commentsProperty.Value as string;
				if (string.IsNullOrEmpty(text))
				{
					return Level.RequiresReadAccess;
				}
				return FromString(text);
			}
			throw ExceptionHelper.InvalidOperation("The document property '{0}' does not exist.", "elteno.Comments");
		}

		/// <summary>
		/// Each document property is only written when it exists, so a document without them is
		/// left unchanged. Entry settings that are absent are written as the entry getters'
		/// defaults, for example Disabled for both bookmark properties.
		/// </summary>
		public static void OnOpen(LibraryEntry entry, Document document)
		{
			DataProperty property = document.Data.Properties.GetProperty(DataPropertyClass.Document, "PrivateBookmarkCreation");
			if (property != null)
			{
				property.Value = ToString(GetPrivatePermissions(entry));
			}
			DataProperty property2 = document.Data.Properties.GetProperty(DataPropertyClass.Document, "PublicBookmarkCreation");
			if (property2 != null)
			{
				property2.Value = ToString(GetPublicPermissions(entry));
			}
			DataProperty commentsProperty = GetCommentsProperty(document);
			if (commentsProperty != null)
			{
				commentsProperty.Value = ToString(GetCommentsPermissions(entry));
			}
		}

		/// <summary>
		/// Because entry is typed as IPropertySink, these calls resolve to the sink overloads and
		/// write prefixed entry properties. The document getters throw when a property is missing.
		/// If only the comments property is missing, the bookmark values have already been written
		/// to the sink before the throw.
		/// </summary>
		public static void OnSave(IPropertySink entry, Document document)
		{
			Level privatePermissions = GetPrivatePermissions(document);
			Level publicPermissions = GetPublicPermissions(document);
			SetRequiredPermissions(entry, privatePermissions, publicPermissions);
			Level commentsPermissions = GetCommentsPermissions(document);
			SetRequiredCommentsPermissions(entry, commentsPermissions);
		}

		public static void SetRequiredCommentsPermissions(Document document, Level permissionLevelForComments)
		{
			Robustness.Validate(document != null, Localization.FormatInvariant("SetRequiredCommentsPermissions requires document."));
			DataProperty commentsProperty = GetCommentsProperty(document);
			if (commentsProperty != null)
			{
				commentsProperty.Value = ToString(permissionLevelForComments);
			}
		}

		public static void SetRequiredPermissions(Document document, Level privateLevel, Level publicLevel)
		{
			Robustness.Validate(document != null, Localization.FormatInvariant("SetRequiredPermissions requires document."));
			// Both writes are grouped in one document transaction.
			document.Transactions.ExecuteTransaction(delegate
			{
				DataProperty property = document.Data.Properties.GetProperty(DataPropertyClass.Document, "PrivateBookmarkCreation");
				if (property != null)
				{
					property.Value = ToString(privateLevel);
				}
				DataProperty property2 = document.Data.Properties.GetProperty(DataPropertyClass.Document, "PublicBookmarkCreation");
				if (property2 != null)
				{
					property2.Value = ToString(publicLevel);
				}
			});
		}

		public static void SetRequiredPermissions(IPropertySink sink, Level privateLevel, Level publicLevel)
		{
			sink.SetProperty("elteno.PrivateBookmarkCreation", ToString(privateLevel));
			sink.SetProperty("elteno.PublicBookmarkCreation", ToString(publicLevel));
		}

		public static void SetRequiredCommentsPermissions(IPropertySink sink, Level commentLevel)
		{
			sink.SetProperty("elteno.Comments", ToString(commentLevel));
		}

		private static DataProperty GetCommentsProperty(Document document)
		{
			// A Comments property counts only when it is not user visible. Otherwise, or when it
			// is absent, the prefixed elteno.Comments property is used, and null is returned when
			// that is missing too.
			if (document.Data.Properties.TryGetProperty(DataPropertyClass.Document, "Comments", out var property) && !property.IsUserVisible)
			{
				return property;
			}
			return document.Data.Properties.GetProperty(DataPropertyClass.Document, "elteno.Comments");
		}

		private static Level FromString(string str)
		{
			// Matching is exact and case-sensitive on the Level member names; any other string,
			// including one differing only in case, throws ArgumentOutOfRangeException with the
			// string as the parameter name.
			switch (str)
			{
			case "Disabled":
				return Level.Disabled;
			case "RequiresReadAccess":
				return Level.RequiresReadAccess;
			case "RequiresReadAndWriteAccess":
				return Level.RequiresReadAndWriteAccess;
			default:
				throw new ArgumentOutOfRangeException(str);
			}
		}

		private static string ToString(Level level)
		{
			// Produces exactly the strings FromString accepts, so a value written here reads back
			// as the same Level; a cast integer outside 0 to 2 throws.
			switch (level)
			{
			case Level.Disabled:
				return "Disabled";
			case Level.RequiresReadAccess:
				return "RequiresReadAccess";
			case Level.RequiresReadAndWriteAccess:
				return "RequiresReadAndWriteAccess";
			default:
				throw new ArgumentOutOfRangeException("level");
			}
		}

		public enum Level
		{
			Disabled = 0,
			RequiresReadAccess = 1,
			RequiresReadAndWriteAccess = 2
		}
	}
}
