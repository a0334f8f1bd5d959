using System;
using System.Globalization;
using System.Windows.Forms;
using Elteno.Dxp.Application.Portfolio;
using Elteno.Dxp.Forms.Portfolio.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Portfolio.Help
{
  /// <summary>
  /// Contains helper methods for show contextual help for a Elteno Dxp Portfolio Dialog.
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal static class HelpUtilities
  {
    /// <summary>
    /// A help topic number used for dialogs in portfolio that should not be used anymore.
    /// In the best case, they should present a dialog informing the user to use the Help menu in stead.
    /// </summary>
    public const int PlaceHolderTopicId = 9999999;

    /// <summary>
    /// The file name of the "help" in this module
    /// </summary>
    private const string HelpResourceName = "elteno.help.client.chm";
    
    /// <summary>
    /// Shows the help topic with the given id, or reports an error if the help file is missing.
    /// </summary>
    public static void ShowHelp(Control sender, IServiceProvider serviceProvider, int topicId)
    {
      string helpFile = serviceProvider.GetService<ModulesService>().GetResourcePath(HelpResourceName);
      // A null path means the help file was not found; the error is reported to the user instead
      // of being thrown.
      if (helpFile == null)
      {
        IPortfolioService service = serviceProvider.GetService<IPortfolioService>();

        string message = Localization.Format(Resources.ResourceMissingMessage, HelpResourceName);
        service.ErrorReporter.ReportError(Resources.ResourceMissingTitle, message);
      }
      else
      {
        // The topic id is formatted with the invariant culture so the digits are never localized;
        // it must match the dialog's topic in the help file, for example 301101 becomes "301101".
        System.Windows.Forms.Help.ShowHelp(sender, helpFile, HelpNavigator.TopicId, topicId.ToString(CultureInfo.InvariantCulture));
      }
    }
  }
}
