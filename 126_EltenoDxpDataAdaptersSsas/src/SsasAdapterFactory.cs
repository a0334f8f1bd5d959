/*
 * Registers the SSAS adapter type with the data access framework and creates its adapter,
 * metadata, builder and view model objects. Its static constructor hooks AppDomain assembly
 * resolution once, before the type is first used, so that a request for the version 10 ADOMD.NET
 * client can be met by a newer installed client. Driver availability and the unavailable message
 * are read from SsasAdapter each time they are asked for.
 */
using System;
using System.Reflection;

using log4net;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Ssas.Properties;

namespace Elteno.Dxp.Data.Adapters.Ssas
{
    using System.Xml;

    internal sealed class SsasAdapterFactory : DataAdapterFactory
    {
        public static readonly DataAdapterTypeIdentifier TypeIdSingleton = new DataAdapterTypeIdentifier("Elteno.SsasAdapter");

        private static readonly ILog Log = LogManager.GetLogger(typeof(SsasAdapterFactory));

        static SsasAdapterFactory()
        {
            // The handler stays attached for the life of the AppDomain and is asked about every
            // failed assembly load, not only ADOMD ones.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }

        public SsasAdapterFactory()
            : base(TypeIdSingleton, Resources.AdapterName)
        {
        }

        protected override DataAdapterAliases AdapterAliasesCore
        {
            get
            {
                // The icon is read from the embedded resources on every get of this property.
                string svgIcon = EmbeddedResourceReader.ReadResource(typeof(SsasAdapterFactory), "microsoftAzureAnalysisServices32x32.svg");

                return new DataAdapterAliasesBuilder()
                    .Add("MicrosoftAzureAnalysisServices", Resources.MicrosoftAzureAnalysisServicesAlias)
                    .SvgIcon(svgIcon)
                    .Build();
            }
        }

        protected override DataAdapterFactoryKind AdapterFactoryKindCore => DataAdapterFactoryKind.Cube;

        protected override DriverAvailability DriverAvailabilityCore
        {
            get
            {
                return SsasAdapter.IsAvailable ? DriverAvailability.Installed : DriverAvailability.Unavailable;
            }
        }

        protected override string UnavailableMessageCore
        {
            get
            {
                return SsasAdapter.UnavailableMessage;
            }
        }

        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new SsasAdapter(adapterElement);
        }

        public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            return new SsasMetadata(adapterElement);
        }

        protected override DataAdapterBuilder CreateDataAdapterBuilderCore() => new SsasAdapterBuilder();

        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
            => new SsasAdapterViewModel(executionContext, credentialSettings, (SsasAdapterBuilder)builder);

        /// <summary>
        /// Answers only the exact version 10 ADOMD.NET name. Returning null for any other name
        /// leaves it to other handlers or to the normal load failure.
        /// </summary>
        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name == "Microsoft.AnalysisServices.AdomdClient, Version=10.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91")
            {
                Log.DebugFormat("Could not find assembly '{0}'. Attempting to load alternative versions instead.", "Microsoft.AnalysisServices.AdomdClient, Version=10.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91");
            }
            else
            {
                return null;
            }

            // Versions are tried newest first, 15 down to 11, and the first one that loads is
            // returned.
            string[] toLoadAssemblies = new string[]
                {
                    "Microsoft.AnalysisServices.AdomdClient, Version=15.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91",
                    "Microsoft.AnalysisServices.AdomdClient, Version=14.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91",
                    "Microsoft.AnalysisServices.AdomdClient, Version=13.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91",
                    "Microsoft.AnalysisServices.AdomdClient, Version=12.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91",
                    "Microsoft.AnalysisServices.AdomdClient, Version=11.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91"
                };

            foreach (var ass in toLoadAssemblies)
            {
                // Missing, unloadable or wrong-format assemblies are logged and skipped; any other
                // exception escapes the handler.
                try
                {
                    Log.DebugFormat("Attempting to load AdomdClient assembly: '{0}'.", ass);
                    return Assembly.Load(ass);
                }
                catch (System.IO.FileNotFoundException fnfe)
                {
                    Log.Debug("Failed to load assembly.", fnfe);
                }
                catch (System.IO.FileLoadException fle)
                {
                    Log.Debug("Failed to load assembly.", fle);
                }
                catch (BadImageFormatException e)
                {
                    Log.Debug("Failed to load assembly.", e);
                }
            }

            // When none of the listed versions loads, resolution fails just as it would without
            // the handler.
            return null;
        }
    }
}
