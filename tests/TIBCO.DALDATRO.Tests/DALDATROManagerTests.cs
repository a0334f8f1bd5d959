/*
 * Each test gets its own temporary home with bin/DALDATRO.exe written from Engine and made
 * executable with chmod, and Dispose deletes the folder. The tests run the manager over that
 * fixture. They check the output and environment of a script, the splitting of a failure into
 * warnings, error and traceback, cancellation before running, the checks on engine limits and
 * home, and string escaping. The fixture needs /bin/sh and chmod.
 */
using System;
using System.Diagnostics;
using System.IO;
using TIBCO.DALDATRO;
using Xunit;

namespace TIBCO.DALDATRO.Tests
{
    /// <summary>
    /// Runs the manager against a small interpreter fixture: a shell script in place of
    /// bin/DALDATRO.exe that speaks the server protocol on stdin/stdout/stderr. A job whose text
    /// contains "fail" reports a warning, an error message and a traceback; any other job has its
    /// lines echoed back as output, and the environment the manager set is printed first.
    /// </summary>
    public class DALDATROManagerTests : IDisposable
    {
        private const string Engine = @"#!/bin/sh
echo '@:-- server started'
while IFS= read -r line; do
  case ""$line"" in
    '@job begin ELTENO')
      fail=0; body=''
      while IFS= read -r l; do
        [ ""$l"" = '@job end ELTENO' ] && break
        case ""$l"" in *fail*) fail=1;; esac
        body=""$body$l
""
      done
      echo '@:-- begin ELTENO'
      if [ $fail = 0 ]; then printf '%s' ""$body""; echo ""home=$DALDATRO_HOME""; echo ""init=$DALDATRO_INIT_EXPR""; echo; fi
      echo '@:-- end ELTENO'
      echo '@:-- error begin ELTENO' >&2
      if [ $fail = 1 ]; then
        echo 'Warning message:' >&2; echo 'x is deprecated' >&2
        echo '@:- error message ELTENO' >&2; echo 'object not found' >&2
        echo '@:- error traceback ELTENO' >&2; echo '1: f()' >&2; echo 'No traceback available' >&2
      fi
      echo '@:-- error end ELTENO' >&2;;
    '@shutdown') exit 0;;
  esac
done
";

        private readonly string home;

        public DALDATROManagerTests()
        {
            // A new GUID per test instance keeps tests from sharing or deleting each other's home.
            home = Path.Combine(Path.GetTempPath(), "daldatro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "bin"));
            string exe = Path.Combine(home, "bin", "DALDATRO.exe");
            // Line endings are made LF, so the shebang and the shell script work even when the
            // source has CRLF.
            File.WriteAllText(exe, Engine.Replace("\r\n", "\n"));
            // Waits for chmod to finish, so the file is executable before any manager starts it.
            Process.Start(new ProcessStartInfo("chmod", "+x \"" + exe + "\"") { UseShellExecute = false }).WaitForExit();
        }

        public void Dispose()
        {
            // An IOException during deletion is ignored, so cleanup cannot fail a test that
            // passed.
            try { Directory.Delete(home, true); } catch (IOException) { }
        }

        [Fact]
        public void ScriptRunsOnAnEngineStartedWithItsPackages()
        {
            using (var manager = new DALDATROManagerImpl(home))
            {
                // This list reaches the init expression unchanged and is split there on ';'.
                manager.LibraryPath = "/lib/a;/lib/b";
                // The empty entry between "stats" and "utils" produces no library() call, as the
                // expected init line shows.
                DALDATROScriptResult result = manager.ExecuteScript(new DALDATROScript("x <- 1\nprint(x)", "stats;;utils"));

                Assert.True(result.IsSuccessful);
                Assert.False(result.HasWarnings);
                // The fixture prints an empty line before its end marker. Four lines therefore
                // means Output keeps no trailing line break after the init line.
                string[] lines = result.Output.Split('\n');
                Assert.Equal("x <- 1", lines[0]);
                Assert.Equal("print(x)", lines[1]);
                // The manager hands the engine the full path of home as DALDATRO_HOME.
                Assert.Equal("home=" + Path.GetFullPath(home), lines[2]);
                Assert.Equal("init=.libPaths(c(daldatroUtils::UserLibrary(create=TRUE), strsplit('/lib/a;/lib/b', ';')[[1]], .libPaths()));library(stats);library(utils);", lines[3]);
                Assert.Equal(4, lines.Length);
            }
        }

        [Fact]
        public void FailedScriptSplitsWarningsErrorAndTraceback()
        {
            using (var manager = new DALDATROManagerImpl(home))
            {
                // The text contains "fail", so the fixture prints no output and writes the whole
                // error block.
                DALDATROScriptResult result = manager.ExecuteScript(new DALDATROScript("fail()"));

                Assert.False(result.IsSuccessful);
                Assert.False(result.WasCanceled);
                Assert.Equal("", result.Output);
                // Only the text after "Warning message:" is kept, and the traceback leaves out the
                // line "No traceback available".
                Assert.Equal("x is deprecated", result.Warnings);
                Assert.Equal("object not found", result.Error);
                Assert.Equal("1: f()", result.Traceback);
                // A failed evaluation gives an empty string rather than the error text.
                Assert.Equal("", manager.EvaluateSimpleExpression("fail"));
            }
        }

        [Fact]
        public void CanceledScriptNeverRunsAndCanBeSubmittedAgain()
        {
            using (var manager = new DALDATROManagerImpl(home))
            {
                var script = new DALDATROScript("1");
                // Cancelling before submission makes the next ExecuteScript return a canceled
                // result. The resubmission below runs normally, so one cancel applies only once.
                manager.CancelScript(script);
                DALDATROScriptResult canceled = manager.ExecuteScript(script);
                Assert.True(canceled.WasCanceled);
                Assert.False(canceled.IsSuccessful);

                Assert.True(manager.ExecuteScript(script).IsSuccessful);
            }
        }

        [Fact]
        public void EngineLimitsAndHomeAreChecked()
        {
            // The bin folder has no bin/DALDATRO.exe beneath it, so it is refused as a home.
            Assert.Throws<ArgumentException>(() => new DALDATROManagerImpl(Path.Combine(home, "bin")));
            using (var manager = new DALDATROManagerImpl(home))
            {
                manager.MaxEngineCount = 4;
                manager.MaxConcurrentEngineCount = 3;
                // The concurrent limit may not exceed the engine limit of 4, and an engine limit
                // of 0 is refused.
                Assert.Throws<ArgumentOutOfRangeException>(() => manager.MaxConcurrentEngineCount = 5);
                Assert.Throws<ArgumentException>(() => manager.MaxEngineCount = 0);
                // Lowering the engine limit to 2 also pulls the concurrent limit down from 3 to 2.
                manager.MaxEngineCount = 2;
                Assert.Equal(2, manager.MaxConcurrentEngineCount);
                Assert.Equal(new[] { "" }, manager.TabComplete(""));
            }
        }

        [Fact]
        public void EscapeStringQuotesForALiteral()
        {
            // The default quote is a single quote. The quote, the backslash and the newline are
            // each escaped with a backslash; the second call shows that another quote character
            // can be passed in.
            Assert.Equal(@"'a\'b\\c\n'", DALDATROScript.EscapeString("a'b\\c\n"));
            Assert.Equal("\"say \\\"hi\\\"\"", DALDATROScript.EscapeString("say \"hi\"", "\""));
        }
    }
}
