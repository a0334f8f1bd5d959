using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Intended to make the work of registering data adapter methods easier
    /// and less verbose.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterMethodRegistrar
    {
        /// <summary>
        /// Registration order is kept; the registry later groups these by name, and the first
        /// overload added under a name is the one TryGetMethod returns.
        /// </summary>
        private readonly List<DataAdapterMethod> methods = new List<DataAdapterMethod>();

        /// <summary>
        /// A section registrar is used to register method to a specific
        /// section in the method registry.
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public SectionRegistrar Section(string sectionName, DataAdapterMethodCategory category)
        {
            // Each call creates a new section registrar, but all of them add to this same list, so
            // one registrar can fill several sections before Build.
            return new SectionRegistrar(this, sectionName, category);
        }

        /// <summary>
        /// Builds a <see cref="DataAdapterMethodRegistry"/> with all methods
        /// registered.
        /// </summary>
        /// <returns>The built registry.</returns>
        public DataAdapterMethodRegistry Build()
        {
            // Build can be called more than once; each call snapshots the methods registered so
            // far, and later registrations do not change a registry already built.
            return new DataAdapterMethodRegistry(methods);
        }

        /// <summary>
        /// Registers a set of methods/method overloads. Useful for when you
        /// want to add static methods that are always supported, like Len(),
        /// Contains(), etc.
        /// </summary>
        /// <param name="methodsToRegister"></param>
        public void Register(IEnumerable<DataAdapterMethod> methodsToRegister)
        {
            // Methods are added one by one in the order given, with no check for duplicates; two
            // equal entries both end up as overloads.
            foreach (var method in methodsToRegister)
            {
                Register(method);
            }
        }

        private void Register(DataAdapterMethod method)
        {
            methods.Add(method);
        }

        /// <summary>
        /// Intended to make it easier to register several method overloads for
        /// a specific method. Possibly useful to use on its own, but is very
        /// useful in combination with <see cref="SectionRegistrar"/>.
        /// </summary>
        [DataAccessApi]
        public sealed class MethodOverloadsRegistrar
        {
            private readonly string description;
            private readonly string displayName;
            private readonly string name;
            private readonly bool supportsDistinct;
            private readonly SectionRegistrar sectionRegistrar;

            /// <summary>
            /// Normal constructor.
            /// </summary>
            /// <param name="sectionRegistrar"></param>
            /// <param name="name"></param>
            /// <param name="displayName"></param>
            /// <param name="description"></param>
            /// <param name="supportsDistinct"></param>
            public MethodOverloadsRegistrar(SectionRegistrar sectionRegistrar, string name, string displayName, string description, bool supportsDistinct)
            {
                this.sectionRegistrar = sectionRegistrar;
                this.name = name;
                this.displayName = displayName;
                this.description = description;
                this.supportsDistinct = supportsDistinct;
            }

            /// <summary>
            /// Registers a binary function of the form (x, x) -> y where the
            /// types of x and y are specified by <paramref name="type"/>.
            /// </summary>
            /// <param name="type"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar BinaryFunction(DataValueType type)
            {
                // The casts rely on DataValueType converting to SingleArgumentType; both arguments
                // and the result share one type, so Int gives (Int, Int) -> Int.
                sectionRegistrar.Register(name, displayName, description, type, supportsDistinct, new SingleArgumentType[] { (SingleArgumentType)type, (SingleArgumentType)type });

                return this;
            }

            /// <summary>
            /// Registers a set of binary functions of the form (x, x) -> y
            /// where the types of x and y are the same and found in
            /// <paramref name="types"/>.
            /// </summary>
            /// <param name="types"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar BinaryFunctions(IEnumerable<DataValueType> types)
            {
                foreach (var type in types)
                {
                    BinaryFunction(type);
                }

                return this;
            }

            /// <summary>
            /// Registers a set of binary functions of the form (x, x) -> y
            /// where the types of x and y are the same and found in
            /// <paramref name="types"/>.
            /// </summary>
            /// <param name="types"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar BinaryFunctions(params DataValueType[] types)
            {
                // The cast picks the IEnumerable overload; without it this call would bind back to
                // itself and recurse.
                return BinaryFunctions((IEnumerable<DataValueType>)types);
            }

            /// <summary>
            /// Registers a binary overload of the form (x, x) -> y where the
            /// types of x are specified by <paramref name="argumentType"/> and
            /// the types of y are specified by <paramref name="resultType"/>.
            /// </summary>
            /// <param name="resultType"></param>
            /// <param name="argumentType"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar BinaryOverload(DataValueType resultType, DataValueType argumentType)
            {
                sectionRegistrar.Register(name, displayName, description, resultType, supportsDistinct,
                    new SingleArgumentType[] { (SingleArgumentType)argumentType, (SingleArgumentType)argumentType });

                return this;
            }

            /// <summary>
            /// Registers a binary overload of the form (x, y) -> z where the
            /// types of x are specified by <paramref name="argumentType1"/>,
            /// the types of y are specified by <paramref name="argumentType2"/>,
            /// and the types of z are specified by <paramref name="resultType"/>.
            /// </summary>
            /// <param name="resultType"></param>
            /// <param name="argumentType1"></param>
            /// <param name="argumentType2"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar BinaryOverload(DataValueType resultType, DataValueType argumentType1, DataValueType argumentType2)
            {
                sectionRegistrar.Register(name, displayName, description, resultType, supportsDistinct,
                    new SingleArgumentType[] { (SingleArgumentType)argumentType1, (SingleArgumentType)argumentType2 });

                return this;
            }

            /// <summary>
            /// Registers a set of binary overloads where the types of y
            /// are specified by <paramref name="resultType"/> and the
            /// types of x are found in <paramref name="argumentTypes"/>.
            /// </summary>
            /// <param name="resultType"></param>
            /// <param name="argumentTypes"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar BinaryOverloads(DataValueType resultType, IEnumerable<DataValueType> argumentTypes)
            {
                foreach (var argumentType in argumentTypes)
                {
                    BinaryOverload(resultType, argumentType);
                }

                return this;
            }

            /// <summary>
            /// Registers a set of binary overloads where the types of y
            /// are specified by <paramref name="resultType"/> and the
            /// types of x are found in <paramref name="argumentTypes"/>.
            /// </summary>
            /// <param name="resultType"></param>
            /// <param name="argumentTypes"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar BinaryOverloads(DataValueType resultType, params DataValueType[] argumentTypes)
            {
                // The cast selects the IEnumerable overload instead of calling this params
                // overload again.
                return BinaryOverloads(resultType, (IEnumerable<DataValueType>)argumentTypes);
            }

            /// <summary>
            /// Registers a set of binary overloads where the types of z
            /// are specified by <paramref name="resultType"/> and the
            /// types of x and y are found in <paramref name="argumentTypes1"/> and
            /// <paramref name="argumentTypes2"/> respectivly.
            /// </summary>
            /// <param name="resultType"></param>
            /// <param name="argumentTypes1"></param>
            /// <param name="argumentTypes2"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar BinaryOverloads(DataValueType resultType, IEnumerable<DataValueType> argumentTypes1, IEnumerable<DataValueType> argumentTypes2)
            {
                // The second list is materialised once because it is enumerated again for every
                // element of the first; three types by two types registers six overloads.
                var types2 = argumentTypes2.ToList();
                // The outer list is enumerated only once, so it may be a lazy sequence.
                foreach (var argumentType1 in argumentTypes1)
                {
                    foreach (var argumentType2 in types2)
                    {
                        BinaryOverload(resultType, argumentType1, argumentType2);
                    }
                }
                return this;
            }

            /// <summary>
            /// Registers a set of binary overloads where the types of z
            /// are specified by <paramref name="resultType"/>, type of x by
            /// <paramref name="argumentType1"/> and type of y by
            /// <paramref name="argumentTypes2"/> respectively.
            /// </summary>
            /// <param name="resultType"></param>
            /// <param name="argumentType1"></param>
            /// <param name="argumentTypes2"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar BinaryOverloads(DataValueType resultType, DataValueType argumentType1, IEnumerable<DataValueType> argumentTypes2)
            {
                foreach (var argumentType2 in argumentTypes2)
                {
                    BinaryOverload(resultType, argumentType1, argumentType2);
                }
                return this;
            }

            /// <summary>
            /// Registers a unary function of the form x -> x where the types
            /// of x are specified by <paramref name="type"/>.
            /// </summary>
            /// <param name="type"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar UnaryFunction(DataValueType type)
            {
                sectionRegistrar.Register(name, displayName, description, type, supportsDistinct, new SingleArgumentType[] { (SingleArgumentType)type });

                return this;
            }

            /// <summary>
            /// Registers a set of unary functions of the form x -> x where the
            /// types of x are found in <paramref name="types"/>.
            /// </summary>
            /// <param name="types"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar UnaryFunctions(IEnumerable<DataValueType> types)
            {
                foreach (var type in types)
                {
                    UnaryFunction(type);
                }

                return this;
            }

            /// <summary>
            /// Registers a set of unary functions of the form x -> x where the
            /// types of x are found in <paramref name="types"/>.
            /// </summary>
            /// <param name="types"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar UnaryFunctions(params DataValueType[] types)
            {
                // Casting to IEnumerable avoids calling this params overload recursively.
                return UnaryFunctions((IEnumerable<DataValueType>)types);
            }

            /// <summary>
            /// Registers a unary overload of the form x -> y where the
            /// types of x are specified by <paramref name="argumentType"/> and
            /// the types of y are specified by <paramref name="resultType"/>.
            /// </summary>
            /// <param name="resultType"></param>
            /// <param name="argumentType"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar UnaryOverload(DataValueType resultType, DataValueType argumentType)
            {
                sectionRegistrar.Register(name, displayName, description, resultType, supportsDistinct, new SingleArgumentType[] { (SingleArgumentType)argumentType });

                return this;
            }

            /// <summary>
            /// Registers a set of unary overloads where the types of y
            /// are specified by <paramref name="resultType"/> and the
            /// types of x are found in <paramref name="argumentTypes"/>.
            /// </summary>
            /// <param name="resultType"></param>
            /// <param name="argumentTypes"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar UnaryOverloads(DataValueType resultType, IEnumerable<DataValueType> argumentTypes)
            {
                foreach (var argumentType in argumentTypes)
                {
                    UnaryOverload(resultType, argumentType);
                }

                return this;
            }

            /// <summary>
            /// Registers a set of unary overloads where the types of y
            /// are specified by <paramref name="resultType"/> and the
            /// types of x are found in <paramref name="argumentTypes"/>.
            /// </summary>
            /// <param name="resultType"></param>
            /// <param name="argumentTypes"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar UnaryOverloads(DataValueType resultType, params DataValueType[] argumentTypes)
            {
                // Casting to IEnumerable avoids calling this params overload recursively.
                return UnaryOverloads(resultType, (IEnumerable<DataValueType>)argumentTypes);
            }

            /// <summary>
            /// Registers a overload of the form (x_1, x_2, ..., x_n) -> y where the
            /// types of x are specified by <paramref name="argumentTypes"/> and
            /// the types of y are specified by <paramref name="resultType"/>.
            /// </summary>
            /// <param name="resultType"></param>
            /// <param name="argumentTypes"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar Overload(DataValueType resultType, params DataValueType[] argumentTypes)
            {
                // Each value type is wrapped as a single argument type; an empty array registers a
                // function with no arguments.
                return Overload(resultType, argumentTypes.Select(ArgumentType.Single));
            }

            /// <summary>
            /// Registers a overload of the form (x_1, x_2, ..., x_n) -> y where the
            /// types of x are specified by <paramref name="argumentTypes"/> and
            /// the types of y are specified by <paramref name="resultType"/>.
            /// </summary>
            /// <param name="resultType"></param>
            /// <param name="argumentTypes"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar Overload(DataValueType resultType, IEnumerable<ArgumentType> argumentTypes)
            {
                // The arguments are copied into a list so later changes to the source sequence do
                // not affect the stored method.
                sectionRegistrar.Register(name, displayName, description, resultType, supportsDistinct, argumentTypes.ToList());

                return this;
            }

            /// <summary>
            /// Registers an overload of the form (x_1, x_2, ...) -> y where the types
            /// of x_i are all specified by specified by <paramref name="argumentType"/>
            /// and the types of y are specified by <paramref name="resultType"/>.
            /// </summary>
            /// <param name="resultType"></param>
            /// <param name="argumentType"></param>
            /// <param name="additionalArgumentTypes">Defines one or more argument types. At least one additional argument is needed, as an overload with zero arguments can be expressed directly using <see cref="Overload"/>.</param>
            /// <returns></returns>
            public MethodOverloadsRegistrar VariableNumberOfArgumentsOverload(DataValueType resultType, SingleArgumentType argumentType, params SingleArgumentType[] additionalArgumentTypes)
            {
                // All given types form one variable-count argument, so the method takes exactly
                // one argument slot of that kind; the first type is separate so at least one is
                // always present.
                sectionRegistrar.Register(name, displayName, description, resultType, supportsDistinct, new VariableCountArgumentType[] { new VariableCountArgumentType(new [] { argumentType }.Concat(additionalArgumentTypes)) });

                return this;
            }
        }

        /// <summary>
        /// Intended to make it easier to group methods/functions under a common
        /// section/category in the <see cref="DataAdapterMethodRegistry"/>.
        /// </summary>
        [DataAccessApi]
        public sealed class SectionRegistrar
        {
            private readonly DataAdapterMethodCategory category;
            private readonly DataAdapterMethodRegistrar dataAdapterMethodRegistrar;
            private readonly string sectionName;

            internal SectionRegistrar(DataAdapterMethodRegistrar dataAdapterMethodRegistrar, string sectionName, DataAdapterMethodCategory category)
            {
                this.dataAdapterMethodRegistrar = dataAdapterMethodRegistrar;
                this.sectionName = sectionName;
                this.category = category;
            }

            /// <summary>
            /// Creates a <see cref="MethodOverloadsRegistrar"/> for the specified
            /// method.
            /// </summary>
            /// <param name="name">The name of the method/function.</param>
            /// <returns></returns>
            public MethodOverloadsRegistrar Method(string name)
            {
                // A null display name falls back to the name and a null description to an empty
                // string, as Method with four arguments shows.
                return Method(name, null, null);
            }

            /// <summary>
            /// Creates a <see cref="MethodOverloadsRegistrar"/> for the specified
            /// method, shown under its name.
            /// </summary>
            /// <param name="name">The name of the method/function.</param>
            /// <param name="description">The description of the method/function.</param>
            /// <returns></returns>
            public MethodOverloadsRegistrar Method(string name, string description)
            {
                return Method(name, null, description, false);
            }

            /// <summary>
            /// Creates a <see cref="MethodOverloadsRegistrar"/> for the specified
            /// method.
            /// </summary>
            /// <param name="name"></param>
            /// <param name="displayName"></param>
            /// <param name="description"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar Method(string name, string displayName, string description)
            {
                return Method(name, displayName, description, false);
            }

            /// <summary>
            /// Creates a <see cref="MethodOverloadsRegistrar"/> for the specified
            /// method.
            /// </summary>
            /// <param name="name"></param>
            /// <param name="displayName"></param>
            /// <param name="description"></param>
            /// <param name="supportsDistinct"></param>
            /// <returns></returns>
            public MethodOverloadsRegistrar Method(string name, string displayName, string description, bool supportsDistinct)
            {
                // An empty or null name is rejected here, before any overload can be registered
                // under it.
                Robustness.ValidateArgumentNotNullOrEmptyString("name", name);

                return new MethodOverloadsRegistrar(this, name, displayName ?? name, description ?? string.Empty, supportsDistinct);
            }

            /// <summary>
            /// Creates overloads of the arithmetic operators for all
            /// <paramref name="dataValueTypes"/>.
            /// </summary>
            /// <param name="dataValueTypes"></param>
            public void ArithmeticOperators(IEnumerable<DataValueType> dataValueTypes)
            {
                ArithmeticOperators(dataValueTypes, null);
            }

            /// <summary>
            /// Creates overloads of the arithmetic operators for all
            /// <paramref name="dataValueTypes"/>.
            /// </summary>
            /// <param name="dataValueTypes"></param>
            /// <param name="description"></param>
            public void ArithmeticOperators(IEnumerable<DataValueType> dataValueTypes, string description)
            {
                // The types are copied to an array once because they are enumerated for each of
                // the four operators.
                var dataValueTypesArray = dataValueTypes.ToArray();

                // Minus is the only operator given both a unary and a binary form, so negation and
                // subtraction share the name "-".
                Method("-", null, description ?? string.Empty)
                    .UnaryFunctions(dataValueTypesArray)
                    .BinaryFunctions(dataValueTypesArray);

                Method("+", null, description ?? string.Empty)
                    .BinaryFunctions(dataValueTypesArray);

                Method("*", null, description ?? string.Empty)
                    .BinaryFunctions(dataValueTypesArray);

                Method("/", null, description ?? string.Empty)
                    .BinaryFunctions(dataValueTypesArray);
            }

            /// <summary>
            /// Creates overloads of the binning functions <code>Width_Bucket</code> and <code>BinByEvenIntervals</code> for all
            /// <paramref name="dataValueTypes"/>.
            /// </summary>
            /// <param name="dataValueTypes"></param>
            public void BinningFunctions(IEnumerable<DataValueType> dataValueTypes)
            {
                foreach (var dataValueType in dataValueTypes)
                {
                    // Width_Bucket takes a value, two bounds of the same type and an Int bucket
                    // count, and returns an Int bucket number.
                    Method("Width_Bucket").Overload(DataValueType.Int, dataValueType, dataValueType, dataValueType, DataValueType.Int);
                    Method("BinByEvenIntervals").Overload(DataValueType.String, dataValueType, DataValueType.Int);
                }
            }

            /// <summary>
            /// Creates overloads of the binning functions <code>Width_Bucket</code> and <code>BinByEvenIntervals</code> for all
            /// <paramref name="dataValueTypes"/>.
            /// </summary>
            /// <param name="dataValueTypes"></param>
            public void BinningFunctions(params DataValueType[] dataValueTypes)
            {
                BinningFunctions((IEnumerable<DataValueType>)dataValueTypes);
            }

            /// <summary>
            /// Every method created through this section gets the section name and category stored
            /// when the registrar was made.
            /// </summary>
            internal void Register(string name, string displayName, string description, DataValueType resultType, bool supportsDistinct, IReadOnlyList<ArgumentType> argumentTypes)
            {
                dataAdapterMethodRegistrar.Register(new DataAdapterMethod(name, displayName, description, sectionName, category, resultType, supportsDistinct, argumentTypes));
            }
        }
    }
}
