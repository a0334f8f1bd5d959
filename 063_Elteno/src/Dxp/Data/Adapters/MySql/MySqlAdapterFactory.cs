using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.MySql.Properties;
using static Elteno.Dxp.Data.Adapters.Internals.Common.Configurations;

namespace Elteno.Dxp.Data.Adapters.MySql;

/// <summary>
/// Registers the MySQL adapter and decides which installed ODBC driver serves each MySqlSystem,
/// including the hosted-service aliases that reuse this one adapter.
/// </summary>
internal sealed class MySqlAdapterFactory : DataAdapterFactory
{
    /// <summary>
    /// The sole instance of the data adapter type identifier.
    /// </summary>
    public static readonly DataAdapterTypeIdentifier TypeIdSingleton = new("Elteno.MySqlAdapter");

    private static readonly ILog Logger = LogManager.GetLogger(typeof(MySqlAdapterFactory));

    /// <summary>
    /// Matched as a substring of installed driver names to find the legacy SingleStore driver, and
    /// quoted in the not-installed details shown to the user.
    /// </summary>
    private const string MemSqlRequiredDriverVersion = "5.3";

    private const string AmazonAuroraMySqlAliasName = "AmazonAuroraMySql";
    private const string AmazonRdsForMySqlAliasName = "AmazonRdsForMySql";
    private const string AmazonRdsForMariaDBAliasName = "AmazonRdsForMariaDB";
    private const string GoogleCloudSqlForMySqlAliasName = "GoogleCloudSqlForMySql";
    private const string MariaDbAliasName = "MariaDb";
    private const string SingleStoreAliasName = "SingleStore";
    private const string MicrosoftAzureDatabaseForMariaDbAliasName = "MicrosoftAzureDatabaseForMariaDb";
    private const string MicrosoftAzureDatabaseForMySqlAliasName = "MicrosoftAzureDatabaseForMySql";
    private const string MongoDbConnectorForBiAliasName = "MongoDbConnectorForBi";

    /// <summary>
    /// Built once per process, but each entry is lazy, so driver lookup waits until the first
    /// request for some system.
    /// </summary>
    private static readonly IReadOnlyDictionary<MySqlSystem, Lazy<string>> Drivers = GetDrivers();
    /// <summary>
    /// Order matters: when the preferred system has no driver, the first entry here with an
    /// installed driver wins, so MySQL beats MariaDB, which beats MongoDB. MemSql is left out so
    /// its driver is never lent to other systems.
    /// </summary>
    private static readonly IReadOnlyList<MySqlSystem> AlternativeDriverPriority = [MySqlSystem.MySql, MySqlSystem.MariaDB, MySqlSystem.MongoDB];

    /// <summary>
    /// Keys must match the alias names registered in AdapterAliasesCore; an alias missing here
    /// makes CreateDataAdapterBuilderCore fail validation.
    /// </summary>
    private static readonly Dictionary<string, MySqlSystem> AliasToMySqlSystemMap = new()
    {
        { AmazonAuroraMySqlAliasName, MySqlSystem.MySql },
        { AmazonRdsForMySqlAliasName, MySqlSystem.MySql },
        { AmazonRdsForMariaDBAliasName, MySqlSystem.MariaDB },
        { GoogleCloudSqlForMySqlAliasName, MySqlSystem.MySql },
        { MariaDbAliasName, MySqlSystem.MariaDB },
        { SingleStoreAliasName, MySqlSystem.MemSql },
        { MicrosoftAzureDatabaseForMariaDbAliasName, MySqlSystem.MariaDB },
        { MicrosoftAzureDatabaseForMySqlAliasName, MySqlSystem.MySql },
        { MongoDbConnectorForBiAliasName, MySqlSystem.MongoDB }
    };

    /// <summary>
    /// Creates the MySQL adapter factory.
    /// </summary>
    public MySqlAdapterFactory()
        : base(TypeIdSingleton, Resources.AdapterName)
    {
    }

