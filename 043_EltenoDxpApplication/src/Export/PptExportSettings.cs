using Elteno.Dxp.Drawing;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Export
{
	/// <summary>
	/// PowerPoint export options; a new instance starts with every flag false and every name null.
	/// </summary>
	internal sealed class PptExportSettings : ExportSettings
	{
		private bool useExistingPresentation;
		private string existingPresentationName;
		private bool useVectorGraphics;
		private bool useCompatibilityMode;
		private string targetFileName;

		/// <summary>
		/// Gets or sets the filename that the shapes in the presentation will be linked to.
		/// If the filename does not exist it will be created.
		/// </summary>
		public string TargetFileName
		{
			get { return targetFileName; }
			set { targetFileName = value; }
		}

		/// <summary>
		/// Get or sets a value indicating whether an existing presentation should be updated or
		/// a new presentation created.
		/// </summary>
		public bool UseExistingPresentation
		{
			get
			{
				return useExistingPresentation;
			}
			set
			{
				useExistingPresentation = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of an existing presentation file that is to be updated.
		/// </summary>
		public string ExistingPresentationName
		{
			get
			{
				return existingPresentationName;
			}
			set
			{
				existingPresentationName = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether vector graphics should be used in the exported PowerPoint file.
		/// This option may result in larger files.
		/// </summary>
		public bool UseVectorGraphics
		{
			get { return useVectorGraphics; }
			set { useVectorGraphics = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether or not to enable compatibility mode.
		/// Compatibility mode is used if the exported presentation will be used in an old PowerPoint version.
		/// Note that this option results in a loss of functionality that could otherwise be used in
		/// presentations that are only opened in a recent PowerPoint version.
		/// </summary>
		public bool UseCompatibilityMode
		{
			get { return useCompatibilityMode; }
			set { useCompatibilityMode = value; }
		}

		/// <summary>
		/// Copies PowerPoint-specific values only from another PptExportSettings; otherwise only
		/// the base class settings are transferred.
		/// </summary>
		internal override void ApplySettings( ExportSettings otherSettings )
		{
			// Null, or a settings object of another export type, yields null and skips the block
			// below.
			PptExportSettings pptExportSettings = otherSettings as PptExportSettings;

			if( pptExportSettings != null )
			{
				// UseExistingPresentation and ExistingPresentationName are both copied, so the
				// flag and the file it refers to stay paired.
				UseExistingPresentation = pptExportSettings.UseExistingPresentation;
				UseVectorGraphics = pptExportSettings.UseVectorGraphics;
				ExistingPresentationName = pptExportSettings.ExistingPresentationName;
			}

			// Runs for every source, whether or not the type matched, so shared settings are
			// always applied.
			base.ApplySettings( otherSettings );
		}
	}
}
