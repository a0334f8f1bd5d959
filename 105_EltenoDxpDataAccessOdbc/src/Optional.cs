namespace Elteno.Dxp.Data.Access.Odbc
{
    using System;

    /// <summary>
    /// Indicates optional values. The value can either be defined or undefined. Accessing an undefined value will throw an exception.
    /// </summary>
    /// <typeparam name="T">The wrapped data-type.</typeparam>
    public abstract class Optional<T>
    {
        /// <summary>
        /// The private constructor means DefinedImpl and UndefinedImpl are the only possible
        /// subclasses.
        /// </summary>
        private Optional()
        {
        }

        /// <summary>
        /// Gets a Boolean value indicating whether the optional value is defined.
        /// </summary>
        public abstract bool IsDefined { get; }

        /// <summary>
        /// Gets the wrapped value. If undefined the value can not be accessed and an exception is thrown.
        /// </summary>
        public abstract T Value { get; }

        /// <summary>
        /// A monad instance for the Optional class.
        /// Applies the <paramref name="f"/> to the content of the Optional and returns it as an Optional.
        /// If this instance containes an undefined value, <paramref name="f"/> is not executed and the Optional returned will be undefined.
        /// </summary>
        /// <typeparam name="TOut">The desired data-type of the function.</typeparam>
        /// <param name="f">The function to be applied to the wrapped data.</param>
        /// <returns>An optional instance of TOut.</returns>
        public abstract Optional<TOut> Exec<TOut>(Func<T, TOut> f);

        /// <summary>
        /// Applies the action to the content of the optional. If the Optional is not defined, no action is done.
        /// </summary>
        /// <param name="f">The function to be applied to the wrapped data.</param>
        public abstract void Exec(Action<T> f);

        /// <summary>
        /// Returns the content of the optional. If the Optional does not contains a defined value, the content of <paramref name="defaultValue"/> is returned instead.
        /// </summary>
        /// <param name="defaultValue">
        /// The value to return if the Optional is undefined.
        /// </param>
        /// <returns>The value of the Optional if it is defined, <paramref name="defaultValue"/> otherwise.</returns>
        public abstract T ValueOrDefault(T defaultValue);

        /// <summary>
        /// Changes the data type of the optional.
        /// </summary>
        /// <typeparam name="TU">The desired data type.</typeparam>
        /// <returns>An optional instance of data-type U.</returns>
        public abstract Optional<TU> Cast<TU>();

        /// <summary>
        /// Returns an undefined Optional instance.
        /// </summary>
        internal static Optional<T> Undefined => new UndefinedImpl();

        /// <summary>
        /// Provides a convenient way for defined instances of T to be used in a context where Optional is expected.
        /// </summary>
        /// <param name="val">The value the returned optional will contain.</param>
        /// <returns>An optional instance of T which represents the value of <paramref name="val"/>.</returns>
        public static implicit operator Optional<T>(T val)
        {
            return new DefinedImpl(val);
        }

        /// <summary>
        /// Returns the optional itself.
        /// </summary>
        /// <returns>This optional.</returns>
        public Optional<T> ToOptional()
        {
            return this;
        }

        private sealed class DefinedImpl : Optional<T>
        {
            public DefinedImpl(T value)
            {
                this.Value = value;
            }

            public override bool IsDefined => true;

            public override T Value { get; }

            /// <summary>
            /// Executes <paramref name="f"/> in the context of the monad and passes the value contained in this monad instance as argument. Returns the result of the monad application.
            /// </summary>
            /// <typeparam name="TOut">The return-type of <paramref name="f"/>.</typeparam>
            /// <param name="f">The function to feed the Optional-value to.</param>
            /// <returns>An optional instance containing the result of the specified function.</returns>
            public override Optional<TOut> Exec<TOut>(Func<T, TOut> f)
            {
                return new Optional<TOut>.DefinedImpl(f(this.Value));
            }

            /// <summary>
            /// Executes <paramref name="f"/> in the context of the monad and passes the value contained in this monad instance as argument.
            /// </summary>
            /// <param name="f">The function to feed the Optional-value to.</param>
            public override void Exec(Action<T> f)
            {
                f(this.Value);
            }

            public override T ValueOrDefault(T defaultValue)
            {
                return this.Value;
            }

            /// <summary>
            /// Enum targets are converted by their name or number text through Enum.Parse, which
            /// throws on an unknown name. For example, a defined string "Yes" cast to an enum that
            /// has a Yes member gives that member. Any other cast is a boxed cast and throws
            /// InvalidCastException on a type mismatch.
            /// </summary>
            public override Optional<TU> Cast<TU>()
            {
                if (typeof(TU).IsEnum)
                {
                    return (TU)Enum.Parse(typeof(TU), this.Value.ToString());
                }

                return (TU)(object)this.Value;
            }

            public override string ToString()
            {
                return this.Value?.ToString() ?? "null";
            }
        }

        private sealed class UndefinedImpl : Optional<T>
        {
            public override bool IsDefined => false;

            public override T Value => throw new InvalidOperationException("Can not access an undefined value.");

            /// <summary>
            /// Returns an undefined Optional.
            /// </summary>
            /// <typeparam name="TOut">The (potential) return-type of an execution on this undefined optional.</typeparam>
            /// <param name="f">Not used. A function to execute on the value of this optional - if it was defined.</param>
            /// <returns>An undefined optional instance of TOut.</returns>
            public override Optional<TOut> Exec<TOut>(Func<T, TOut> f)
            {
                return new Optional<TOut>.UndefinedImpl();
            }

            public override void Exec(Action<T> f)
            {
                // Undefined, nothing to execute.
            }

            public override T ValueOrDefault(T defaultValue)
            {
                return defaultValue;
            }

            public override Optional<TU> Cast<TU>()
            {
                return new Optional<TU>.UndefinedImpl();
            }

            /// <summary>
            /// Gives a string representation of this optional.
            /// </summary>
            /// <returns>A string</returns>
            public override string ToString()
            {
                // Example: "Undefined System.Int32".
                return "Undefined " + typeof(T);
            }
        }
    }
}
