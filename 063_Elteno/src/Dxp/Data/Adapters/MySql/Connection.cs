/*
 * Declares two internal enums, one of SSL connection modes and one of database system kinds.
 */
namespace Elteno.Dxp.Data.Adapters.MySql
{
    /// <summary>
    /// Members get implicit values from zero in declared order, so reordering changes their
    /// numbers.
    /// </summary>
    enum SslModeEnum
    {
        Disabled,
        Preferred,
        Required,
        VerifyCa,
        VerifyIdentity,

        // MariaDB-specific value.
        MariaDbOneWayTls
    }

    enum MySqlSystem
    {
        MySql,
        MariaDB,
        MemSql,
        MongoDB
    }
}
