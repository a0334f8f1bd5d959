namespace Elteno.Dxp.Data.Access.Odbc
{
    using System;

    /// <summary>
    /// Specifies the version in which a type or a type member was introduced or discontinued.
    /// </summary>
    [AttributeUsage(System.AttributeTargets.All, Inherited = false, AllowMultiple = false)]
    public sealed class OdbcVersionAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OdbcVersionAttribute"/> class.
        /// </summary>
        /// <param name="introduced">
        /// The <see cref="Version"/> in which a type or type member was first introduced.
        /// </param>
        public OdbcVersionAttribute(Version introduced)
            : this(introduced, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OdbcVersionAttribute"/> class.
        /// </summary>
        /// <param name="introduced">
        /// The <see cref="Version"/> in which a type or type member was first introduced.
        /// </param>
        /// <param name="discontinued">
        /// The <see cref="Version"/> in which a type or type member was discontinued.
        /// </param>
        public OdbcVersionAttribute(Version introduced, Version discontinued)
        {
            // A null Discontinued means the member is still current.
            this.Introduced = introduced;
            this.Discontinued = discontinued;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OdbcVersionAttribute"/> class.
        /// </summary>
        /// <param name="introduced">
        /// The <see cref="Version"/> in which a type or type member was first introduced.
        /// </param>
        public OdbcVersionAttribute(string introduced)
            : this(introduced, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OdbcVersionAttribute"/> class.
        /// </summary>
        /// <param name="introduced">
        /// The <see cref="Version"/> in which a type or type member was first introduced.
        /// </param>
        /// <param name="discontinued">
        /// The <see cref="Version"/> in which a type or type member was discontinued.
        /// </param>
        public OdbcVersionAttribute(string introduced, string discontinued)
            : this(Version.Parse(introduced), discontinued == null ? null : Version.Parse(discontinued))
        {
        }

        /// <summary>
        /// Gets the version in which a type or type member was introduced.
        /// </summary>
        public Version Introduced { get; }

        /// <summary>
        /// Gets the version of ODBC in which a type or type member was discontinued.
        /// </summary>
        public Version Discontinued { get; }
    }
}
