/*
 * Reads a string Arrow array row by row. For geography columns, each string is parsed as WKT and
 * returned through AsWkb; other strings pass through unchanged.
 */
using System.Collections.Generic;
using Apache.Arrow;
using Apache.Arrow.Types;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.BigQuery.Utility;
using Elteno.Dxp.Data.Adapters.Internals.GeometryData;

namespace Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors.Arrow {
    public class StringArrowArrayReader : ArrowArrayReader<StringArray, StringType>{
        public StringArrowArrayReader(StringType fieldType, SqlColumnName sqlColumnName) : base(fieldType, sqlColumnName){
            // Decided once per column at construction, so each array takes one branch instead of
            // testing per row.
            IsGeography = sqlColumnName.IsGeographyColumn();
        }        
        
        private bool IsGeography {
            get;
        }
        
        public override IEnumerable<object> ReadArrowArray(StringArray arrowArray) {
            if (IsGeography) {
                for (int i = 0; i < arrowArray.Length; i++) {
                    // A row whose text does not parse as WKT yields null instead of failing the
                    // whole read, so the output keeps one entry per row.
                    if (WktParser.TryReadWkt(arrowArray.GetString(i), out var geometry)) {
                        yield return geometry.AsWkb();
                    } else {
                        yield return null;
                    }
                }                
            } else {
                for (int i = 0; i < arrowArray.Length; i++) {
                    yield return arrowArray.GetString(i);
                }
            }
        }
    }
}
