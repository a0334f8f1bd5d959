using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Forms.Framework.Scripting;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The value box of a script parameter in the script parameters dialog.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class ScriptArgumentValueTests
	{
		/// <summary>
		/// An argument that held a typed value is given an expression: the box shows the
		/// expression and the argument keeps it.
		/// </summary>
		[Fact]
		public void ExpressionGivenAfterATypedValueIsKept()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("x\r\n1\r\n2\r\n")));
				using (var control = new ScriptArgumentValueControl(application.Document.ScriptManager, ScriptLanguage.IronPython27, ScriptParameterType.Integer, 5))
				{
					var expression = new ScriptArgumentExpressionValue("1 + 2", null);

					control.ArgumentValue = expression;

					Assert.Same(expression, control.ArgumentValue);
				}
			});
		}
	}
}
