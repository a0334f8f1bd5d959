/*
 * Holds the level names as lowercase strings, from off through fatal, error, warn, info and debug
 * to all; the struct has no instance state.
 */
namespace Composite.Data.Common
{
    /// <summary> Names of the logging levels.</summary>
    internal struct LoggerFields
    {
        public static readonly string OFF = "off";
        public static readonly string FATAL = "fatal";
        public static readonly string ERROR = "error";
        public static readonly string WARN = "warn";
        public static readonly string INFO = "info";
        public static readonly string DEBUG = "debug";
        public static readonly string ALL = "all";
    }
}
