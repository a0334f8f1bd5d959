/*
 * Describes a string operand resolved later against a connection Context: the driver name, the
 * DBMS name, or a constant. Plain strings convert implicitly to constants, and == and != build
 * StringComp predicates instead of comparing, so Dbms == "name" describes a check run per
 * connection.
 */
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Odbc.ConnectionContext
{
    internal abstract class StringValue {
        protected abstract string EvaluateCore(Context context);

        public static implicit operator StringValue(string val) => Const(val);

        /// <summary>
        /// Each access returns a new operand; the name is read from the context only when Evaluate
        /// runs.
        /// </summary>
        internal static StringValue Dbms => new DbmsName();

        internal static StringValue Driver => new DriverName();

        /// <summary>
        /// Because == and != are overloaded to build predicates, comparing two StringValue objects
        /// by reference needs object.ReferenceEquals.
        /// </summary>
        public static StringComp operator == (StringValue left, StringValue right) {
            return new StringComp(left, right, StringComp.CompOp.Equal);
        }

        public static StringComp operator != (StringValue left, StringValue right) {
            return new StringComp(left, right, StringComp.CompOp.NotEqual);
        }

        internal static StringValue Const(string value) {
            return new ConstString(value);
        }

        /// <summary>
        /// Validates the context before dispatching, so EvaluateCore overrides dereference it
        /// without their own check.
        /// </summary>
        internal string Evaluate(Context context) {
            Robustness.ValidateArgumentNotNull(nameof(context), context);

            return EvaluateCore(context);
        }

        class DriverName : StringValue {
            protected override string EvaluateCore(Context context) {
                return context.Driver.Name;
            }
        }

        class DbmsName : StringValue {
            protected override string EvaluateCore(Context context) {
                return context.Dbms.Name;
            }
        }

        class ConstString : StringValue {
            readonly string value;

            public ConstString(string value) {
                this.value = value;
            }

            protected override string EvaluateCore(Context context) {
                return value;
            }
        }
    }
}
