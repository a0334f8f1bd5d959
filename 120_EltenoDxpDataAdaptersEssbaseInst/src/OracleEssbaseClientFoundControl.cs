/*
 * Wizard step for confirming or changing the detected Essbase client directory. The child control
 * reports the directory on every edit, or null when it is not valid, and this value is kept in a
 * field. Button 2 follows whether that value is set, and leaving the step writes it back to the
 * model.
 */
namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
	using System.Diagnostics;
	using System.IO;
	using System.Windows.Forms;

	using Properties;

	/// <summary>
	/// Step in the installer builder telling that an Oracle Essbase Client installation was found.
	/// </summary>
	internal partial class OracleEssbaseClientFoundControl : InstallerBuilderStep
	{
		private DirectoryInfo oracleEpmHomeDirectory;

		internal OracleEssbaseClientFoundControl(InstallerBuilderModel model)
			: base(model)
		{
			InitializeComponent();
			oracleEpmHomeDirectoryControl.ChangedHomeDirectory += HandleChangedHomeDirectory;
		}

		internal override void EnterStep()
		{
			// An empty model path becomes null, so the text box is cleared and Next is disabled,
			// because IsOracleEssbaseClientDirectory(null) is false.
			oracleEpmHomeDirectory = string.IsNullOrEmpty(Model.EpmOracleHomeDirectory) ? null : new DirectoryInfo(Model.EpmOracleHomeDirectory);
			// If the text actually changes, the child's TextChanged sends ChangedHomeDirectory,
			// and HandleChangedHomeDirectory replaces the field with the checked value.
			oracleEpmHomeDirectoryControl.Directory = oracleEpmHomeDirectory;

			RaiseChangeEnabledButtons(new EnableWindowButtons(true, OracleEssbaseClient.IsOracleEssbaseClientDirectory(oracleEpmHomeDirectory), true));
		}

		internal override bool LeaveStep()
		{
			// A null directory is stored as an empty string.
			Model.EpmOracleHomeDirectory = oracleEpmHomeDirectory == null ? string.Empty : oracleEpmHomeDirectory.FullName;
			
			return true;
		}

		private void HandleChangedHomeDirectory(object sender, DirectoryInfo homeDir)
		{
			// A null value here means the typed path failed validation, which disables Next.
			oracleEpmHomeDirectory = homeDir;
			RaiseChangeEnabledButtons(new EnableWindowButtons(true, homeDir != null, true));
		}

		private void HandleDownloadLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The link is handed to the shell, which opens it with the default handler.
			Process.Start(OracleEssbaseClient.DownloadLocationLink);
		}
	}
}