    /// <summary>
    /// Gets the adapter aliases for the MySQL adapter factory.
    /// Normally, the adapters use the standard driver distributed by Oracle, although in order to connect to
    /// popular systems different ODBC drivers (installed separately) are used.
    /// </summary>
    protected override DataAdapterAliases AdapterAliasesCore =>
        new DataAdapterAliasesBuilder()
            .Add(AmazonAuroraMySqlAliasName, Resources.AmazonAuroraMySqlAlias).SvgIcon(GetIcon("amazonAuroraMySql32x32.svg"))
            .Add(AmazonRdsForMySqlAliasName, Resources.AmazonRdsForMySqlAlias).SvgIcon(GetIcon("amazonRdsForMySql32x32.svg"))
            .Add(AmazonRdsForMariaDBAliasName, Resources.AmazonRdsForMariaDBAlias).SvgIcon(GetIcon("amazonRdsForMariaDB32x32.svg"))
            .Add(GoogleCloudSqlForMySqlAliasName, Resources.GoogleCloudSqlForMySqlAlias).SvgIcon(GetIcon("googleCloudSqlForMySql32x32.svg"))
            .Add(MariaDbAliasName, Resources.MySqlSystemMariaDB).SvgIcon(GetIcon("mariaDb32x32.svg"))
            .Add(SingleStoreAliasName, Resources.MySqlSystemMemSql).SvgIcon(GetIcon("singleStore32x32.svg"))
            .Add(MicrosoftAzureDatabaseForMariaDbAliasName, Resources.MicrosoftAzureDatabaseForMariaDbAlias).SvgIcon(GetIcon("microsoftAzureDatabaseForMariaDb32x32.svg"))
            .Add(MicrosoftAzureDatabaseForMySqlAliasName, Resources.MicrosoftAzureDatabaseForMySqlAlias).SvgIcon(GetIcon("microsoftAzureDatabaseForMySql32x32.svg"))
            .Add(MongoDbConnectorForBiAliasName, Resources.MySqlSystemMongoDB).SvgIcon(GetIcon("mongoDbConnectorForBi32x32.svg"))
            .Build();

    /// <summary>
    /// Gets the availability of the adapter's driver.
    /// If at least one of the accepted drivers is installed, everything is available, otherwise not.
    /// </summary>
    protected override DriverAvailability DriverAvailabilityCore =>
        GetInstalledDriverName(MySqlSystem.MySql) is not null ? DriverAvailability.Installed : DriverAvailability.Unavailable;

    /// <summary>
    /// Gets the message to show when the driver is not installed.
    /// </summary>
    protected override string UnavailableMessageCore => Resources.FailedToLoadMySqlDriver;

    /// <summary>
    /// Gets the display name of a MySQL system.
    /// </summary>
    /// <param name="system">The MySQL system.</param>
    /// <returns>The system's display name.</returns>
    public static string GetSystemDisplayName(MySqlSystem system) => system switch
    {
        MySqlSystem.MariaDB => Resources.MySqlSystemMariaDB,
        MySqlSystem.MemSql => Resources.MySqlSystemMemSql,
        MySqlSystem.MongoDB => Resources.MySqlSystemMongoDB,
        _ => Resources.MySqlSystemMySql
    };

    /// <summary>
    /// Try to get the installed driver name for a preferred MySQL system.
    /// </summary>
    /// <param name="preferredSystem">The preferred MySQL system.</param>
    /// <param name="driverName">Will be set to the driver name if the method returns null.</param>
    /// <returns>Will return null if the a driver for the preferred MySQL system exists, otherwise an error.</returns>
    public static DataAdapterMethodError TryGetInstalledDriverName(MySqlSystem preferredSystem, out string driverName)
    {
        // Goes through the lazy cache, so the result may be an alternative system's driver rather
        // than one for preferredSystem itself.
        driverName = GetInstalledDriverName(preferredSystem);

        if (driverName is null)
        {
            var systemName = GetSystemDisplayName(preferredSystem);
            var message = Localization.Format(Resources.MySqlSystemDriverNotInstalledMessage, systemName);
            // Only MemSql fills the version placeholder, with the value quoted, for example '5.3';
            // other systems pass an empty string.
            var details = Localization.Format(Resources.MySqlSystemDriverNotInstalledDetails, systemName, preferredSystem == MySqlSystem.MemSql ? $"'{MemSqlRequiredDriverVersion}'" : string.Empty);

            return DataAdapterMethodError.CreateKnownRuntimeError(message,
                new[] { new LocalizedKeyValuePair(Resources.DetailsTitle, details) });
        }

        return null;
    }

