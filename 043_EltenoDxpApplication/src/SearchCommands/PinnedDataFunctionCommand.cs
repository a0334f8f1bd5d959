namespace Elteno.Dxp.Application.SearchCommands
{
    using System;
    using System.Collections.Generic;

    using Elteno.Dxp.Application.Properties;
    using Elteno.Dxp.Data.Access.AddData;
    using Elteno.Dxp.Data.DataFunctions;
    using Elteno.Dxp.Data.Search;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.Services;
    using Elteno.Dxp.Framework.Utilities;

    /// <summary>
    /// Represents a data function command
    /// </summary>
    internal sealed class PinnedDataFunctionCommand : SearchableCommand
    {
        private readonly PinnedFunctionDefinition pinnedFunctionDefinition;
        private readonly AddDataEngine addDataEngine;

        private PinnedDataFunctionCommand(PinnedFunctionDefinition pinnedFunctionDefinition, AddDataEngine addDataEngine)
            : base(pinnedFunctionDefinition.DisplayName)
        {
            this.pinnedFunctionDefinition = pinnedFunctionDefinition;
            this.addDataEngine = addDataEngine;
        }

        /// <summary>
        /// Gets the name of the category of the command.
        /// </summary>
        public override string Category
        {
            get { return Resources.PinnedDataFunctionCommand_Add; }
        }

        /// <summary>
        /// Gets a description of the data function.
        /// </summary>
        public override string DisplayDescription
        {
            get { return this.pinnedFunctionDefinition.FunctionDefinition.Description; }
        }

        /// <summary>
        /// Gets the pinned data function commands.
        /// </summary>
        /// <param name="pinnedDfds">
        /// The pinned DFDS.
        /// </param>
        /// <param name="addDataEngine">
        /// The add data engine.
        /// </param>
        /// <returns>
        /// The pinned data function commands.
        /// </returns>
        public static IEnumerable<SearchableCommand> GetPinnedDataFunctionCommands(PinnedFunctionDefinitions pinnedDfds, AddDataEngine addDataEngine)
        {
            foreach (PinnedFunctionDefinition dfd in pinnedDfds.GetPinnedFunctions())
            {
                // Pinned entries whose function definition is null are skipped, because Invoke and
                // DisplayDescription both use it.
                if (dfd.FunctionDefinition != null)
                {
                    yield return new PinnedDataFunctionCommand(dfd, addDataEngine);
                }
            }
        }

        /// <summary>
        /// Invokes the command.
        /// </summary>
        /// <param name="serviceProvider">
        /// A service provider.
        /// </param>
        public override void Invoke(IServiceProvider serviceProvider)
        {
            ApplicationThread appThread = serviceProvider.GetService<ApplicationThread>();
            var actionLogContext = new DataFunctionActionLogContext(serviceProvider.GetService<ServerLoggerManager>(), "Find Pinned DataFunction - Add", appThread.SessionId, appThread.AnalysisInstanceId);

            var libfd = serviceProvider.RequireService<ILibraryFunctionDefinitions>();

            // A library entry that fails to load leaves entry null, and the flow is still started
            // with only the function definition.
            if (!libfd.TryLoadEntry(this.pinnedFunctionDefinition.LibraryIdentifier, null, out var entry, out var _))
            {
                entry = null;
            }

            this.addDataEngine.StartFlow(new DataFunctionAddDataFlow(this.pinnedFunctionDefinition.FunctionDefinition, entry, actionLogContext), null);
        }
    }
}
