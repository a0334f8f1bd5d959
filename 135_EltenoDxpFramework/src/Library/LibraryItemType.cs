using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Library
{
	/// <summary>
	/// Describes the type of the Library item.
	/// </summary>
	[ApiVersion("3.0.0")]
	public sealed class LibraryItemType
	{
		/// <summary>
		/// Gets a type instance defining Library items of the Analysis type.
		/// </summary>
		public static LibraryItemType Analysis { [ApiVersion("3.0.0")] get { return Types[InternalLibraryItemType.KnownType.AnalysisDxp]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Information Links type.
		/// </summary>
		public static LibraryItemType InformationLink { [ApiVersion("3.0.0")] get { return Types[InternalLibraryItemType.KnownType.Query]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Folder type.
		/// </summary>
		public static LibraryItemType Folder { [ApiVersion("3.0.0")] get { return Types[InternalLibraryItemType.KnownType.Folder]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Data Function type.
		/// </summary>
		public static LibraryItemType DataFunction { [ApiVersion("3.1.0")] get { return Types[InternalLibraryItemType.KnownType.DataFunction]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Color Scheme type.
		/// </summary>
		public static LibraryItemType ColorScheme { [ApiVersion("3.1.0")] get { return Types[InternalLibraryItemType.KnownType.ColorScheme]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Sbdf Data File type.
		/// </summary>
		public static LibraryItemType SbdfDataFile { [ApiVersion("6.0.0")] get { return Types[InternalLibraryItemType.KnownType.EltenoBinaryDataFormat]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Automation Services Job type.
		/// </summary>
		public static LibraryItemType AutomationServicesJob { [ApiVersion("10.1.0")] get { return Types[InternalLibraryItemType.KnownType.AutomationServicesJob]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Data Source type.
		/// </summary>
		public static LibraryItemType DataSource { [ApiVersion("11.4.0")] get { return Types[InternalLibraryItemType.KnownType.DataSource]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Data Connection type.
		/// </summary>
		public static LibraryItemType ConnectionDataSource { [ApiVersion("11.4.0")] get { return Types[InternalLibraryItemType.KnownType.ConnectionDataSource]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Data Connection type.
		/// </summary>
		public static LibraryItemType DataConnection { [ApiVersion("11.4.0")] get { return Types[InternalLibraryItemType.KnownType.DataConnection]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Column List type.
		/// </summary>
		public static LibraryItemType Column { [ApiVersion("11.4.0")] get { return Types[InternalLibraryItemType.KnownType.Column]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Filter type.
		/// </summary>
		public static LibraryItemType Filter { [ApiVersion("11.4.0")] get { return Types[InternalLibraryItemType.KnownType.Filter]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Join type.
		/// </summary>
		public static LibraryItemType Join { [ApiVersion("11.4.0")] get { return Types[InternalLibraryItemType.KnownType.Join]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Procedure type.
		/// </summary>
		public static LibraryItemType Procedure { [ApiVersion("11.4.0")] get { return Types[InternalLibraryItemType.KnownType.Procedure]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Analysis State type.
		/// </summary>
		public static LibraryItemType AnalysisState { [ApiVersion("11.4.0")] get { return Types[InternalLibraryItemType.KnownType.AnalysisState]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Bookmark type.
		/// </summary>
		public static LibraryItemType Bookmark { [ApiVersion("11.4.0")] get { return Types[InternalLibraryItemType.KnownType.Bookmark]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Mod type.
		/// </summary>
		[Obsolete("Use LibraryItemType.VisualizationMod instead.")]
		public static LibraryItemType Mod { [ApiVersion("11.4.0")] get { return Types[InternalLibraryItemType.KnownType.VisualizationMod]; } }

		/// <summary>
		/// Gets a type instance defining Library items of the Visualization Mod type.
		/// </summary>
		public static LibraryItemType VisualizationMod { [ApiVersion("14.4.0")] get { return Types[InternalLibraryItemType.KnownType.VisualizationMod]; } }

	    /// <summary>
	    /// Gets a type instance defining Library items of the Action Mod type.
	    /// </summary>
	    public static LibraryItemType ActionMod { [ApiVersion("14.4.0")] get { return Types[InternalLibraryItemType.KnownType.ActionMod]; } }
		
        /// <summary>
		/// Gets a type instance defining Library items of the Shapes type.
		/// </summary>
		public static LibraryItemType Shapes { [ApiVersion("14.5.0")] get { return Types[InternalLibraryItemType.KnownType.Shapes]; } }
		/// <summary>
		/// Label that FromLabel accepts in addition to the table labels. It resolves to Folder.
		/// </summary>
		const string RootLabel = "root";
		/// <summary>
		/// Private constructor, so the only instances are those in the Types table. Because of
		/// this, Mod and VisualizationMod return the same object.
		/// </summary>
		LibraryItemType(string label, InternalLibraryItemType.KnownType knownType)
		{
			Label = label;
			LibraryEntryType = knownType;
		}

		/// <summary>
		/// Returns the same array instance on every call. A caller that writes to it changes the
		/// type list that Search uses afterwards.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static InternalLibraryItemType.KnownType[] AllTypes { get { return PublicKnownTypes; } }

		internal string Label { get; }

		internal InternalLibraryItemType.KnownType LibraryEntryType { get; }

		[DoNotUseOutsideAssembly]
		internal static LibraryItemType FromLibraryEntryType(InternalLibraryItemType type)
		{
			// Throws KeyNotFoundException for an internal type that has no row in Types.
			return LibraryItemType.Types[type.Type];
		}

		[DoNotUseOutsideAssembly]
		internal static LibraryItemType FromLabel(string label)
		{
			// "root" is not a table label. Without this check, First would throw for it.
			if (label == RootLabel)
			{
				return LibraryItemType.Folder;
			}

			// Matching is ordinal and case-sensitive. With no match, First throws
			// InvalidOperationException instead of returning null.
			return LibraryItemType.Types.Values.First(item => item.Label.Equals(label, StringComparison.Ordinal));
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			// Equality is by label only. Two instances with the same label compare equal.
			var other = obj as LibraryItemType;
			return other != null && Label == other.Label;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// Hashes the same label ordinally, so equal instances always hash alike.
			return Label.GetHashCodeOrdinal();
		}

		/// <summary>
		/// Each key must equal the knownType passed to its instance, and each label must be unique.
		/// FromLabel returns the first match, and labels are persisted through serialization, so a
		/// changed label breaks stored data.
		/// </summary>
		static readonly Dictionary<InternalLibraryItemType.KnownType, LibraryItemType> Types = new Dictionary<InternalLibraryItemType.KnownType, LibraryItemType>()
		{
			{ InternalLibraryItemType.KnownType.AnalysisDxp, new LibraryItemType("dxp", InternalLibraryItemType.KnownType.AnalysisDxp) },
			{ InternalLibraryItemType.KnownType.Query, new LibraryItemType("query", InternalLibraryItemType.KnownType.Query) },
			{ InternalLibraryItemType.KnownType.Folder, new LibraryItemType("folder", InternalLibraryItemType.KnownType.Folder) },
			{ InternalLibraryItemType.KnownType.ColorScheme, new LibraryItemType("colorscheme", InternalLibraryItemType.KnownType.ColorScheme) },
			{ InternalLibraryItemType.KnownType.DataFunction, new LibraryItemType("datafunction", InternalLibraryItemType.KnownType.DataFunction) },
			{ InternalLibraryItemType.KnownType.DataSource, new LibraryItemType("datasource", InternalLibraryItemType.KnownType.DataSource) },
			{ InternalLibraryItemType.KnownType.DataConnection, new LibraryItemType("dataconnection", InternalLibraryItemType.KnownType.DataConnection) },
			{ InternalLibraryItemType.KnownType.ConnectionDataSource, new LibraryItemType("connectiondatasource", InternalLibraryItemType.KnownType.ConnectionDataSource) },
			{ InternalLibraryItemType.KnownType.EltenoBinaryDataFormat, new LibraryItemType("sbdf", InternalLibraryItemType.KnownType.EltenoBinaryDataFormat) },
			{ InternalLibraryItemType.KnownType.AutomationServicesJob, new LibraryItemType("asjob", InternalLibraryItemType.KnownType.AutomationServicesJob) },
			{ InternalLibraryItemType.KnownType.Column, new LibraryItemType("column", InternalLibraryItemType.KnownType.Column) },
			{ InternalLibraryItemType.KnownType.Filter, new LibraryItemType("filter", InternalLibraryItemType.KnownType.Filter) },
			{ InternalLibraryItemType.KnownType.Join, new LibraryItemType("join", InternalLibraryItemType.KnownType.Join) },
			{ InternalLibraryItemType.KnownType.Procedure, new LibraryItemType("procedure", InternalLibraryItemType.KnownType.Procedure) },
			{ InternalLibraryItemType.KnownType.AnalysisState, new LibraryItemType("analysisstate", InternalLibraryItemType.KnownType.AnalysisState) },
			{ InternalLibraryItemType.KnownType.Bookmark, new LibraryItemType("bookmark", InternalLibraryItemType.KnownType.Bookmark) },
			{ InternalLibraryItemType.KnownType.VisualizationMod, new LibraryItemType("visualization-mod", InternalLibraryItemType.KnownType.VisualizationMod) },
			{ InternalLibraryItemType.KnownType.ActionMod, new LibraryItemType("action-mod", InternalLibraryItemType.KnownType.ActionMod) },
			{ InternalLibraryItemType.KnownType.Shapes, new LibraryItemType("shapes", InternalLibraryItemType.KnownType.Shapes) },
		};

		/// <summary>
		/// Types listed here are searched by LibraryManager.Search. Every entry must also be a key
		/// in Types for FromLibraryEntryType to succeed on results.
		/// </summary>
		private static readonly InternalLibraryItemType.KnownType[] PublicKnownTypes = new [] {
			InternalLibraryItemType.KnownType.AnalysisDxp,
			InternalLibraryItemType.KnownType.Query,
			InternalLibraryItemType.KnownType.Folder,
			InternalLibraryItemType.KnownType.ColorScheme,
			InternalLibraryItemType.KnownType.DataFunction,
			InternalLibraryItemType.KnownType.EltenoBinaryDataFormat,
			InternalLibraryItemType.KnownType.AutomationServicesJob,
			InternalLibraryItemType.KnownType.DataSource,
			InternalLibraryItemType.KnownType.ConnectionDataSource,
			InternalLibraryItemType.KnownType.DataConnection,
			InternalLibraryItemType.KnownType.Column,
			InternalLibraryItemType.KnownType.Filter,
			InternalLibraryItemType.KnownType.Join,
			InternalLibraryItemType.KnownType.Procedure,
			InternalLibraryItemType.KnownType.AnalysisState,
			InternalLibraryItemType.KnownType.Bookmark,
			InternalLibraryItemType.KnownType.VisualizationMod,
			InternalLibraryItemType.KnownType.ActionMod,
			InternalLibraryItemType.KnownType.Shapes,
		};
	}
}
