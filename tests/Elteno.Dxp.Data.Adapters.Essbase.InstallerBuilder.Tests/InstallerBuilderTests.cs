/*
 * Runs the Essbase client installer step against a fake EPM Oracle home and checks the WiX script
 * it writes. NewClientHome lays out a bin folder and the runtime client bin folder in a fresh temp
 * directory. The build test points the model at that home and starts the step with EnterStep. It
 * then waits for the button event and parses the .wxs file from a fixed temp subfolder. The second
 * test checks the directory test, which depends on the same layout.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder;
using Xunit;

public class InstallerBuilderTests
{
	/// <summary>
	/// Product, File and Environment are looked up in this namespace; without it the Element and
	/// Descendants lookups would find nothing in the generated script.
	/// </summary>
	private static readonly XNamespace Wix = "http://schemas.microsoft.com/wix/2006/wi";
	/// <summary>
	/// This relative path is where NewClientHome puts the runtime client, where the second test
	/// deletes a file, and what the expected DXP_ESSBASEPATH value ends with.
	/// </summary>
	private const string RuntimeClient = @"common\EssbaseRTC-64\11.1.2.0";

	private static string NewDir()
	{
		// The "N" format gives 32 hex digits with no hyphens, so every call gets its own new
		// folder. Nothing here deletes these folders afterwards.
		string dir = Path.Combine(Path.GetTempPath(), "essib-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>An EPM Oracle home with the client's bin folder and runtime client files.</summary>
	private static string NewClientHome()
	{
		string home = NewDir();
		Directory.CreateDirectory(Path.Combine(home, "bin"));
		// Each file gets a one-character body; the checks below go only by file names and
		// existence.
		File.WriteAllText(Path.Combine(home, "bin", "epm.dll"), "x");
		string rtcBin = Path.Combine(home, RuntimeClient, "bin");
		Directory.CreateDirectory(rtcBin);
		foreach (string f in new[] { "essapinu.dll", "essotlnu.dll", "essbase.mdb" })
		{
			File.WriteAllText(Path.Combine(rtcBin, f), "x");
		}
		return home;
	}

	[Fact]
	public void BuildWritesWixScriptOfTheClientFiles()
	{
		var model = new InstallerBuilderModel
		{
			EpmOracleHomeDirectory = NewClientHome(),
			ProductVersion = "11.1.2.4",
			Publisher = "Tester",
			WixExecutablesDirectory = NewDir(),
			MsiFileName = Path.Combine(NewDir(), "out.msi"),
		};
		var step = new CreateInstallerControl(model);
		EnableWindowButtons buttons = null;
		// Only an event with Button1 enabled is kept. Earlier events with Button1 off do not stop
		// the wait, so the loop ends only when the step reaches that state.
		step.ChangeEnabledButtons += (s, e) => { if (e.Button1) buttons = e; };
		step.EnterStep();
		var watch = Stopwatch.StartNew();
		// DoEvents pumps pending Windows messages, so work posted back to this thread can run and
		// raise the event. The 60-second limit keeps a hung build from blocking the test forever.
		while (buttons == null && watch.Elapsed < TimeSpan.FromSeconds(60))
		{
			Application.DoEvents();
		}
		// Without the WiX tools the build ends on its error, with Back and Cancel offered.
		Assert.NotNull(buttons);
		Assert.False(buttons.Button2);

		// The script is read from a fixed folder under the temp path, not from the folder that
		// MsiFileName names.
		XDocument doc = XDocument.Load(Path.Combine(Path.GetTempPath(), "_BuildDxpEssbaseClientInstaller_", "EssbaseClient.wxs"));
		XElement product = doc.Root.Element(Wix + "Product");
		// The product name is compared with the model's own value, so the test does not tie itself
		// to how that name is formed.
		Assert.Equal(model.ProductName, (string)product.Attribute("Name"));
		Assert.Equal("11.1.2.4", (string)product.Attribute("Version"));

		// Every copied client file is packed: epm.dll and the three runtime client files.
		var files = doc.Descendants(Wix + "File").Select(f => Path.GetFileName(((string)f.Attribute("Source")).Replace('\\', '/'))).OrderBy(n => n);
		Assert.Equal(new[] { "epm.dll", "essapinu.dll", "essbase.mdb", "essotlnu.dll" }, files);

		// The adapter finds the client through DXP_EPM_HOME and DXP_ESSBASEPATH.
		var env = doc.Descendants(Wix + "Environment").Select(e => (string)e.Attribute("Name") + "=" + (string)e.Attribute("Value")).Distinct().OrderBy(v => v);
		Assert.Equal(new[] { "DXP_EPM_HOME=[INSTALLDIR]", @"DXP_ESSBASEPATH=[INSTALLDIR]common\EssbaseRTC-64\11.1.2.0" }, env);
	}

	[Fact]
	public void ClientFolderNeedsBinAndTheRuntimeClientFiles()
	{
		string home = NewClientHome();
		Assert.True(OracleEssbaseClient.IsOracleEssbaseClientDirectory(new DirectoryInfo(home)));
		File.Delete(Path.Combine(home, RuntimeClient, "bin", "essbase.mdb"));
		Assert.False(OracleEssbaseClient.IsOracleEssbaseClientDirectory(new DirectoryInfo(home)));
		Assert.False(OracleEssbaseClient.IsOracleEssbaseClientDirectory(null));
		// A version that can't be read gives no parts.
		Assert.Empty(OracleEssbaseClient.GetVersionInformation(home));
	}
}
