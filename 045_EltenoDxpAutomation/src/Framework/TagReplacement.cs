/*
 * Expands placeholders such as {date} or {documentProperty:Owner} inside text.
 * CreateWithFrozenTime reads the clock once and builds a fixed tag list. The date, time and job id
 * tags hold ready-made strings, while the other tags compute their value from the application and
 * task context at each expansion. ExpandTags passes the text through every tag in list order. A
 * null context makes the context-bound tags return placeholder text instead of real values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using log4net;

using Elteno.Dxp.Application;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Automation.Framework
{
	internal class TagReplacement
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(TagReplacement));
		/// <summary>
		/// Captured once in the constructor, so every time-based tag of one instance shows the same
		/// moment, however late it is expanded.
		/// </summary>
		private readonly DateTime frozenTime;
		private readonly string jobId;
		private readonly List<Tag> tags = new List<Tag>();

		private TagReplacement(string jobId)
		{
			this.jobId = jobId;
			frozenTime = DateTime.Now;
		}

		internal class Tag
		{
			public const string TagStart = "{";
			public const string TagEnd = "}";
			private readonly GetValueGenerator valueGenerator;
			private readonly string staticValue;
			public const string TagSeparator = ":";

			public Tag(string tagName, GetValueGenerator generator, string description)
			{
				TagName = tagName;
				Description = description;
				valueGenerator = generator;
			}

			/// <summary>
			/// Here tagValue only marks the tag as compound and labels TagText, giving
			/// "{documentProperty:&lt;propertyName&gt;}". The value name actually used is read from
			/// the text being expanded.
			/// </summary>
			public Tag(string tagName, string tagValue, GetValueGenerator generator, string description)
			{
				TagName = tagName;
				TagValueName = tagValue;
				Description = description;
				valueGenerator = generator;
			}

			public Tag(string tagName, string staticValue, string description)
			{
				TagName = tagName;
				Description = description;
				this.staticValue = staticValue;
			}
			
			public string TagName { get; }
			public string TagValueName { get; }
			public string TagText
			{
				get { return TagStart + TagName + (IsCompoundTag ? TagSeparator + TagValueName : String.Empty) + TagEnd; }
			}
			public bool IsCompoundTag => TagValueName != null;
			public string Description { get; }

			public string GetValue(AnalysisApplication application, string tagValueName = null)
			{
				if (valueGenerator == null)
				{
					return staticValue;
				}

				return valueGenerator(application, tagValueName);
			}

			/// <summary>
			/// For a simple tag the value is computed only when the tag text occurs, so a generator
			/// that throws, like the export path one, fails only for text that uses it. Every
			/// occurrence gets that single value. Compound tags are replaced one at a time until
			/// none is left.
			/// </summary>
			public string ExpandIfFound(AnalysisApplication application, string textToExpandIn)
			{
				if (IsCompoundTag == false)
				{
					// replace simple tag with value
					if (textToExpandIn.Contains(TagText))
					{
						return textToExpandIn.Replace(TagText, GetValue(application));
					}
					return textToExpandIn;
				}

				// replace "{tag:value}" tag
				while (TryReplaceCompoundTag(application, ref textToExpandIn)) { }

				return textToExpandIn;
			}

			/// <summary>
			/// Finds the first "{name:" and the next "}" after it. Example: in
			/// "a{documentProperty:Owner}b" the start is 1, the prefix is 18 characters and "}" is
			/// at 24, so the name is the 5 characters "Owner". If no closing brace is found, it
			/// returns false and leaves the text unchanged.
			/// </summary>
			private bool TryReplaceCompoundTag(AnalysisApplication application, ref string textToExpandIn)
			{
				if (IsCompoundTag == false)
				{
					return false;
				}

				string tagStart = TagStart + TagName + TagSeparator;
				int startIndex = textToExpandIn.IndexOf(tagStart, StringComparison.Ordinal);
				if (startIndex == -1)
				{
					return false;
				}

				int endIndex = textToExpandIn.IndexOf(TagEnd, startIndex + tagStart.Length, StringComparison.Ordinal);
				if (endIndex == -1)
				{
					return false;
				}

				string tagValueName = textToExpandIn.Substring(startIndex + tagStart.Length,
					endIndex - startIndex - tagStart.Length);

				// create complete text with the tag replaced with the value
				textToExpandIn = textToExpandIn.Substring(0, startIndex) + GetValue(application, tagValueName) +
				                 textToExpandIn.Substring(endIndex + TagEnd.Length);

				return true;
			}


			public override string ToString()
			{
				return
					Localization.FormatInvariant("{0} - {1} - {2}", TagText,
						valueGenerator != null ? "<dynamic>" : staticValue, Description);
			}
		}

		public Tag[] Tags
		{
			get { return tags.ToArray(); }
		}
		/// <summary>
		/// jobId must not be null, but context may be. The culture-dependent date and time strings
		/// go through SanitizeFileName. The invariant ones use only digits with '-' or '.', so
		/// 14:05:09 gives "14.05.09" for hhmmss.
		/// </summary>
		public static TagReplacement CreateWithFrozenTime(string jobId, TaskExecutionContext context)
		{
			Robustness.ValidateArgumentNotNull("jobId", jobId);

			TagReplacement tags = new TagReplacement(jobId);

			tags.tags.Add(new Tag("date", InternalIOUtilities.SanitizeFileName(tags.frozenTime.ToShortDateString(), 0), Resources.TagDate));
			tags.tags.Add(new Tag("yyyymmdd", tags.frozenTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), Resources.TagDateYYYYMMDD));
			tags.tags.Add(new Tag("mmddyyyy", tags.frozenTime.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture), Resources.TagDateMMDDYYYY));
			tags.tags.Add(new Tag("time", InternalIOUtilities.SanitizeFileName(tags.frozenTime.ToLongTimeString(), 0), Resources.TagTime));
			tags.tags.Add(new Tag("hhmmss", tags.frozenTime.ToString("HH.mm.ss", CultureInfo.InvariantCulture), Resources.TagTime24hr));
			tags.tags.Add(new Tag("jobid", tags.jobId, Resources.TagJobId));
			tags.tags.Add(new Tag("analysis", (app, _) => GetOpenDocumentName(app, Resources.DefaultDocumentName), Resources.TagPath));
			tags.tags.Add(new Tag("exportPath", (_, _) => GetExportPath(context), Resources.TagExportPath));
			// A null context is passed as edit mode, which makes this tag expand to the bare
			// property name.
			tags.tags.Add(new Tag("documentProperty", "<propertyName>", (app, tag) => GetDocumentProperty(app, tag, context == null), Resources.TagDocumentProperty));

			return tags;
		}

		public delegate string GetValueGenerator(AnalysisApplication app, string tagValueName);

		/// <summary>
		/// Null or empty input gives an empty string, not null. Text inserted by an earlier tag is
		/// then scanned by the later ones.
		/// </summary>
		public string ExpandTags(AnalysisApplication application, string containingTags)
		{
			if (string.IsNullOrEmpty(containingTags) == true)
			{
				return string.Empty;
			}

			string expanded = containingTags;
			foreach (Tag tag in tags)
			{
				expanded = tag.ExpandIfFound(application, expanded);
			}

			return expanded;
		}

		/// <summary>
		/// Prefers the file name last used to save the document, then the library item path, and
		/// otherwise the fallback, which is also used when there is no application.
		/// </summary>
		private static string GetOpenDocumentName(AnalysisApplication analysisApplication, string fallbackValue)
		{
			string analysisFilePath = fallbackValue;

			DocumentMetadata documentMetadata = analysisApplication?.DocumentMetadata;

			if (documentMetadata != null)
			{
				if (documentMetadata.FileNameUsedBySave != null)
				{
					analysisFilePath = documentMetadata.FileNameUsedBySave;
				}
				else if (documentMetadata.LibraryItemUsedBySave != null)
				{
					analysisFilePath = documentMetadata.LibraryItemUsedBySave.Path;
				}
			}

			return analysisFilePath;
		}

		/// <summary>
		/// With no context, this returns display text built from a resource format. With a context,
		/// a blank or whitespace preference is logged and throws.
		/// </summary>
		private static string GetExportPath(TaskExecutionContext context)
		{
			if (context == null)
			{
				return Localization.FormatInvariant(Resources.TooltipExportPath, @"\\server\share", "Elteno.Automation.Common.ExportPath");
			}

			string exportPath = context.GetPreference("Elteno.Automation.Common.ExportPath", null);
			if (string.IsNullOrWhiteSpace(exportPath) == false)
			{
				if (Log.IsDebugEnabled)
				{
					Log.Debug($"Using export path: '{exportPath}'.");
				}
				return exportPath;
			}

			Log.Error(
				"The element 'elteno.dxp.automation.tasks/preferences/Elteno.Automation.Common.ExportPath' is not set in in configuration file 'Elteno.Dxp.Worker.Automation.config'. This must be set when using field 'exportPath'.");

			throw new InvalidOperationException(
				"Export path is not configured in setting 'elteno.dxp.automation.tasks/preferences/Elteno.Automation.Common.ExportPath' in 'Elteno.Dxp.Worker.Automation.config'.");
		}
		
		/// <summary>
		/// In edit mode the property name is returned unchanged, so {documentProperty:Owner} shows
		/// as "Owner". A missing property becomes an InvalidOperationException that names the
		/// property and the open document and keeps the lookup error as its inner exception.
		/// </summary>
		private static string GetDocumentProperty(AnalysisApplication application, string propertyName, bool isEditMode)
		{
			if (isEditMode)
			{
				return propertyName;
			}
			
			DocumentProperties documentProperties = application?.Document?.Properties;
			if (documentProperties == null)
			{
				throw new InvalidOperationException("Cannot expand document property tag '" + propertyName + "', since no document loaded.");
			}
			try
			{
				return documentProperties[propertyName].ToString();
			}
			catch (KeyNotFoundException e)
			{
				throw new InvalidOperationException(
					"Cannot expand document property tag, since property '" + propertyName + "' was not found in '" +
					GetOpenDocumentName(application, "NO DOCUMENT LOADED") + ".", e);
			}
		}
	}
}
