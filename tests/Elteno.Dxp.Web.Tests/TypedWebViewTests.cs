using System;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Web.Typed;
using Elteno.Dxp.Web.TypeScript;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// The typed web views: the TypeScript client class generated for a backend, and the calls
	/// from the client that reach the backend's Read and Modify methods.
	/// </summary>
	public class TypedWebViewTests
	{
		internal sealed class SampleArgs
		{
			public string Title { get; set; }
		}

		internal sealed class SampleView : ITypedWebView<SampleArgs>
		{
			public int LastValue;
			public CancellationToken LastToken;

			public string InitializationFunction => "init";
			public SampleArgs InitializationArg => new SampleArgs { Title = "t" };
			public TypedWebViewException TransformException(Exception ex) => null;

			[Read]
			public string Echo(string text, [Nullable] string suffix) => text + suffix;

			[Modify]
			public void SetValue(int value, CancellationToken token)
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException(nameof(value));
				}

				LastValue = value;
				LastToken = token;
			}

			public void NotExposed()
			{
			}
		}

		[Fact]
		public void GeneratesTheClientClassAndItsDataTypes()
		{
			var text = TypeScriptFormatter.Format(TypedWebViewScriptGenerator.CreateDocument(typeof(SampleView)));

			Assert.Contains("export interface SampleArgs {", text);
			Assert.Contains("readonly title: string;", text);
			Assert.Contains("export interface ISampleView {", text);
			Assert.Contains("export class SampleView extends WebViewServiceBase implements ISampleView {", text);
			// A Read method answers with a promise; a Modify method that takes a token is cancelable.
			Assert.Contains("echo(text: string, suffix: (string | null)): Promise<string>", text);
			Assert.Contains("return(super.exec(\"Read\", \"Echo\", {text, suffix}));", text);
			Assert.Contains("setValue(value: number): IWebViewOperation<void>", text);
			Assert.Contains("return(super.execCancelable(\"Modify\", \"SetValue\", {value}));", text);
			Assert.Contains("registerNameSpace(\"Services.SampleView\"", text);
			Assert.DoesNotContain("notExposed", text);
		}

		[Fact]
		public void InvokeReadsArgumentsByNameAndPassesTheToken()
		{
			var view = new SampleView();
			var handlers = InvocationHandler.Enumerate(typeof(SampleView)).ToDictionary(h => h.Name);
			Assert.Equal(new[] { "Echo", "SetValue" }, handlers.Keys.OrderBy(k => k));

			Assert.Equal("ab", handlers["Echo"].Invoke(view, "{\"suffix\":\"b\",\"text\":\"a\"}", CancellationToken.None));
			// A Nullable parameter may be left out; a required one may not.
			Assert.Equal("a", handlers["Echo"].Invoke(view, "{\"text\":\"a\"}", CancellationToken.None));
			var missing = Assert.Throws<InvalidOperationException>(() => handlers["Echo"].Invoke(view, "{}", CancellationToken.None));
			Assert.Contains("text", missing.Message);

			using (var source = new CancellationTokenSource())
			{
				handlers["SetValue"].Invoke(view, "{\"value\":7}", source.Token);
				Assert.Equal(7, view.LastValue);
				Assert.Equal(source.Token, view.LastToken);
			}

			// What the method throws comes out as itself, so the view can transform it.
			Assert.Throws<ArgumentOutOfRangeException>(() => handlers["SetValue"].Invoke(view, "{\"value\":-1}", CancellationToken.None));
		}
	}
}