    /// <summary>
    /// Gets the installed driver name for a preferred MySQL system.
    /// </summary>
    /// <param name="preferredSystem">The preferred MySQL system.</param>
    /// <returns>The installed driver name or <code>null</code> if none is installed.</returns>
    public static string GetInstalledDriverName(MySqlSystem preferredSystem)
        => Drivers[preferredSystem].Value;

    /// <summary>
    /// Gets a mapping from a preferred MySQL system to an installed driver name, or null if no driver for that system is installed.
    /// </summary>
    public static Dictionary<MySqlSystem, string> GetInstalledPreferredDriverNames()
    {
        // Each call scans the installed drivers again and is not cached; the lazy Drivers table
        // calls it at most once. A missing driver is stored as a null value rather than a missing
        // key, so indexing this map for any of these four systems never throws.
        return new()
        {
            [MySqlSystem.MemSql] = GetInstalledLegacyDriverName(),
            [MySqlSystem.MariaDB] = GetInstalledMariaDBDriverName(),
            [MySqlSystem.MongoDB] = GetInstalledMongoDBDriverName(),
            [MySqlSystem.MySql] = FindDriver("Unicode") ?? FindDriver("ANSI")
        };
    }

    /// <summary>
    /// Creates a new MySQL adapter.
    /// </summary>
    /// <param name="adapterElement">The XML element that defines the adapter's settings.</param>
    /// <param name="context">Context information for the created adapter.</param>
    /// <remarks>
    /// Returns an instance of <see cref="MySqlAdapter"/>.
    /// </remarks>
    public override DataAdapter Create(System.Xml.XmlElement adapterElement, DataAdapterDeserializationContext context)
        => new MySqlAdapter(adapterElement, context.UseDatabaseCredentials);

    /// <summary>
    /// Deserializes the custom adapter info from an XML element.
    /// </summary>
    /// <param name="adapterElement">The XML element from which the adapter info was attempted to be extracted.</param>
    /// <returns>An adapter info instance.</returns>
    public override Access.AdapterSchemaInfo DeserializeCustomAdapterInfo(System.Xml.XmlElement adapterElement)
        => new MySqlAdapterSchemaInfo(adapterElement);

    /// <summary>
    /// Creates a new MySQL data adapter builder.
    /// </summary>
    /// <returns>A new MySQL data adapter builder.</returns>
    protected override DataAdapterBuilder CreateDataAdapterBuilderCore() => new MySqlAdapterBuilder();

    /// <summary>
    /// Creates a new MySQL data adapter builder based on an alias name.
    /// </summary>
    /// <param name="aliasName">The alias name of the data adapter.</param>
    /// <returns>A new MySQL data adapter builder.</returns>
    protected override DataAdapterBuilder CreateDataAdapterBuilderCore(DataAdapterAliasName aliasName)
    {
        // Throws through Robustness.Validate when the alias is unknown, rather than building a
        // plain MySQL builder.
        Robustness.Validate(AliasToMySqlSystemMap.TryGetValue(aliasName.Name, out var system), "Failed to get '{0}' from argument '{1}'.", nameof(MySqlSystem), nameof(aliasName));
        return new MySqlAdapterBuilder
        {
            System = system
        };
    }

    /// <summary>
    /// Create a wizard data adapter view model.
    /// </summary>
    /// <param name="executionContext">Data adapter execution context.</param>
    /// <param name="credentialSettings">The credentials view model.</param>
    /// <param name="builder">The builder.</param>
    /// <returns>A new MySQL data adapter wizard view model.</returns>
    protected override DataAdapterViewModel CreateViewModelCore(
        IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder) =>
        new MySqlAdapterViewModel(executionContext, credentialSettings, (MySqlAdapterBuilder)builder);

