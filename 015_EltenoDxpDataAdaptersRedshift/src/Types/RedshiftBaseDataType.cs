using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Redshift.Types
{
    /// <summary>
    /// This class represents a base (non-nested/complex <see cref="Struct"/> or <see cref="Array"/>) data type.
    /// </summary>
    internal class RedshiftBaseDataType
    {
        /// <summary>
        /// The type string is split into a base type name with optional precision and scale. The
        /// path records where the column sits inside the nested structure.
        /// </summary>
        public RedshiftBaseDataType(string redshiftType, RedshiftPath path)
        {
            (string externalType, int? precision, int? scale) = ExternalTypeParser.Parse(redshiftType);
            ExternalType = externalType;
            Precision = precision;
            Scale = scale;
            Path = path;
        }

        public string ExternalType { get; }

        public int? Precision { get; }

        public int? Scale { get; }

        /// <summary>
        /// Represents the identifiers and identifier types of a potentially nested <see cref="Struct"/> or <see cref="Array"/> relative to the base table column.
        /// </summary>
        public RedshiftPath Path { get; }
    }
}
