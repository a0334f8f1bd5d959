/*
 * Registers the Teradata data adapter with the adapter framework. The base class gets a shared
 * type identifier and a display name, and the overrides supply what it asks for. Driver
 * availability and the unavailable message come from static members of TeradataAdapter. Saved
 * adapter XML is turned into a TeradataAdapter or a TeradataAdapterSchemaInfo. Editing goes
 * through a TeradataAdapterBuilder, which is later handed back to be wrapped in a
 * TeradataAdapterViewModel.
 */
#pragma warning disable
using System; 
using System.Xml; 
using System.Diagnostics; 
using System.Globalization; 
using System.IO; 
using System.Reflection; 
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Teradata.Properties;

namespace Elteno.Dxp.Data.Adapters.Teradata 
{
    internal sealed class TeradataAdapterFactory : DataAdapterFactory
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TeradataAdapter));

        /// <summary>
        /// One identifier instance is shared by every factory and exposed through TypeIdSingleton,
        /// so all factory instances report the same adapter type.
        /// </summary>
        private static DataAdapterTypeIdentifier typeIdSingleton = new DataAdapterTypeIdentifier("Elteno.TeradataAdapter");
        
        public static DataAdapterTypeIdentifier TypeIdSingleton 
        {
            get { return typeIdSingleton; }
        }

        public TeradataAdapterFactory() : base(TypeIdSingleton, Resources.AdapterName)
        {
            // The guard keeps GetFileVersion, which reads the assembly file on disk, from running
            // when no debug output will be written, since DebugFormat's arguments would otherwise
            // be evaluated anyway.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Instantiated Teradata adapter factory with file version '{0}'", GetFileVersion());
            }
        }

        protected override DriverAvailability DriverAvailabilityCore 
        {
            get
            {
                if (TeradataAdapter.IsAvailable)
                {
                    return DriverAvailability.Installed;
                }
                return DriverAvailability.Unavailable;
            }
        }
        protected override string UnavailableMessageCore
        {
            get { return TeradataAdapter.UnavailableMessage; }
        }


        public override DataAdapter Create(XmlElement adapterElement, DataAdapterDeserializationContext deserializationContext)
        {
            // The credentials flag comes from the deserialization context and is passed to the
            // adapter constructor alongside the element.
            return new TeradataAdapter(adapterElement, deserializationContext.UseDatabaseCredentials);
        }

        public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            return new TeradataAdapterSchemaInfo(adapterElement);
        }


        protected override DataAdapterBuilder CreateDataAdapterBuilderCore() {
            return new TeradataAdapterBuilder();
        }

        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder) {
            // The cast expects the builder made by CreateDataAdapterBuilderCore; any other builder
            // type throws InvalidCastException here.
            return new TeradataAdapterViewModel(executionContext, credentialSettings, (TeradataAdapterBuilder) builder);
        }

        private static string GetFileVersion()
        {
            // Any of the three caught failures leaves this empty string, and the null-coalescing
            // return also maps a null FileVersion to empty, so callers never get null.
            string ret = string.Empty;
            try
            {
                ret = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch (FileNotFoundException e)
            {
                Logger.Error("Unable to load file version.", e);
            }
            catch (NotSupportedException e)
            {
                Logger.Error("Unable to load file version.", e);
            }
            catch (ArgumentException e)
            {
                Logger.Error("Unable to load file version.", e);
            }

            return ret ?? string.Empty;
        }
    }
}
