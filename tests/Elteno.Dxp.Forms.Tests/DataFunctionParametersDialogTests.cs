using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Forms.Data.ExternalFunctions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Utilities;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// A data function chosen from the library list of Data Function Properties' Insert...
	/// opens in the parameters dialog, as the dialog's OnDataFunctionSelected opens it.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class DataFunctionParametersDialogTests
	{
		private static T Field<T>(ExecuteFunctionParametersDialog dialog, string name) => (T)typeof(ExecuteFunctionParametersDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);

		/// <summary>
		/// A DALDATRO script function opens with its name and the default run location, and is added
		/// to the analysis under that name with its script.
		/// </summary>
		[Fact]
		public void DaldatroScriptFunction_OpensWithItsNameAndTheDefaultRunLocation()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("x\r\n1\r\n2\r\n")));
				var builder = new DataFunctionDefinitionBuilder("Untitled", DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor) { DisplayName = "sumfx" };
				builder.Settings[DataFunctionConstants.ScriptKey] = "out <- x + 1";
				var thread = application.Document.Context.GetService<ApplicationThread>();
				var log = new DataFunctionActionLogContext(application.Document.Context.GetService<ServerLoggerManager>(), "Data function properties - Insert", thread.SessionId, thread.AnalysisInstanceId);
				using (var dialog = new ExecuteFunctionParametersDialog(application.Document, builder.Build(), log))
				{
					Assert.Equal("sumfx", Field<TextBox>(dialog, "DataFunctionNameTextBox").Text);
					Assert.Equal(Properties.Resources.DataFunctionRunLocationDefaultText, Field<ComboBox>(dialog, "RunLocationComboBox").Text);
					DataFunction added = application.Document.Data.DataFunctions.Single();
					Assert.Equal("sumfx", added.Name);
					Assert.Equal("out <- x + 1", added.DataFunctionDefinition.Settings[DataFunctionConstants.ScriptKey]);
				}
			});
		}
	}
}
