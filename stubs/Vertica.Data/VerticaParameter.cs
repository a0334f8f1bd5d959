// A stand-in for Vertica.Data.VerticaClient.VerticaParameter, written from its callers in the
// Vertica adapter: a parameter with its Vertica type.
using System.Data;
using System.Data.Common;

namespace Vertica.Data.VerticaClient
{
	/// <summary>A parameter of a Vertica command.</summary>
	public sealed class VerticaParameter : DbParameter
	{
		/// <summary>The Vertica type of the parameter.</summary>
		public VerticaType Type { get; set; } = VerticaType.Varchar;

		public override DbType DbType { get; set; } = DbType.String;
		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; } = string.Empty;
		public override int Size { get; set; }
		public override string SourceColumn { get; set; } = string.Empty;
		public override bool SourceColumnNullMapping { get; set; }
		public override object Value { get; set; }

		public override void ResetDbType()
		{
			DbType = DbType.String;
		}
	}
}
