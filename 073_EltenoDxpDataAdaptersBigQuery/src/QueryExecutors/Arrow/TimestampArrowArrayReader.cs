/*
 * Converts an Arrow timestamp array to DateTime values, one per row. The constructor derives a
 * multiplier that turns raw counts in the column's unit into milliseconds, and checks whether the
 * column is a time expression. ReadArrowArray then adds the scaled count to either year one or the
 * Unix epoch, yielding null for null slots.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Apache.Arrow;
using Apache.Arrow.Types;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors.Arrow {
    public class TimestampArrowArrayReader : ArrowArrayReader<TimestampArray, TimestampType>{
        public TimestampArrowArrayReader(TimestampType fieldType, SqlColumnName sqlColumnName) : base(fieldType, sqlColumnName){
            // Only a SqlExpression whose ExpectedType is Time counts as a time field; any other
            // column gets false.
            IsTimeField = (sqlColumnName as SqlExpression)?.ExpectedType == DataValueType.Time;
            // For example, a microsecond count of 1500000 times 0.001 gives 1500 ms. An unknown
            // unit throws here at construction, not while reading.
            ScaleFactor = fieldType.Unit switch {
                TimeUnit.Second => 1000m,
                TimeUnit.Millisecond => 1m,
                TimeUnit.Microsecond => 0.001m,
                TimeUnit.Nanosecond => 0.000001m,
                _ => throw new InvalidEnumArgumentException("Unit", (int) fieldType.Unit, typeof(TimeUnit))
            };
        }
        
        public static readonly DateTime UnixTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        public static readonly DateTime YearOne = new DateTime(1, 1, 1, 0, 0, 0, 0);
        
        private bool IsTimeField {
            get;
        }

        private decimal ScaleFactor {
            get;
        }

        public override IEnumerable<object> ReadArrowArray(TimestampArray arrowArray) {
            if (IsTimeField) {
                for (int i = 0; i < arrowArray.Length; i++) {
                    long? unixTime = arrowArray.GetValue(i);
                    if (unixTime != null) {
                        // Time values are offsets from year one, so only the time-of-day part
                        // carries meaning. The cast to long truncates fractions of a millisecond:
                        // 1500 nanoseconds times 0.000001 is 0.0015, which becomes 0 ms.
                        yield return YearOne.AddMilliseconds((long)((decimal?)unixTime * ScaleFactor));
                    } else {
                        yield return null;
                    }
                }
            } else {
                for (int i = 0; i < arrowArray.Length; i++) {
                    long? unixTime = arrowArray.GetValue(i);
                    if (unixTime != null) {
                        // Other timestamps count from the Unix epoch: 86400 seconds times 1000
                        // gives 86400000 ms, one day later.
                        yield return UnixTime.AddMilliseconds((long)((decimal?)unixTime * ScaleFactor));
                    } else {
                        yield return null;
                    }
                }
            }
        }
    }
}
