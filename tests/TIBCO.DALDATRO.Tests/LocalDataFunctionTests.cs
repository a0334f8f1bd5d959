using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.SPlus;
using Xunit;

namespace TIBCO.DALDATRO.Tests
{
	/// <summary>
	/// A DALDATRO script data function run on the local engine, the engine stand-in in the engine
	/// folder beside the tests (stubs/DALDATROEngine), which answers every job with its error.
	/// </summary>
	public class LocalDataFunctionTests
	{
		private sealed class Services : IServiceProvider
		{
			private readonly Dictionary<Type, object> services;

			public Services(Dictionary<Type, object> services) { this.services = services; }

			public object GetService(Type serviceType) => services.TryGetValue(serviceType, out object service) ? service : null;
		}

		[Fact]
		public void ScriptOnTheLocalEngineEndsInTheEnginesError()
		{
			string home = Path.Combine(Path.GetDirectoryName(typeof(LocalDataFunctionTests).Assembly.Location), "engine");
			using (var manager = new DALDATROManagerImpl(home))
			{
				// As the application's services hold them: the data function settings, whose preference
				// asks for the local engine, and the manager that 066's add-in registers.
				var services = new Services(new Dictionary<Type, object>
				{
					{ typeof(DataFunctionSettings), new DataFunctionSettings { UseLocalEnginePrefset = true } },
					{ typeof(DALDATROManager), manager },
				});
				var builder = new DataFunctionDefinitionBuilder("sum", DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor);
				builder.Settings["script"] = "x <- 1 + 1";
				DataFunctionInvocation invocation = new DataFunctionInvocationBuilder(builder.Build(), new ImportContext(services)).Build();
				var executor = new SPlusFunctionExecutor(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor);

				// The executor's run yields the framework's prompt requests, a type internal to it.
				var run = (IEnumerable)typeof(SPlusFunctionExecutor).GetMethod("ExecuteFunction").Invoke(executor, new object[] { invocation });
				var e = Assert.Throws<InvalidOperationException>(() => run.Cast<object>().ToList());

				// The local client reports the error section that the manager read from the engine.
				Assert.Equal(Elteno.Dxp.Data.Properties.Resources.DALDATROEngineError, e.Message);
				DataFunctionExecutionError error = e.Data.Values.OfType<DataFunctionExecutionError>().Single();
				Assert.Equal("no DALDATRO interpreter is installed here (engine stand-in): the job was not run", error.ErrorMessage);
				Assert.Equal(error.ErrorMessage, error.Details);
			}
		}
	}
}
