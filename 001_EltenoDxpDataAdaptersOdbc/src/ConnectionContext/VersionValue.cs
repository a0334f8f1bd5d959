/*
 * Describes a version operand resolved against a connection Context: the driver or DBMS version
 * parsed from the context's strings, or a constant built from integer components. Its comparison
 * operators build VersionComp predicates instead of comparing, so Dbms >= Const(11) describes a
 * check run later for a given connection.
 */
using System;

namespace Elteno.Dxp.Data.Adapters.Odbc.ConnectionContext
{
    internal abstract class VersionValue {
        internal abstract Version Evaluate(Context context);

        /// <summary>
        /// C# requires these operators in pairs (&lt; with &gt;, &lt;= with &gt;=, == with !=);
        /// overloading == also means reference comparison of VersionValue objects needs
        /// object.ReferenceEquals.
        /// </summary>
        public static VersionComp operator < (VersionValue left, VersionValue right) {
            return new VersionComp(left, right, VersionComp.CompOp.Less);
        }

        public static VersionComp operator > (VersionValue left, VersionValue right) {
            return new VersionComp(left, right, VersionComp.CompOp.Greater);
        }

        public static VersionComp operator >= (VersionValue left, VersionValue right) {
            return new VersionComp(left, right, VersionComp.CompOp.GreaterOrEqual);
        }

        public static VersionComp operator <= (VersionValue left, VersionValue right) {
            return new VersionComp(left, right, VersionComp.CompOp.LessOrEqual);
        }

        public static VersionComp operator == (VersionValue left, VersionValue right) {
            return new VersionComp(left, right, VersionComp.CompOp.Equal);
        }

        public static VersionComp operator != (VersionValue left, VersionValue right) {
            return new VersionComp(left, right, VersionComp.CompOp.NotEqual);
        }

        /// <summary>
        /// Each access returns a new operand; the context is read only when Evaluate runs.
        /// </summary>
        internal static VersionValue Dbms 
        {
            get
            {
                return new DbmsVersion();
            }
        }

        internal static VersionValue Driver
        {
            get
            {
                return new DriverVersion();
            }
        }

        class DriverVersion : VersionValue {
            internal override Version Evaluate(Context context) {
                // Version.Parse needs two to four dot-separated numeric components, so a single
                // number such as "11" or a null string throws instead of returning a value.
                return Version.Parse(context.Driver.Version);
            }
        }

        class DbmsVersion : VersionValue {
            internal override Version Evaluate(Context context) {
                return Version.Parse(context.Dbms.Version);
            }
        }
        
        class VersionConst : VersionValue
        {
            public VersionConst(Version value) {
                this.value = value;
            }

            readonly Version value;

            internal override Version Evaluate(Context context) {
                return value;
            }
        }

        /// <summary>
        /// Const(11) yields 11.0 with undefined build and revision, which compares below 11.0.0;
        /// choose the overload matching the precision of the version it is compared against.
        /// </summary>
        internal static VersionValue Const(int major) {
            return new VersionConst(new Version(major, 0));
        }

        internal static VersionValue Const(int major, int minor) {
            return new VersionConst(new Version(major, minor));
        }

        internal static VersionValue Const(int major, int minor, int build) {
            return new VersionConst(new Version(major, minor, build));
        }

        internal static VersionValue Const(int major, int minor, int build, int revision) {
            return new VersionConst(new Version(major, minor, build, revision));
        }
    }
}
