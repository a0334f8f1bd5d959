/*
 * Drives a WiX Burn bootstrapper application through install and uninstall flows with no real Burn
 * engine, checking the phase the UI controller reports and the actions it asks the engine for.
 * RecordingEngine sits behind Burn's Engine wrapper: it serves string variables from a dictionary
 * and appends the Detect, Plan, Apply and Quit requests to Calls in order. The test constructor
 * wires the engine, the command, the logger and the dispatcher into the adapter by reflection
 * before it creates the controller, and Raise then fires the adapter's protected callbacks the way
 * Burn would. xUnit builds a new instance for each test, so every test starts with empty Calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Threading;
using Bootstrapper;
using Bootstrapper.Controller;
using Bootstrapper.Model;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

/// <summary>Test engine: keeps string variables and records what the UI asks Burn to do.</summary>
internal sealed class RecordingEngine : IBootstrapperEngine
{
	/// <summary>
	/// Values read by GetVariableString and written by SetVariableString; a name that is absent
	/// reads as an error, not as an empty string.
	/// </summary>
	public readonly Dictionary<string, string> Variables = new Dictionary<string, string>();
	/// <summary>
	/// Requests in the order they arrive; the tests compare the whole list or single positions in
	/// it.
	/// </summary>
	public readonly List<string> Calls = new List<string>();

	/// <summary>
	/// Follows the size-then-copy protocol. For "Elteno", pcchValue 6 is too small: it becomes 7
	/// (the text plus a terminator), the error is returned and nothing is copied. With 7, seven
	/// UTF-16 chars including the null are copied and pcchValue becomes 6.
	/// </summary>
	public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
	{
		string value;
		if (!Variables.TryGetValue(wzVariable, out value)) return unchecked((int)0x80070490);
		if (pcchValue < value.Length + 1) { pcchValue = value.Length + 1; return unchecked((int)0x800700EA); }
		char[] chars = (value + "\0").ToCharArray();
		// The caller's buffer must hold pcchValue chars, which the length check above guarantees
		// for the terminator too.
		Marshal.Copy(chars, 0, wzValue, chars.Length);
		pcchValue = value.Length;
		return 0;
	}
	/// <summary>
	/// Reads the caller's null-terminated UTF-16 string and overwrites any earlier value under the
	/// same name.
	/// </summary>
	public void SetVariableString(string wzVariable, IntPtr wzValue) { Variables[wzVariable] = Marshal.PtrToStringUni(wzValue); }
	public void Log(LogLevel level, string wzMessage) { }
	public void Detect(IntPtr hwndParent) { Calls.Add("Detect"); }
	public void Plan(LaunchAction action) { Calls.Add("Plan " + action); }
	public void Apply(IntPtr hwndParent) { Calls.Add("Apply"); }
	public void Quit(int dwExitCode) { Calls.Add("Quit " + dwExitCode); }
	public void GetPackageCount(out int pcPackages) { pcPackages = 0; }
	/// <summary>
	/// Numeric and version variables always read as not found, so any UI code that needs one takes
	/// its not-found path.
	/// </summary>
	public int GetVariableNumeric(string wzVariable, out long pllValue) { pllValue = 0; return unchecked((int)0x80070490); }
	public int GetVariableVersion(string wzVariable, out long pqwValue) { pqwValue = 0; return unchecked((int)0x80070490); }
	/// <summary>
	/// These throw, so any flow that formats, escapes or evaluates conditions fails the test
	/// instead of getting a made-up answer.
	/// </summary>
	public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotSupportedException(); }
	public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotSupportedException(); }
	public void EvaluateCondition(string wzCondition, out bool pf) { throw new NotSupportedException(); }
	public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) { pnResult = 0; }
	public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) { pnResult = 0; }
	public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) { }
	public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) { }
	public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) { }
	public void SetVariableNumeric(string wzVariable, long llValue) { }
	public void SetVariableVersion(string wzVariable, long qwValue) { }
	public void CloseSplashScreen() { }
	public int Elevate(IntPtr hwndParent) { return 0; }
	public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) { }
}

public class BootstrapperFlowTests
{
	/// <summary>
	/// The WiX constructors, setters and callbacks the tests reach are not public, so every
	/// reflection lookup uses these flags.
	/// </summary>
	private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
	private readonly RecordingEngine engine = new RecordingEngine();
	private readonly BootstrapperAdapter ba = new BootstrapperAdapter();
	private readonly BootstrapperUiController controller;

	public BootstrapperFlowTests()
	{
		// Variables the UI can read at start-up; the package ids the tests raise ("Main") match
		// MainPackage.
		engine.Variables["MainPackage"] = "Main";
		engine.Variables["MsiFailPanel"] = "FatalError";
		engine.Variables["WixBundleName"] = "Elteno";
		// Burn hands the application its engine and command line; here they are set the same way.
		var wrapped = (Engine)typeof(Engine).GetConstructor(Any, null, new[] { typeof(IBootstrapperEngine) }, null).Invoke(new object[] { engine });
		typeof(BootstrapperApplication).GetProperty("Engine").GetSetMethod(true).Invoke(ba, new object[] { wrapped });
		// Command is a struct, so it is boxed once and every field is set on that same box;
		// setting a field on an unboxed copy would be lost.
		object command = new Command();
		typeof(Command).GetField("action", Any).SetValue(command, LaunchAction.Install);
		typeof(Command).GetField("display", Any).SetValue(command, Display.Full);
		typeof(Command).GetField("wzCommandLine", Any).SetValue(command, string.Empty);
		typeof(BootstrapperApplication).GetProperty("Command").GetSetMethod(true).Invoke(ba, new[] { command });
		// Static hooks that every test sets again, so they point at this test's adapter and at the
		// test thread's dispatcher.
		Logger.BootstrapperApplication = ba;
		BootstrapperAdapter.Dispatcher = Dispatcher.CurrentDispatcher;
		// Built last, once the adapter already has its Engine and Command.
		controller = new BootstrapperUiController(new BootstrapperUiEngine(ba));
	}

	/// <summary>Raises an engine callback on the application, as Burn does.</summary>
	private T Raise<T>(string callback, T args) where T : EventArgs
	{
		// The callback is looked up by name, so a misspelt name gives a null method and the test
		// fails with a null reference.
		typeof(BootstrapperApplication).GetMethod(callback, Any).Invoke(ba, new object[] { args });
		// The same args object is returned so the test can read the Result the handler wrote into
		// it.
		return args;
	}

	/// <summary>
	/// Read again on every use, so each assertion sees the controller's current phase.
	/// </summary>
	private BootstrapperState State => controller.GetBootstrapperState();

	[Fact]
	public void TheWixHostFindsTheAdapterAsTheApplication()
	{
		// Burn's managed host loads the assembly its configuration names and creates the type
		// that the assembly's BootstrapperApplication attribute names.
		MethodInfo lookup = typeof(BootstrapperApplicationFactory).GetMethod("GetBootstrapperApplicationTypeFromAssembly", BindingFlags.Static | BindingFlags.NonPublic);
		Assert.Equal(typeof(BootstrapperAdapter), lookup.Invoke(null, new object[] { "Bootstrapper" }));
	}

	[Fact]
	public void FreshInstallPlansAppliesAndReportsAFailedPackage()
	{
		// Main is detected as absent, so once detection completes the controller plans an install
		// by itself, with no UI action.
		Raise("OnDetectBegin", new DetectBeginEventArgs(false, 1));
		Raise("OnDetectPackageComplete", new DetectPackageCompleteEventArgs("Main", 0, PackageState.Absent));
		Raise("OnDetectComplete", new DetectCompleteEventArgs(0));
		Assert.Equal(new[] { "Plan Install" }, engine.Calls);

		// A plan that completes with status 0 leads straight to Apply, the second recorded call.
		Raise("OnPlanComplete", new PlanCompleteEventArgs(0));
		Assert.Equal("Apply", engine.Calls[1]);

		Raise("OnExecutePackageBegin", new ExecutePackageBeginEventArgs("Main", true));
		Assert.Equal(BootstrapperPhase.InstallShowSummary, State.CurrentBootstrapperPhase);

		// 0x80070643 (fatal error during installation) keeps its low word, 1603, and stops the rest.
		var failed = Raise("OnExecutePackageComplete", new ExecutePackageCompleteEventArgs("Main", unchecked((int)0x80070643), ApplyRestart.None, 0));
		Assert.Equal(Result.Cancel, failed.Result);
		Assert.Equal(BootstrapperPhase.Error, State.CurrentBootstrapperPhase);
		Assert.Equal(1603, State.LatestExitCode);

		// Once apply completes, the Error phase moves on to Summary.
		Raise("OnApplyComplete", new ApplyCompleteEventArgs(unchecked((int)0x80070643), ApplyRestart.None));
		Assert.Equal(BootstrapperPhase.Summary, State.CurrentBootstrapperPhase);
	}

	[Fact]
	public void InstalledProductAsksBeforeUninstallAndHonoursCancel()
	{
		// Prereq being absent does not matter: Main is present, so detection ends in Present, and
		// nothing is planned or applied.
		Raise("OnDetectPackageComplete", new DetectPackageCompleteEventArgs("Prereq", 0, PackageState.Absent));
		Raise("OnDetectPackageComplete", new DetectPackageCompleteEventArgs("Main", 0, PackageState.Present));
		Raise("OnDetectComplete", new DetectCompleteEventArgs(0));
		Assert.Equal(BootstrapperPhase.Present, State.CurrentBootstrapperPhase);
		Assert.Empty(engine.Calls);

		// Uninstall waits for Confirm before planning.
		controller.Uninstall();
		Assert.Equal(BootstrapperPhase.Confirm, State.CurrentBootstrapperPhase);
		Assert.Empty(engine.Calls);
		controller.Confirm();
		Assert.Equal(BootstrapperPhase.Uninstall, State.CurrentBootstrapperPhase);
		Assert.Equal(new[] { "Plan Uninstall" }, engine.Calls);

		// Closing mid-operation only marks it cancelled; the next callbacks pass Cancel to Burn
		// and a finished plan is not applied.
		controller.Close(false);
		Assert.Equal(BootstrapperPhase.Canceled, State.CurrentBootstrapperPhase);
		// The Result comes from the args object that Raise returned.
		Assert.Equal(Result.Cancel, Raise("OnApplyBegin", new ApplyBeginEventArgs()).Result);
		Raise("OnPlanComplete", new PlanCompleteEventArgs(0));
		// No recorded call equals "Apply", so the cancelled operation's plan was never applied.
		Assert.DoesNotContain("Apply", engine.Calls);
	}
}
