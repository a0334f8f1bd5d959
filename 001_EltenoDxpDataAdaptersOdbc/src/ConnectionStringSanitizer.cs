namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Sanitizes a connection string
    /// </summary>
    /// <param name="unsanitizedConnectionString">The connection string to sanitize</param>
    /// <returns>The sanitized connection string</returns>
    internal delegate SanitizedConnectionString ConnectionStringSanitizer(string unsanitizedConnectionString);
}
