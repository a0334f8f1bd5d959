using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Cef {

  /// <summary>
  /// Debugging utility. Prints to the standard output using colored font where
  /// yellow is the renderer, green the utility process, and
  /// blue the gpu process.
  /// </summary>
  static class DebugConsole {

    /// <summary>
    /// Writes the provided text to standard out, with a color as describe in ConsoleColors.
    /// </summary>
    /// <param name="text">Text to write to standard out.</param>
    /// <param name="color">Optional color: normal, red, green, yellow, blue.</param>
    public static void WriteLine(string text, string color = null) {
      // A colour name that is not in the table throws KeyNotFoundException. A null colour uses
      // "normal", and the colour is always reset to "normal" afterwards.
      Console.WriteLine(colors[color ?? "normal"] + text + colors["normal"]);
    }

    /// <summary>
    /// Gets the console color name for the process type, or null for the default color.
    /// </summary>
    public static string GetColor(SubProcessType processType)
    {
      switch (processType)
      {
      case SubProcessType.Gpu:
        return "blue";
      case SubProcessType.Renderer:
        return "yellow";
      case SubProcessType.Utility:
        return "green";
      }
      // Other process types print in the default colour.
      return null;
    }

    /// <summary>
    /// Keep a lookup dictionary of console colors. Feel free to add more as we need them.
    /// </summary>
    static readonly Dictionary<string, string> colors = new Dictionary<string, string> {
      {"normal", "\x1b[39m"},
      {"red", "\x1b[91m"},
      {"green", "\x1b[92m"},
      {"yellow", "\x1b[93m"},
      {"blue", "\x1b[94m"}
    };
  };
}
