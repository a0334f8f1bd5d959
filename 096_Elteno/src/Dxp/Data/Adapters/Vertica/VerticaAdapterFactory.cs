/*
 * Registers the Vertica adapter type and produces its adapters, builders, view models and schema
 * info, and makes sure the Vertica ADO.NET driver can be found at run time. When the class is
 * first used, its static initializers look the driver up once in the DbProviderFactories table and
 * keep its assembly name. DriverAvailabilityCore reports Installed or Unavailable from that name.
 * Each constructor call hooks OnAssemblyResolve into the current AppDomain, so a failed load of
 * any Vertica.Data version is redirected to the installed driver's assembly name. The static
 * fields depend on their declaration order.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Vertica.Properties;

namespace Elteno.Dxp.Data.Adapters.Vertica
{
    // The adapters' DataAdapter and System.Data's DataRow, which System.Data.Common and Elteno.Dxp.Data would otherwise give too.
    using DataAdapter = Elteno.Dxp.Data.Access.Adapters.DataAdapter;
    using DataRow = System.Data.DataRow;

    /// <summary>
    /// Vertica driver adapter factory.
    /// </summary>
    internal sealed class VerticaAdapterFactory : DataAdapterFactory
    {
        

        /// <summary>
        /// Initializes a new instance of the <see cref="VerticaAdapterFactory"/> class.
        /// </summary>
        public VerticaAdapterFactory()
            : base(TypeIdSingleton, Resources.VerticaAdapterName)
        {
            // The guard means the file version lookup runs only when debug output would be
            // written.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture,
                                    "Instantiated Vertica adapter factory with file version '{0}'",
                                    GetFileVersion());
            }

            // Each factory instance adds its own subscription. The handler is static and only
            // answers requests whose name starts with "Vertica.Data,".
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }

        public static DataAdapterTypeIdentifier TypeIdSingleton => typeIdSingleton;

        protected override DriverAvailability DriverAvailabilityCore
        {
            get
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Trying to find whether the adapter's underlying driver is available.");
                }

                // Any non-empty name found by the one-time static lookup counts as installed, and
                // the driver is not loaded here.
                if (!string.IsNullOrEmpty(InstalledVerticaDriverAssemblyName))
                {
                    return DriverAvailability.Installed;
                }

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Vertica ADO.net driver is not installed.");
                }

                return DriverAvailability.Unavailable;
            }
        }

        protected override string UnavailableMessageCore => Resources.VerticaDriverFailedToLoad;

        /// <summary>
        /// Creates a <see cref="DataAdapter"/> from an <c>XmlElement</c>. This method is used
        /// during deserialization of a adapter.
        /// </summary>
        /// <param name="adapterElement"><c>XmlElement</c> a adapter instance can be built from.</param>
        /// <returns>Created <see cref="DataAdapter"/>.</returns>
        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new VerticaAdapter(adapterElement);
        }

        /// <summary>
        /// This method is used to deserialize data connection meta data.
        /// </summary>
        /// <param name="adapterElement">An xml element the data connection meta data can be deserialized from.</param>
        /// <returns>A schema containing the deserialized meta data.</returns>
        public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            return new VerticaAdapterSchemaInfo(adapterElement);
        }

        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            return new VerticaAdapterBuilder();
        }

        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
        {
            return new VerticaAdapterViewModel(executionContext, credentialSettings, (VerticaAdapterBuilder)builder);
        }

        private static string GetFileVersion()
        {
            var fileVersion = string.Empty;

            try
            {
                // This reads the FileVersion of the file this assembly was loaded from. The three
                // caught exceptions are logged and leave the empty string, and the final coalesce
                // also turns a null FileVersion into empty text.
                fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch (System.IO.FileNotFoundException e)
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

            return fileVersion ?? string.Empty;
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // This holds the load failure so the debug log below can report its message. It stays
            // null when no installed driver name was known and nothing was tried.
            Exception releventException = null;

            // Ensure that if an old version of the Vertica driver was requested, the installed version is used.
            if (args.Name.StartsWith("Vertica.Data,", StringComparison.Ordinal))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Trying to load the Vertica ADO.NET driver assembly.");
                    Logger.DebugFormat(CultureInfo.InvariantCulture,
                                        "The Vertica ADO.NET driver version that the connector was compiled with is {0}.",
                                        args.Name);
                }

                // Try and load the requested version...
                try
                {
                    // ...from here...
                    if (!string.IsNullOrEmpty(InstalledVerticaDriverAssemblyName))
                    {
                        var assemblyWithCorrectVersion = System.Reflection.Assembly.Load(InstalledVerticaDriverAssemblyName);
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat(CultureInfo.InvariantCulture,
                                                "Resolved to new Vertica driver version '{0}",
                                                InstalledVerticaDriverAssemblyName);
                        }

                        return assemblyWithCorrectVersion;
                    }
                }

                // ...catch some load exceptions...
                catch (System.IO.FileNotFoundException e)
                {
                    // Only these three load failures are absorbed; any other exception from
                    // Assembly.Load propagates out of the resolve handler.
                    releventException = e;
                }
                catch (System.IO.FileLoadException e)
                {
                    releventException = e;
                }
                catch (BadImageFormatException e)
                {
                    releventException = e;
                }

                if (Logger.IsDebugEnabled)
                {
                    if (releventException != null)
                    {
                        // ...if this didn't work, we log what happened.
                        Logger.DebugFormat(CultureInfo.InvariantCulture,
                                            "Unable to find a supported/installed Vertica ADO.NET driver.{0}",
                                            releventException.Message);
                    }
                    else
                    {
                        Logger.Debug("Unable to find a supported/installed Vertica ADO.NET driver.");
                    }
                }
            }

            // Returning null tells the runtime that this handler could not resolve the request,
            // and it is also the answer for every non-Vertica assembly name.
            return null;
        }

        private static string GetInstalledVerticaDriverAssembly()
        {
            var factoryClasses = DbProviderFactories.GetFactoryClasses();
            // The provider table is filtered by invariant name with a DataTable filter expression,
            // and if several rows match, only the first is used.
            var driverDataRow = factoryClasses.Select("InvariantName = 'Vertica.Data.VerticaClient'");

            if (driverDataRow.Length != 0)
            {
                var asmQualifiedName = (string)driverDataRow[0]["AssemblyQualifiedName"];

                var match = Regex.Match(asmQualifiedName, @"Version=([\d\.]+)");
                if (match.Success)
                {
                    var driverVersion = new Version(match.Groups[1].Value);
                    var driverName = asmQualifiedName.Substring(asmQualifiedName.IndexOf(",", StringComparison.Ordinal) + 1).TrimStart();
                    // Below the minimum only a warning is logged and the name is still returned,
                    // so availability checks and assembly resolution treat an older driver the
                    // same as a supported one.
                    if (driverVersion >= MinimumDriverVersion)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat(CultureInfo.InvariantCulture,
                                                "Found supported Vertica ADO.NET driver ({0}).",
                                                driverName);
                        }
                    }
                    else
                    {
                        Logger.WarnFormat(CultureInfo.InvariantCulture,
                                            "The current version ({0}) is less than the minimium supported version ({1}).",
                                            driverName,
                                            MinimumDriverVersion.ToString());
                    }

                    return driverName;
                }
            }

            // This is reached when no row matches or the qualified name has no Version part.
            // Listing every registered provider shows what is installed instead.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("No managed driver for Vertica installed.");
                Logger.Debug("Installed drivers:");
                foreach (DataRow row in factoryClasses.Rows)
                {
                    Logger.Debug("\t" + (string)row["AssemblyQualifiedName"]);
                }

                Logger.Debug("Unable to find a supported/installed Vertica ADO.NET driver.");
            }


            return string.Empty;
        }

        /// <summary>
        /// These are declared before InstalledVerticaDriverAssemblyName because static initializers
        /// run in textual order, and GetInstalledVerticaDriverAssembly uses both Logger and
        /// MinimumDriverVersion. Moving them below it would leave them null during that call.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(VerticaAdapterFactory));
        private static readonly Version MinimumDriverVersion = new Version(9, 0, 0);
        /// <summary>
        /// The name is computed once, when the type is initialized, so providers registered
        /// afterwards are not picked up.
        /// </summary>
        private static readonly string InstalledVerticaDriverAssemblyName = GetInstalledVerticaDriverAssembly();
        private static DataAdapterTypeIdentifier typeIdSingleton = new DataAdapterTypeIdentifier("Elteno.VerticaAdapter");
    }
}
