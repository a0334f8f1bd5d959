/*
 * Collects adapter capability settings in mutable properties and turns them into immutable
 * capability objects. AsImmutable and AsConnectionImmutable pass identical arguments, one building
 * adapter capabilities and the other connection capabilities. Both build the method registry
 * through BuildMethodRegistry. Callers set the properties first and then call one of the two.
 */
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	internal class MutableDataAdapterCapabilities
	{
		internal bool SupportsNativeRelations { get; set; }

		internal bool SupportsPrompting { get; set; }

		internal bool SupportsCustomQueryValidation { get; set; }

		internal bool SupportsCustomQueries { get; set; }

		/// <summary>
		/// The defaults declare no split or substring method and no nested aggregation or CASE
		/// support, so a configuration must set these explicitly to enable them.
		/// </summary>
		internal MutableSqlQueryCapabilities SqlQueryCapabilities { get; set; } = new MutableSqlQueryCapabilities
		{
			SplitMethodName = null,
			SubstringMethodName = null,
			SupportsNestedAggregations = false,
			SupportsCaseExpressions = false
		};

		internal MutableNativeQueryLanguage NativeQueryLanguage { get; set; } = new MutableNativeQueryLanguage();

		internal TypecastCapabilitiesBuilder TypeCastCapabilities { get; set; } = new TypecastCapabilitiesBuilder();

		internal MutableDataTypeMapping DataTypeMapping { get; set; } = new MutableDataTypeMapping();

		/// <summary>
		/// Import unless set otherwise.
		/// </summary>
		internal SourceMode SourceMode { get; set; } = SourceMode.Import;

		internal System.Collections.Generic.IList<DataRelationJoinType> DataRelationJoinTypes { get; set; } = new System.Collections.Generic.List<DataRelationJoinType>();

		internal MethodRegistratorCollection MethodRegistrators { get; set; } = new MethodRegistratorCollection();

		/// <summary>
		/// Get-only and created once per instance, so every registry build on this object works on
		/// the same registrar.
		/// </summary>
		internal OdbcDataAdapterMethodRegistrar OdbcMethodRegistrar { get; } = new OdbcDataAdapterMethodRegistrar();


		public OdbcDataAdapterCapabilities AsImmutable()
		{
			// ToArray copies the join types, so later changes to the list do not reach the built
			// object. The other parts are converted through their own AsImmutable or Build.
			return new OdbcDataAdapterCapabilities(
				this.SqlQueryCapabilities.AsImmutable(),
				this.NativeQueryLanguage.AsImmutable(),
				this.DataTypeMapping.AsImmutable(),
				this.TypeCastCapabilities.Build(),
				this.SourceMode,
				this.DataRelationJoinTypes.ToArray(),
				this.SupportsNativeRelations,
				this.SupportsPrompting,
				this.SupportsCustomQueries,
				this.SupportsCustomQueryValidation,
				BuildMethodRegistry());
		}

		public OdbcDataConnectionCapabilities AsConnectionImmutable()
		{
			return new OdbcDataConnectionCapabilities(
				this.SqlQueryCapabilities.AsImmutable(),
				this.NativeQueryLanguage.AsImmutable(),
				this.DataTypeMapping.AsImmutable(),
				this.TypeCastCapabilities.Build(),
				this.SourceMode,
				this.DataRelationJoinTypes.ToArray(),
				this.SupportsNativeRelations,
				this.SupportsPrompting,
				this.SupportsCustomQueries,
				this.SupportsCustomQueryValidation,
				BuildMethodRegistry());
		}

		private OdbcDataAdapterMethodRegistry BuildMethodRegistry()
		{
			// Registers every registrator into the shared registrar before Build, and the
			// registrar is never reset. Calling both AsImmutable and AsConnectionImmutable on one
			// instance therefore registers them into it twice.
			MethodRegistrators.RegisterMethods(OdbcMethodRegistrar.Registrar);

			return OdbcMethodRegistrar.Build();
		}
	}
}