    /// <summary>
    /// Covers every MySqlSystem value, so indexing Drivers never throws for a defined enum value.
    /// All entries share one lazy scan, so the slow driver enumeration runs at most once, whichever
    /// system is asked for first.
    /// </summary>
    private static IReadOnlyDictionary<MySqlSystem, Lazy<string>> GetDrivers()
    {
        /*
         Create a list that will be computed when it is accessed the first time.
         Creating a list means getting available installed drivers which is a slow process.
         Programatically creating a list of MySqlSystem instead of all the individual Lazy<string> instances.
       */

        var installedDrivers = new Lazy<Dictionary<MySqlSystem, string>>(GetInstalledPreferredDriverNames);

        // A system value with no key in GetInstalledPreferredDriverNames would throw
        // KeyNotFoundException on first access, so a new enum member needs an entry there too.
        return Enum.GetValues(typeof(MySqlSystem))
            .Cast<MySqlSystem>()
            .ToDictionary(s => s, s => new Lazy<string>(() => FindAppropriateDriverName(installedDrivers.Value, s)));
    }

    /*
     * Several databases (e.g. Amazon RDS MySQL, MariaDB) mainly use the same dialect as MySQL.
     * So no need for separate adapters, the same will do just fine.
     *
     * The logic here tries to find the given driver according to the priorities below.
     *
     * Priorities using MySQL as example..
     * 1. Use the driver for the preferred system MySQL. If no such driver is found..
     * 2. .. use an alternative driver.
     *
     * The exception to this is the legacy non-replaceable adapter for SingleStore.
     */

    private static string FindAppropriateDriverName(IReadOnlyDictionary<MySqlSystem, string> installedDrivers, MySqlSystem preferredSystem)
    {
        var driverName = installedDrivers[preferredSystem];

        if (driverName is not null)
        {
            Logger.DebugFormat("Using driver '{0}' to connect to '{1}'.", driverName, preferredSystem);
            return driverName;
        }

        // SingleStore gets no fallback: without its legacy driver it returns null instead of
        // borrowing another system's driver.
        if (preferredSystem == MySqlSystem.MemSql)
        {
            Logger.DebugFormat("The required MySQL driver (version {0}) for connecting to MemSQL is not installed.", MemSqlRequiredDriverVersion);
            return null;
        }

        Logger.DebugFormat("The driver for connecting to '{0}' is not installed.", preferredSystem);

        foreach (var alternativeSystem in AlternativeDriverPriority)
        {
            var alternativeDriverName = installedDrivers[alternativeSystem];

            // Falls through in AlternativeDriverPriority order. Asking for MySQL when only a
            // MariaDB driver is installed returns the MariaDB driver.
            if (alternativeDriverName is not null)
            {
                Logger.DebugFormat("Using alternative driver '{0}' instead.", alternativeDriverName);
                return alternativeDriverName;
            }
        }

        Logger.Debug("Did not find any alternative driver.");
        return null;
    }

    /// <summary>
    /// The name must start with one of the configured OdbcDriverNames entries and contain the type
    /// text. The caller tries "Unicode" before "ANSI", so a Unicode driver wins when both are
    /// installed.
    /// </summary>
    private static string FindDriver(string type) => Configurations.GetInstalledDriver(Settings.Default.OdbcDriverNames, "MySQL",
        (installed, setting) => installed.StartsWith(setting, StringComparison.OrdinalIgnoreCase) && Strings.Contains(installed, type, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Ignores the configured name and matches any installed driver whose name contains the version
    /// text, whatever its vendor prefix.
    /// </summary>
    private static string GetInstalledLegacyDriverName() => GetInstalledDriver(Settings.Default.OdbcDriverNames, "MySQL",
        (installed, setting) => Strings.Contains(installed, MemSqlRequiredDriverVersion, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Matches on the name prefix alone; the configured setting is unused in the predicate.
    /// </summary>
    private static string GetInstalledMariaDBDriverName() => GetInstalledDriver(Settings.Default.OdbcDriverNames, "MySQL",
        (installed, setting) => installed.StartsWith("MariaDB", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Matches on the name prefix alone; the configured setting is unused in the predicate.
    /// </summary>
    private static string GetInstalledMongoDBDriverName() => GetInstalledDriver(Settings.Default.OdbcDriverNames, "MySQL",
        (installed, setting) => installed.StartsWith("MongoDB ODBC", StringComparison.OrdinalIgnoreCase));

    private static string GetIcon(string iconFileName) => EmbeddedResourceReader.ReadResource(typeof(MySqlAdapterFactory), iconFileName);
}
