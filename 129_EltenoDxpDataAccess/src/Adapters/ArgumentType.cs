using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Abstract type representing the argument type of a data adapter method parameter.
    /// </summary>
    [DataAccessApi]
    public abstract class ArgumentType
    {
        /// <summary>
        /// Double dispatch: each subtype calls the matching Visit overload, which Unwrap relies on.
        /// </summary>
        internal abstract void Accept(IArgumentTypeVisitor visitor);

        /// <inheritdoc />
        public abstract override bool Equals(object obj);

        /// <inheritdoc />
        public abstract override int GetHashCode();

        /// <inheritdoc />
        public abstract override string ToString();

        /// <summary>
        /// Creates an <see cref="SingleArgumentType"/> for a value type argument.
        /// </summary>
        /// <param name="valueType">The type of value</param>
        /// <returns>a new <see cref="SingleArgumentType"/> instance</returns>
        public static SingleArgumentType Single(DataValueType valueType)
        {
            return new DataValueArgumentType(valueType);
        }

        /// <summary>
        /// Creates a <see cref="VariableCountArgumentType"/> for one <c><paramref name="argumentType"/></c> and 
        /// zero or more <c><paramref name="additionalArgumentTypes"/></c>.
        /// </summary>
        /// <param name="argumentType">the <see cref="ArgumentType"/></param>
        /// <param name="additionalArgumentTypes">additional <see cref="ArgumentType"/> instances</param>
        /// <returns>a new <see cref="VariableCountArgumentType"/> instance</returns>
        public static ArgumentType VariableCount(SingleArgumentType argumentType, params SingleArgumentType[] additionalArgumentTypes)
        {
            // The first type is always present, so this overload never yields an empty list. The
            // additional types follow it in order.
            return VariableCount(new[] { argumentType }.Concat(additionalArgumentTypes));
        }

        /// <summary>
        /// Creates a <see cref="VariableCountArgumentType"/> for zero or more <c><paramref name="argumentTypes"/></c>.
        /// </summary>
        public static ArgumentType VariableCount(IEnumerable<SingleArgumentType> argumentTypes)
        {
            return new VariableCountArgumentType(argumentTypes);
        }

        /// <summary>
        /// Represents an argument of any type. 
        /// </summary>
        public static readonly SingleArgumentType Any = new AnyArgumentType();

#pragma warning disable SA1618 // This is a xml comment
        /// <summary>
        /// Tests if two types are equal.
        /// </summary>
        /// <param name="argumentType">The first type to compare.</param>
        /// <param name="valueType">The second type to compare.</param>
        /// <returns>
        /// <b>true</b> if the instances referenced by <c><paramref name="argumentType"/></c>
        /// and <c><paramref name="valueType"/></c> are considered equal, <b>false</b> otherwise.
        /// </returns>
        /// <seealso cref="T:Elteno.Dxp.Data.Access.Adapters.DataValueType"/>
        /// <seealso cref="T:Elteno.Dxp.Data.Access.Adapters.ArgumentType"/>
        public static bool operator ==(ArgumentType argumentType, DataValueType valueType)
        {
            // A null argument equals only a null value type. A non-null argument is never equal to
            // null here unless its Equals says so.
            if (ReferenceEquals(argumentType, null))
            {
                return ReferenceEquals(valueType, null);
            }

            // Compares by wrapping the value type, so the result follows the wrapped type's
            // Equals, and Any or variable-count types never equal a plain value type.
            return argumentType.Equals(Single(valueType));
        }

        /// <summary>
        /// Tests if two types are not equal.
        /// </summary>
        /// <param name="argumentType">The first type to compare.</param>
        /// <param name="valueType">The second type to compare.</param>
        /// <returns>
        /// <b>false</b> if the instances referenced by <c><paramref name="argumentType"/></c> and
        /// <c><paramref name="valueType"/></c> are considered equal, <b>true</b> otherwise.
        /// </returns>
        /// <seealso cref="T:Elteno.Dxp.Data.Access.Adapters.DataValueType"/>
        /// <seealso cref="T:Elteno.Dxp.Data.Access.Adapters.ArgumentType"/>
        public static bool operator !=(ArgumentType argumentType, DataValueType valueType)
        {
            return !(argumentType == valueType);
        }

#pragma warning restore SA1618 // Xml comments must be valid
    }

    /// <summary>
    /// Extensions methods related to <see cref="ArgumentType"/>
    /// </summary>
    [DataAccessApi]
    public static class ArgumentTypeExtensions
    {
        /// <summary>
        /// Converts an instance of <see cref="DataValueType"/> to <see cref="ArgumentType"/>
        /// </summary>
        /// <param name="valueType">The value type</param>
        /// <returns>An instance of <see cref="ArgumentType"/></returns>
        public static ArgumentType AsArgument(this DataValueType valueType)
        {
            return ArgumentType.Single(valueType);
        }

        /// <summary>
        /// Execute a function based on the value of a <see cref="ArgumentType"/>.
        /// </summary>
        /// <param name="argument">
        /// The <see cref="ArgumentType"/> that represents the argument to be unwrapped.
        /// </param>
        /// <param name="valueType">
        /// A delegate that accepts the argument's <see cref="DataValueType"/>.
        /// </param>
        /// <param name="anyType">
        /// A delegate that accepts <see cref="ArgumentType.Any"/>.
        /// </param>
        /// <param name="variableCountTypes">
        /// A delegate that accepts an ordered read-only sequence of <see cref="SingleArgumentType"/>
        /// that represents the variable number of values passed to the argument.
        /// </param>
        /// <remarks>
        /// The purpose of this method is to hide the details of the <see cref="ArgumentType"/>-object
        /// <see cref="ArgumentType"/> hierarchy and make it easy to target different behaviors,
        /// e.g. inside a switch statement.
        /// </remarks>
        public static void Unwrap(
            this ArgumentType argument,
            Action<DataValueType> valueType,
            Action anyType,
            Action<IReadOnlyList<SingleArgumentType>> variableCountTypes)
        {
            argument.Unwrap<object>(
                t =>
                    {
                        valueType(t);
                        return null;
                    },
                () =>
                    {
                        anyType();
                        return null;
                    },
                t =>
                    {
                        variableCountTypes(t);
                        return null;
                    });
        }

        /// <summary>
        /// Execute a function based on the value of a <see cref="ArgumentType"/>.
        /// </summary>
        /// <param name="argument">
        /// The <see cref="ArgumentType"/> that represents the argument to be unwrapped.
        /// </param>
        /// <param name="valueType">
        /// A delegate that maps a <see cref="DataValueType"/> to a value.
        /// </param>
        /// <param name="anyType">
        /// A delegate that gets a value based on <see cref="ArgumentType.Any"/>.
        /// </param>
        /// <param name="variableCountTypes">
        /// A delegate that gets a value from an ordered read-only sequence of <see cref="SingleArgumentType"/>
        /// that represents the variable number of values passed to the argument.
        /// </param>
        /// <typeparam name="T">
        /// The type of the value returned by the function.
        /// </typeparam>
        /// <returns>
        /// A <typeparamref name="T"/> computed from <c><paramref name="argument"/></c>.
        /// </returns>
        /// <remarks>
        /// The purpose of this method is to hide the details of the <see cref="ArgumentType"/>-object
        /// <see cref="ArgumentType"/> hierarchy and make it easy to target different behaviors,
        /// e.g. inside a switch statement.
        /// </remarks>
        public static T Unwrap<T>(
            this ArgumentType argument,
            Func<DataValueType, T> valueType,
            Func<T> anyType,
            Func<IReadOnlyList<SingleArgumentType>, T> variableCountTypes)
        {
            // Exactly one delegate runs, chosen by the argument's concrete type through Accept.
            var visitor = new UnwrapVisitor<T>(valueType, anyType, variableCountTypes);
            argument.Accept(visitor);
            return visitor.Result;
        }

        /// <summary>
        /// Execute a function based on the value of <see cref="SingleArgumentType"/>.
        /// </summary>
        /// <param name="argument">
        /// The <see cref="SingleArgumentType"/> that represents the argument to be unwrapped.
        /// </param>
        /// <param name="valueType">
        /// A delegate that accepts the argument's <see cref="DataValueType"/>.
        /// </param>
        /// <param name="anyType">
        /// A delegate that accepts <see cref="ArgumentType.Any"/>.
        /// </param>
        /// <remarks>
        /// The purpose of this method is to hide the details of the <see cref="ArgumentType"/>-object
        /// <see cref="ArgumentType"/> hierarchy and make it easy to target different behaviors,
        /// e.g. inside a switch statement.
        /// <para/>
        /// This method can be used as a convenient alternative to <see cref="Unwrap(Elteno.Dxp.Data.Access.Adapters.ArgumentType,System.Action{Elteno.Dxp.Data.Access.Adapters.DataValueType},System.Action,System.Action{System.Collections.Generic.IReadOnlyList{Elteno.Dxp.Data.Access.Adapters.SingleArgumentType}})"/>
        /// when variable count types are ruled out by the <see cref="SingleArgumentType"/>-type.
        /// </remarks>
        public static void Unwrap(
            this SingleArgumentType argument,
            Action<DataValueType> valueType,
            Action anyType)
        {
            argument.Unwrap<object>(
                t =>
                    {
                        valueType(t);
                        return null;
                    },
                () =>
                    {
                        anyType();
                        return null;
                    });
        }

        /// <summary>
        /// Execute a function based on the value of a <see cref="SingleArgumentType"/>.
        /// </summary>
        /// <param name="argument">
        /// The <see cref="SingleArgumentType"/> that represents the argument to be unwrapped.
        /// </param>
        /// <param name="valueType">
        /// A delegate that accepts the argument's <see cref="DataValueType"/>.
        /// </param>
        /// <param name="anyType">
        /// A delegate that accepts <see cref="ArgumentType.Any"/>.
        /// </param>
        /// <typeparam name="T">
        /// The type of the value returned by the function.
        /// </typeparam>
        /// <returns>
        /// A <typeparamref name="T"/> computed from the <see cref="SingleArgumentType"/>.
        /// </returns>
        /// <remarks>
        /// The purpose of this method is to hide the details of the <see cref="ArgumentType"/>-object
        /// <see cref="ArgumentType"/> hierarchy and make it easy to target different behaviors,
        /// e.g. inside a switch statement.
        /// <para/>
        /// This method can be used as a convenient alternative to <see cref="Unwrap{T}(Elteno.Dxp.Data.Access.Adapters.ArgumentType,System.Func{Elteno.Dxp.Data.Access.Adapters.DataValueType,T},System.Func{T},System.Func{System.Collections.Generic.IReadOnlyList{Elteno.Dxp.Data.Access.Adapters.SingleArgumentType},T})"/>
        /// when variable count types are ruled out by the <see cref="SingleArgumentType"/>-type.
        /// </remarks>
        public static T Unwrap<T>(
            this SingleArgumentType argument,
            Func<DataValueType, T> valueType,
            Func<T> anyType)
        {
            // A SingleArgumentType should never reach the variable-count branch. If it does, this
            // throws rather than returning a default.
            return argument.Unwrap(
                valueType,
                anyType,
                _ =>
                {
                    throw new InvalidOperationException("Didn't expect variable arguments for a " + nameof(SingleArgumentType) + ".");
                });
        }

        /// <summary>
        /// Stores the chosen delegate's result for Unwrap to return after Accept.
        /// </summary>
        private sealed class UnwrapVisitor<T> : IArgumentTypeVisitor
        {
            private readonly Func<DataValueType, T> valueType;
            private readonly Func<T> anyType;
            private readonly Func<IReadOnlyList<SingleArgumentType>, T> variableCountTypes;

            public UnwrapVisitor(
                Func<DataValueType, T> valueType,
                Func<T> anyType,
                Func<IReadOnlyList<SingleArgumentType>, T> variableCountTypes)
            {
                this.valueType = valueType;
                this.anyType = anyType;
                this.variableCountTypes = variableCountTypes;
            }

            public T Result { get; private set; }

            public void Visit(VariableCountArgumentType argumentType)
            {
                // The nested list is passed in its stored order.
                this.Result = this.variableCountTypes(argumentType.NestedArguments);
            }

            public void Visit(DataValueArgumentType argumentType)
            {
                this.Result = this.valueType(argumentType.ValueType);
            }

            public void Visit(AnyArgumentType argumentType)
            {
                this.Result = this.anyType();
            }
        }
    }
}
