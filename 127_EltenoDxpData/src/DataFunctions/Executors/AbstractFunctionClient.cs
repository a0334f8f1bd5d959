using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using log4net;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.SPlus;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Tibco.SplusServer.Api.Domain;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
    /// <summary>
    /// Common base class for function client implementations.
    /// </summary>
    internal abstract class AbstractFunctionClient : IFunctionClientWrapper
    {
        DataFunctionInvocation dataFunctionInvocation;
        bool debug;

        /// <summary>
        /// Gets whether debug mode has been turned on in the server settings
        /// </summary>
        protected bool Debug
        {
            get { return this.debug; }
        }

        /// <summary>
        /// Upper bound shared by subclasses for script output length, in characters.
        /// </summary>
        protected const int MaxScriptOutputLength = 2000000;

        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SPlusFunctionExecutor));
        bool isFunction;
        bool isAggregation;

        readonly List<List> splusInputParameters = new List<List>();
        readonly List<List> splusOutputParameters = new List<List>();
        string scriptOrFunctionStr = string.Empty;
        readonly List<string> trimmedPackageList = new List<string>();

        /// <summary>
        /// Gets the current progress message indicating that data is being uploaded to the R server.
        /// </summary>
        protected abstract string UploadDataProgressMessage { get; }

        /// <summary>
        /// Override in subclass to acquire information needed to create the job on the R server.
        /// </summary>
        protected abstract IEnumerable<PromptRequest> OnInit(DataFunctionInvocation invocation);

        /// <summary>
        /// Override in subclass to upload data to the R server.
        /// </summary>
        protected abstract List PrepareInputArtifact(InputParameter argument, DataRowReader value, string argTypeStr);

        /// <summary>
        /// Override in subclass to prepare functions for executing on the R server.
        /// </summary>
        protected abstract List PrepareOutputArtifact(OutputParameter result);

        /// <summary>
        /// Override in subclass to do the actual job creation and execution.
        /// </summary>
        protected abstract void OnExecuting();

        /// <summary>
        /// Override in subclass to receive an artifact from the R server.
        /// </summary>
        protected abstract DataRowReader CreateOutputReader(DataFunctionInvocation invocation, OutputParameter result, ColumnOrigin inputColumnsOrigin);

        /// <summary>
        /// Creates an instance of <see cref="AbstractFunctionClient"/> class.
        /// </summary>
        protected AbstractFunctionClient(bool useRestrictedExecutionMode)
        {
            this.UseRestrictedExecutionMode = useRestrictedExecutionMode;
        }

        #region Properties

        protected static ILog Logger
        {
            get { return logger; }
        }

        protected DataFunctionInvocation DataFunctionInvocation
        {
            get { return dataFunctionInvocation; }
        }

        protected IEnumerable<List> SplusInputParameters
        {
            get { return splusInputParameters; }
        }

        protected IEnumerable<List> SplusOutputParameters
        {
            get { return splusOutputParameters; }
        }

        protected string ScriptOrFunctionStr
        {
            get { return scriptOrFunctionStr; }
        }

        protected IList<string> TrimmedPackageList
        {
            get { return trimmedPackageList; }
        }

        protected string AnalyticType
        {
            get
            {
                // Aggregation is checked first, so it takes priority if both flags were ever set.
                if (isAggregation)
                    return "aggregationScript";
                if (isFunction)
                    return "function";
                return "script";
            }
        }

        public bool UseRestrictedExecutionMode { get; }
        #endregion Properties

        /// <summary>
        /// Common code for preparing scalar arguments.
        /// </summary>
        protected static Vector CreateScalar(string name, bool value)
        {
            List<Item> valueList = new List<Item>();
            // The invariant culture keeps the text as "True" or "False" whatever the user's
            // locale.
            valueList.Add(new Item(value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            return new Vector(name, Tibco.SplusServer.Api.Domain.DataType.logical, null, valueList);
        }

        /// <summary>
        /// Common code for preparing scalar arguments.
        /// </summary>
        protected static Vector CreateScalar(string name, string value)
        {
            List<Item> valueList = new List<Item>();
            valueList.Add(new Item(value));
            return new Vector(name, Tibco.SplusServer.Api.Domain.DataType.character, null, valueList);
        }

        /// <summary>
        /// Converts a IEnumerable that contains list objects to a single list.
        /// </summary>
        protected static List CreateList(IEnumerable<List> list)
        {
            List result = new List();
            foreach (List item in list)
            {
                result.Components.Add(new Component(item));
            }
            return result;
        }

        /// <summary>
        /// Converts a IEnumerable that contains list objects to a single named list.
        /// </summary>
        protected static List CreateList(IEnumerable<List> list, string name)
        {
            List result = CreateList(list);
            result.Name = name;
            return result;
        }

        /// <summary>
        /// Converts a sequence of strings to a named vector.
        /// </summary>
        protected static Vector CreateVector(string name, IEnumerable<string> items)
        {
            List<Item> valueList = new List<Item>();
            foreach (string item in items)
            {
                valueList.Add(new Item(item));
            }
            return new Vector(name, Tibco.SplusServer.Api.Domain.DataType.character, null, valueList);
        }

        #region IFunctionClient Members

        /// <summary>
        /// Asks the server to create and run the job using the configured executor.
        /// </summary>
        public IEnumerable<PromptRequest> RunFunction(DataFunctionInvocation invocation)
        {
            // This method is an iterator, so nothing here runs until the caller enumerates it; the
            // invocation is stored only on first enumeration.
            dataFunctionInvocation = invocation;

            // Prompts raised by initialization are passed to the caller before any upload;
            // execution resumes only after the caller asks for the next item.
            foreach (PromptRequest response in Initialize(invocation))
            {
                yield return response;
            }

            // Order matters: inputs, outputs and packages are gathered before OnExecuting, which
            // reads them, and results are read only after it returns.
            BeforeExecute();

            OnExecuting();

            AfterExecute();
        }

        public virtual IEnumerable<PromptRequest> PromptForCredentials()
        {
            yield break;
        }

        private void BeforeExecute()
        {
            // Relies on isFunction set during Initialize; a function sends its name, a script
            // sends its text from the "script" setting.
            scriptOrFunctionStr = isFunction ? dataFunctionInvocation.DataFunctionDefinition.FunctionName : dataFunctionInvocation.DataFunctionDefinition.Settings["script"];

            foreach (var argument in dataFunctionInvocation.DataFunctionDefinition.InputParameters)
            {
                // Any parameter type other than Column or Value is sent as "table".
                string argTypeStr = "table";
                if (argument.ParameterType == ParameterType.Column)
                    argTypeStr = "vector";
                else if (argument.ParameterType == ParameterType.Value)
                    argTypeStr = "value";

                DataRowReader value;
                // Inputs with a bound value are uploaded under a progress subtask so the upload is
                // shown to the user.
                if (dataFunctionInvocation.TryGetInput(argument.Name, out value))
                {
                    ProgressService.CurrentProgress.ExecuteSubtask(UploadDataProgressMessage, () =>
                    {
                        List list = PrepareInputArtifact(argument, value, argTypeStr);
                        // These lists are only ever added to, so running twice on the same
                        // instance would accumulate entries.
                        splusInputParameters.Add(list);
                    });
                }
                else if (!isFunction) // For aggregation and script create info about empty input artifacts
                {
                    List inputList = new List(
                         CreateScalar("name", argument.Name),
                         CreateScalar("type", argTypeStr),
                         CreateScalar("isReference", false)
                    );
                    splusInputParameters.Add(inputList);
                }
            }

            foreach (OutputParameter result in dataFunctionInvocation.DataFunctionDefinition.OutputParameters)
            {
                splusOutputParameters.Add(PrepareOutputArtifact(result));
            }

            string packages;
            if (dataFunctionInvocation.DataFunctionDefinition.Settings.TryGetValue("package", out packages))
            {
                // Packages are separated by semicolons; blanks and whitespace-only entries are
                // dropped. Example: "a; ;b;" gives "a" and "b".
                string[] packageList = packages.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in packageList)
                {
                    string trimmedPackage = item.Trim();
                    if (!string.IsNullOrEmpty(trimmedPackage))
                        trimmedPackageList.Add(trimmedPackage);
                }
            }
        }

        private IEnumerable<PromptRequest> Initialize(DataFunctionInvocation invocation)
        {
            var dataFunctionSettings = invocation.ImportContext.GetService<DataFunctionSettings>();
            // Debug can only be switched on here, never back off.
            if (dataFunctionSettings.EnableDebugPrefset)
                debug = true;

            string analyticType;
            // An explicit analyticType wins; an unknown value leaves both flags false, which
            // AnalyticType reports as "script".
            if (invocation.DataFunctionDefinition.Settings.TryGetValue("analyticType", out analyticType))
            {
                isAggregation = analyticType == "aggregationScript";
                isFunction = analyticType == "function";
            }
            else
            {
                // Without analyticType, a definition lacking a "script" setting is treated as a
                // function.
                isFunction = !invocation.DataFunctionDefinition.Settings.ContainsKey("script");
            }

            // OnInit receives the stored invocation, which RunFunction set before calling
            // Initialize.
            foreach (PromptRequest response in OnInit(dataFunctionInvocation))
            {
                yield return response;
            }
        }

        private void AfterExecute()
        {
            // Stops before reading outputs if the user cancelled during execution.
            ProgressService.CurrentProgress.CheckCancel();

            var inputColumnsOrigin = dataFunctionInvocation.CreateInputColumnsOrigin();

            foreach (var result in dataFunctionInvocation.DataFunctionDefinition.OutputParameters)
            {
                DataRowReader reader = CreateOutputReader(dataFunctionInvocation, result, inputColumnsOrigin);
                // A null reader leaves that output unset instead of failing the run.
                if (reader != null)
                    dataFunctionInvocation.SetOutput(result.Name, reader);
            }
        }

        #endregion IFunctionClient Members
    }
}
