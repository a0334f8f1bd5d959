/*
 * Drives the installer builder's CreateInstallerControl step against small SDK zip archives built
 * on the fly, and then inspects the WiX source script the step writes. Every model points
 * WixExecutablesDirectory at a new, empty folder, so the build always stops at the tool stage. By
 * then the script has already been written to a fixed work folder under the temp path, which all
 * tests here share. RunBuild turns the step's asynchronous button events into a return value. The
 * last test checks on its own that a folder counts as a WiX folder only when it holds both
 * candle.exe and light.exe.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder;
using Xunit;

public class InstallerBuilderTests
{
	/// <summary>
	/// The WiX schema namespace. Every Element and Descendants lookup below must be qualified with
	/// it, or it would match nothing in the script.
	/// </summary>
	private static readonly XNamespace Wix = "http://schemas.microsoft.com/wix/2006/wi";

	private static string NewDir()
	{
		// The GUID in "N" format gives every call its own folder, so archives, sources and outputs
		// from different tests never collide.
		string dir = Path.Combine(Path.GetTempPath(), "sapbwib-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>Runs the build step on the model and pumps messages until it reports its buttons.</summary>
	private static EnableWindowButtons RunBuild(InstallerBuilderModel model)
	{
		var step = new CreateInstallerControl(model);
		EnableWindowButtons buttons = null;
		bool next = false;
		// Keeps only the button state that marks a failed build: Cancel and Button1 enabled,
		// Button2 disabled. Earlier intermediate states the step reports while it works do not
		// match and are ignored.
		step.ChangeEnabledButtons += (s, e) => { if (e.Cancel && !e.Button2 && e.Button1) buttons = e; };
		step.PerformNext += (s, e) => next = true;
		step.EnterStep();
		var watch = Stopwatch.StartNew();
		// Application.DoEvents processes queued Windows messages on this thread, so events the
		// step raises through the message loop can arrive. The loop ends on the failure state, on
		// PerformNext, or after 60 seconds.
		while (buttons == null && !next && watch.Elapsed < TimeSpan.FromSeconds(60))
		{
			Application.DoEvents();
		}
		// The WiX folder is always empty here, so PerformNext firing would mean the build got past
		// a point it cannot pass.
		Assert.False(next, "the build cannot succeed without the WiX tools");
		Assert.NotNull(buttons);
		return buttons;
	}

	[Fact]
	public void BuildWritesWixScriptOfTheSdkArchive()
	{
		// An SDK zip as SAP ships it: nwrfcsdk/lib/sapnwrfc.dll, nwrfcsdk/include/sapnwrfc.h.
		string src = NewDir();
		Directory.CreateDirectory(Path.Combine(src, "nwrfcsdk", "lib"));
		Directory.CreateDirectory(Path.Combine(src, "nwrfcsdk", "include"));
		File.WriteAllText(Path.Combine(src, "nwrfcsdk", "lib", "sapnwrfc.dll"), "dll");
		File.WriteAllText(Path.Combine(src, "nwrfcsdk", "include", "sapnwrfc.h"), "h");
		string zip = Path.Combine(NewDir(), "sdk.zip");
		// Without includeBaseDirectory, the contents of src form the archive root, so entries
		// begin with nwrfcsdk/.
		ZipFile.CreateFromDirectory(src, zip);

		var model = new InstallerBuilderModel
		{
			NwRfcSdkFileName = zip,
			IsNwRfcSdkSarFile = false,
			ProductVersion = "7.50.0.0",
			Publisher = "Tester",
			WixExecutablesDirectory = NewDir(),
			MsiFileName = Path.Combine(NewDir(), "out.msi"),
		};
		RunBuild(model);

		// The script is read from the fixed work folder, not from the folder of MsiFileName, and
		// it is still there after the failed build.
		string wxs = Path.Combine(Path.GetTempPath(), "_BuildNWRfcInstaller_", "nwrfcsdk.wxs");
		XDocument doc = XDocument.Load(wxs);
		XElement product = doc.Root.Element(Wix + "Product");
		Assert.Equal(model.ProductName, (string)product.Attribute("Name"));
		Assert.Equal("7.50.0.0", (string)product.Attribute("Version"));
		Assert.Equal("Tester", (string)product.Attribute("Manufacturer"));

		// The SDK folders sit under INSTALLDIR, each file in a component of the component group.
		XElement installDir = doc.Descendants(Wix + "Directory").Single(d => (string)d.Attribute("Id") == "INSTALLDIR");
		// The names are sorted because the test does not fix the order in which the builder emits
		// the folders.
		Assert.Equal(new[] { "include", "lib" }, installDir.Elements(Wix + "Directory").Select(d => (string)d.Attribute("Name")).OrderBy(n => n));
		var files = doc.Descendants(Wix + "File").Select(f => (string)f.Attribute("Source")).ToList();
		Assert.Equal(2, files.Count);
		// Each File Source starts with "SourceDir", so the script names files under that root and
		// not by their extracted temp paths.
		Assert.All(files, f => Assert.StartsWith("SourceDir", f));
		Assert.Contains(files, f => f.EndsWith("sapnwrfc.dll"));

		// DXP_NWRFCSDKLIB points at the lib folder, per machine or per user.
		var env = doc.Descendants(Wix + "Environment").ToList();
		// Exactly two Environment elements, one with System="no" and one with System="yes", both
		// pointing at the same value.
		Assert.Equal(new[] { "no", "yes" }, env.Select(e => (string)e.Attribute("System")).OrderBy(s => s));
		Assert.All(env, e => Assert.Equal("[INSTALLDIR]lib", (string)e.Attribute("Value")));
	}

	[Fact]
	public void FileInTheSdkRootGoesIntoInstallDir()
	{
		// The SDK root holds a file of its own beside its lib folder.
		string src = NewDir();
		Directory.CreateDirectory(Path.Combine(src, "nwrfcsdk", "lib"));
		File.WriteAllText(Path.Combine(src, "nwrfcsdk", "lib", "sapnwrfc.dll"), "dll");
		File.WriteAllText(Path.Combine(src, "nwrfcsdk", "readme.txt"), "readme");
		string zip = Path.Combine(NewDir(), "sdk.zip");
		ZipFile.CreateFromDirectory(src, zip);

		RunBuild(new InstallerBuilderModel
		{
			NwRfcSdkFileName = zip,
			ProductVersion = "7.50.0.0",
			Publisher = "Tester",
			WixExecutablesDirectory = NewDir(),
			MsiFileName = Path.Combine(NewDir(), "out.msi"),
		});

		// Every file component names a declared directory; the root's file lies in INSTALLDIR.
		XDocument doc = XDocument.Load(Path.Combine(Path.GetTempPath(), "_BuildNWRfcInstaller_", "nwrfcsdk.wxs"));
		// Ids of all declared directories, INSTALLDIR included, for the cross-check below.
		var directoryIds = doc.Descendants(Wix + "Directory").Select(d => (string)d.Attribute("Id")).ToList();
		// Only components that hold a File count. Components of other kinds, such as the
		// environment ones, are left out.
		var components = doc.Descendants(Wix + "Component").Where(c => c.Element(Wix + "File") != null).ToList();
		Assert.Equal(2, components.Count);
		// No file component may point at a Directory id the script does not declare.
		Assert.All(components, c => Assert.Contains((string)c.Attribute("Directory"), directoryIds));
		Assert.Equal("INSTALLDIR", (string)components.Single(c => ((string)c.Element(Wix + "File").Attribute("Source")).EndsWith("readme.txt")).Attribute("Directory"));
	}

	[Fact]
	public void BuildStopsWhenTheArchiveHoldsNoSdk()
	{
		// The archive root holds only readme.txt and no nwrfcsdk folder.
		string src = NewDir();
		File.WriteAllText(Path.Combine(src, "readme.txt"), "no sdk");
		string zip = Path.Combine(NewDir(), "nosdk.zip");
		ZipFile.CreateFromDirectory(src, zip);
		string wxs = Path.Combine(Path.GetTempPath(), "_BuildNWRfcInstaller_", "nwrfcsdk.wxs");

		// Only the archive and the WiX folder are set. The missing SDK makes the step report
		// failure anyway.
		var model = new InstallerBuilderModel { NwRfcSdkFileName = zip, WixExecutablesDirectory = NewDir() };
		EnableWindowButtons buttons = RunBuild(model);

		// Back and Cancel only, and the work folder was wiped without a new script.
		Assert.True(buttons.Button1);
		Assert.False(buttons.Button2);
		// This holds even if an earlier test in the same process left a script in the shared work
		// folder.
		Assert.False(File.Exists(wxs));
	}

	[Fact]
	public void WixFolderNeedsCandleAndLight()
	{
		string dir = NewDir();
		// Null gives false instead of an exception.
		Assert.False(WixToolset.IsWixToolsetDirectory(null));
		File.WriteAllText(Path.Combine(dir, "candle.exe"), "");
		// Zero-byte files are enough, so only the presence of the two file names is checked, never
		// their contents.
		Assert.False(WixToolset.IsWixToolsetDirectory(new DirectoryInfo(dir)));
		File.WriteAllText(Path.Combine(dir, "light.exe"), "");
		Assert.True(WixToolset.IsWixToolsetDirectory(new DirectoryInfo(dir)));
	}
}
