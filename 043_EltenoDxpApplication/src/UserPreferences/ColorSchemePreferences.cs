/*
 * Stores a default categorical Coloring and a default continuous Coloring as XML text, converting
 * on every access. Setters serialize a Coloring with SaveAs into a memory stream and read it back
 * as a string. Getters parse the stored string into a fresh Coloring with LoadScheme. Null and the
 * empty string stand for each other in both directions, and the Has flags test for that.
 */
using System.IO;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.UserPreferences
{
	[PersistenceVersion(6, 0)]
	[DoNotUseOutsideAssembly]
	internal sealed class ColorSchemePreferences : PreferenceBase
	{
		#region Private fields

		private readonly PreferenceProperty<string> defaultCategoricalColorScheme;
		private readonly PreferenceProperty<string> defaultContinuousColorScheme;

		#endregion


		#region .Constructors

		public ColorSchemePreferences()
		{
			// Both schemes are stored as XML text kept only on this computer (Local scope); an empty
			// string means no scheme is set.
			this.defaultCategoricalColorScheme = AddPreference(new PreferenceProperty<string>(nameof(DefaultCategoricalColorScheme), @"1.01", PreferencePersistenceScope.Local, PreferenceUsage.SingleUser));
			this.defaultContinuousColorScheme = AddPreference(new PreferenceProperty<string>(nameof(DefaultContinuousColorScheme), @"1.01", PreferencePersistenceScope.Local,  PreferenceUsage.SingleUser));
		}

		#endregion


		#region Public properties

		public override string Category => "ColorScheme";
		public override string SubCategory => "Settings";
		/// <summary>
		/// True only when the stored text is neither null nor empty. A scheme set to null is stored
		/// as an empty string, so it reads as false here.
		/// </summary>
		public bool HasDefaultCategoricalScheme => !string.IsNullOrEmpty(this.defaultCategoricalColorScheme.Value);
		public bool HasDefaultContinuousScheme => !string.IsNullOrEmpty(this.defaultContinuousColorScheme.Value);

		/// <summary>
		/// Every get parses a new Coloring, so edits to the returned object are kept only if the
		/// object is assigned back through the setter.
		/// </summary>
		internal Coloring DefaultContinuousColorScheme
		{
			get { return CreateColoring(this.defaultContinuousColorScheme.Value); }
			set { this.defaultContinuousColorScheme.Value = ConvertToXml(value); }
		}

		internal Coloring DefaultCategoricalColorScheme
		{
			get { return CreateColoring(this.defaultCategoricalColorScheme.Value); }

			set { this.defaultCategoricalColorScheme.Value = ConvertToXml(value); }
		}

		#endregion

		/// <summary>
		/// Null or empty text returns null rather than an empty Coloring, which matches what
		/// ConvertToXml stores for a null scheme.
		/// </summary>
		private static Coloring CreateColoring(string xmlDocument)
		{
			if (string.IsNullOrEmpty(xmlDocument))
			{
				return null;
			}
			var coloring = new Coloring();
			using (var mem = new ChunkedMemoryStream().AddUtf8String(xmlDocument))
			{
				// Writing leaves the position at the end of the stream, so without this rewind
				// LoadScheme would find nothing to read.
				mem.Seek(0, SeekOrigin.Begin);
				coloring.LoadScheme(mem);
			}
			return coloring;
		}

		private static string ConvertToXml(Coloring coloring)
		{
			if (coloring == null)
			{
				return string.Empty;
			}

			using (var buffer = new ChunkedMemoryStream())
			{
				coloring.SaveAs(buffer);
				// SaveAs also leaves the position at the end, so the stream is rewound before the
				// reader copies the whole saved scheme into a string.
				buffer.Seek(0, SeekOrigin.Begin);
				using (var schemeReader = new StreamReader(buffer))
				{
					return schemeReader.ReadToEnd();
				}
			}
		}
	}
}
