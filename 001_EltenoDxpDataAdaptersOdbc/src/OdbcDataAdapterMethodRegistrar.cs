/*
 * Builds the ODBC method registry by pairing each method registered in a base
 * DataAdapterMethodRegistrar with a formatter that writes calls to it as SQL text. Callers open a
 * section with Section, and the type of formatter they pass selects either the scalar or the
 * set-function variant. On each Method call, the section registrar records a formatter under the
 * method name in the owning registrar, then forwards to the parent section and wraps the returned
 * overload registrar so chained overload calls still work. Each formatter kind has one
 * case-insensitive dictionary, shared by all sections of a registrar. Build combines the built
 * method registry with both dictionaries into an OdbcDataAdapterMethodRegistry.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// The RegisterFormatter methods are protected. The nested section registrars can still call
    /// them through their Registrar property because nested types have access to all members of
    /// their containing type.
    /// </summary>
    internal class OdbcDataAdapterMethodRegistrar
    {
        /// <summary>
        /// Keyed by method name with OrdinalIgnoreCase, so "Sum" and "SUM" share one entry and
        /// therefore one formatter.
        /// </summary>
        private readonly Dictionary<string, IFunctionCallFormatter> functionCallFormatters =
            new Dictionary<string, IFunctionCallFormatter>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Kept separate from the scalar map, so the same name can have both a scalar and a
        /// set-function formatter without a conflict.
        /// </summary>
        private readonly Dictionary<string, ISetFunctionCallFormatter> setFunctionCallFormatters =
            new Dictionary<string, ISetFunctionCallFormatter>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Each instance owns a new base registrar, so no methods or formatters are shared between
        /// instances.
        /// </summary>
        internal OdbcDataAdapterMethodRegistrar()
        {
            this.Registrar = new DataAdapterMethodRegistrar();
        }

        internal DataAdapterMethodRegistrar Registrar { get; }

        /// <summary>
        /// The overload is picked at compile time from the static type of defaultFormatter. Each
        /// call wraps a new base section, and the same default is recorded for every method added
        /// through it unless a specific formatter is given.
        /// </summary>
        internal FunctionSectionRegistrar Section(string sectionName, DataAdapterMethodCategory category,
                                                  IFunctionCallFormatter defaultFormatter)
            => new FunctionSectionRegistrar(this.Registrar.Section(sectionName, category), defaultFormatter, this);

        internal SetFunctionSectionRegistrar Section(string sectionName, DataAdapterMethodCategory category,
                                                     ISetFunctionCallFormatter defaultFormatter)
            => new SetFunctionSectionRegistrar(this.Registrar.Section(sectionName, category), defaultFormatter, this);

        /// <summary>
        /// Builds the base method registry and wraps the scalar and set-function dictionaries in
        /// their formatter maps. The null second argument to each map is passed on unchanged.
        /// </summary>
        internal OdbcDataAdapterMethodRegistry Build()
        {
            return new OdbcDataAdapterMethodRegistry(this.Registrar.Build(),
                                                     new FunctionCallFormatterMap(this.functionCallFormatters, null),
                                                     new SetFunctionCallFormatterMap(this.setFunctionCallFormatters, null));
        }

        /// <summary>
        /// A key may be registered again only with the identical formatter instance, checked with
        /// ReferenceEquals; an equal but distinct instance, or a different one, fails the
        /// validation. Example: Method("ABS") and then Method("abs") in the same section both
        /// record the same default instance, so the check passes.
        /// </summary>
        protected void RegisterFormatter(string functionKey, IFunctionCallFormatter formatter)
        {
            Robustness.Validate(
                !this.functionCallFormatters.TryGetValue(functionKey, out var existingFormatter)
                || ReferenceEquals(existingFormatter, formatter),
                "Unable to register function '" + functionKey + "': Conflicting formatter registered.");
            // Uses assignment rather than Add because a repeated key with the identical formatter
            // does reach this line, and Add would throw on the duplicate key.
            this.functionCallFormatters[functionKey] = formatter;
        }

        /// <summary>
        /// Applies the same duplicate rule as the scalar overload, but only against the
        /// set-function dictionary.
        /// </summary>
        protected void RegisterFormatter(string functionKey, ISetFunctionCallFormatter formatter)
        {
            Robustness.Validate(
                !this.setFunctionCallFormatters.TryGetValue(functionKey, out var existingFormatter)
                || ReferenceEquals(existingFormatter, formatter),
                "Unable to register function '" + functionKey + "': Conflicting formatter registered.");
            this.setFunctionCallFormatters[functionKey] = formatter;
        }

        /// <summary>
        /// Scalar variant: its only job is to route formatter registration into the scalar
        /// dictionary of the owning registrar.
        /// </summary>
        internal class FunctionSectionRegistrar : SectionRegistrar<IFunctionCallFormatter>
        {
            public FunctionSectionRegistrar(DataAdapterMethodRegistrar.SectionRegistrar sectionRegistrar,
                                            IFunctionCallFormatter defaultFormatter,
                                            OdbcDataAdapterMethodRegistrar registrar)
                : base(sectionRegistrar, defaultFormatter, registrar)
            {
            }

            protected override void RegisterFormatter(string name, IFunctionCallFormatter formatter)
            {
                this.Registrar.RegisterFormatter(name, formatter);
            }
        }

        /// <summary>
        /// Set-function variant: routes formatter registration into the set-function dictionary, so
        /// names here never conflict with scalar names.
        /// </summary>
        internal class SetFunctionSectionRegistrar : SectionRegistrar<ISetFunctionCallFormatter>
        {
            public SetFunctionSectionRegistrar(DataAdapterMethodRegistrar.SectionRegistrar sectionRegistrar,
                                               ISetFunctionCallFormatter defaultFormatter,
                                               OdbcDataAdapterMethodRegistrar registrar)
                : base(sectionRegistrar, defaultFormatter, registrar)
            {
            }

            protected override void RegisterFormatter(string name, ISetFunctionCallFormatter formatter)
            {
                this.Registrar.RegisterFormatter(name, formatter);
            }
        }

        /// <summary>
        /// Holds a section's default formatter. Every Method overload records a formatter under the
        /// name before forwarding to the parent section, so each registered method name has a
        /// formatter entry before the base registrar sees it.
        /// </summary>
        internal abstract class SectionRegistrar<TFormatter>
        {
            protected TFormatter DefaultFormatter { get; }
            protected DataAdapterMethodRegistrar.SectionRegistrar ParentSectionRegistrar { get; }
            protected OdbcDataAdapterMethodRegistrar Registrar { get; }

            protected SectionRegistrar(DataAdapterMethodRegistrar.SectionRegistrar sectionRegistrar,
                                       TFormatter defaultFormatter,
                                       OdbcDataAdapterMethodRegistrar registrar)
            {
                this.ParentSectionRegistrar = sectionRegistrar;
                this.DefaultFormatter = defaultFormatter;
                this.Registrar = registrar;
            }

            /// <summary>
            /// Implemented by the subclasses, which choose the scalar or set-function dictionary of
            /// the owning registrar.
            /// </summary>
            protected abstract void RegisterFormatter(string name, TFormatter formatter);

            /// <summary>
            /// Records the section default, then returns the base overloads registrar itself, so
            /// calls chained on it do not pass through MethodOverloadRegistrar.
            /// </summary>
            public DataAdapterMethodRegistrar.MethodOverloadsRegistrar Method(string name)
            {
                this.RegisterFormatter(name, this.DefaultFormatter);
                return this.ParentSectionRegistrar.Method(name);
            }

            /// <summary>
            /// Wraps the base overloads registrar so that chained overload calls keep returning the
            /// ODBC wrapper type.
            /// </summary>
            public MethodOverloadRegistrar<TFormatter> Method(string name, string displayName, string description)
            {
                this.RegisterFormatter(name, this.DefaultFormatter);
                return new MethodOverloadRegistrar<TFormatter>(this.ParentSectionRegistrar.Method(name, displayName, description), this.DefaultFormatter);
            }

            /// <summary>
            /// Like the one-argument form, this returns the base registrar unwrapped;
            /// supportsDistinct is passed on to the parent section as-is.
            /// </summary>
            public DataAdapterMethodRegistrar.MethodOverloadsRegistrar Method(string name, string displayName,
                                                                              string description, bool supportsDistinct)
            {
                this.RegisterFormatter(name, this.DefaultFormatter);
                return this.ParentSectionRegistrar.Method(name, displayName, description, supportsDistinct);
            }

            /// <summary>
            /// The given formatter is what gets recorded for the name, while the returned wrapper
            /// carries the section default.
            /// </summary>
            public MethodOverloadRegistrar<TFormatter> Method(string name, string displayName,
                                                              string description,
                                                              TFormatter formatter)
            {
                this.RegisterFormatter(name, formatter);
                return new MethodOverloadRegistrar<TFormatter>(this.ParentSectionRegistrar.Method(name, displayName, description), this.DefaultFormatter);
            }

            /// <summary>
            /// Same as the previous overload but without a display name or description: the given
            /// formatter is recorded, and the wrapper carries the default.
            /// </summary>
            public MethodOverloadRegistrar<TFormatter> Method(string name, TFormatter formatter)
            {
                this.RegisterFormatter(name, formatter);
                return new MethodOverloadRegistrar<TFormatter>(this.ParentSectionRegistrar.Method(name),
                                                               this.DefaultFormatter);
            }
        }

        /// <summary>
        /// An immutable chaining wrapper: each call forwards to the wrapped base overloads
        /// registrar and wraps that registrar's result with the same formatter, so calls such as
        /// .Overload(a).Overload(b) can be chained.
        /// </summary>
        internal class MethodOverloadRegistrar<TFormatter>
        {
            private readonly DataAdapterMethodRegistrar.MethodOverloadsRegistrar methodOverloadsRegistrar;
            private readonly TFormatter formatter;

            public MethodOverloadRegistrar(DataAdapterMethodRegistrar.MethodOverloadsRegistrar methodOverloadsRegistrar,
                                           TFormatter formatter)
            {
                this.methodOverloadsRegistrar = methodOverloadsRegistrar;
                this.formatter = formatter;
            }

            public MethodOverloadRegistrar<TFormatter> Overload(DataValueType returnValue,
                                                                params DataValueType[] arguments)
                => new MethodOverloadRegistrar<TFormatter>(this.methodOverloadsRegistrar.Overload(returnValue, arguments),
                                                           this.formatter);

            /// <summary>
            /// The params and IEnumerable forms of each call forward their arguments unchanged to
            /// the matching base method.
            /// </summary>
            public MethodOverloadRegistrar<TFormatter> UnaryFunctions(params DataValueType[] arguments) =>
                new MethodOverloadRegistrar<TFormatter>(this.methodOverloadsRegistrar.UnaryFunctions(arguments),
                                                        this.formatter);

            public MethodOverloadRegistrar<TFormatter> UnaryFunctions(IEnumerable<DataValueType> arguments) =>
                new MethodOverloadRegistrar<TFormatter>(this.methodOverloadsRegistrar.UnaryFunctions(arguments),
                                                        this.formatter);

            public MethodOverloadRegistrar<TFormatter> UnaryOverloads(DataValueType returnValue,
                                                                      params DataValueType[] arguments) =>
                new MethodOverloadRegistrar<TFormatter>(this.methodOverloadsRegistrar.UnaryOverloads(returnValue, arguments),
                                                        this.formatter);

            public MethodOverloadRegistrar<TFormatter> UnaryOverloads(DataValueType returnValue,
                                                                      IEnumerable<DataValueType> arguments) =>
                new MethodOverloadRegistrar<TFormatter>(this.methodOverloadsRegistrar.UnaryOverloads(returnValue, arguments),
                                                        this.formatter);

            public MethodOverloadRegistrar<TFormatter> BinaryOverloads(DataValueType returnValue,
                                                                       IEnumerable<DataValueType> arguments) =>
                new MethodOverloadRegistrar<TFormatter>(
                    this.methodOverloadsRegistrar.BinaryOverloads(returnValue, arguments), this.formatter);

            public MethodOverloadRegistrar<TFormatter> BinaryOverloads(DataValueType returnValue,
                                                                       params DataValueType[] arguments) =>
                new MethodOverloadRegistrar<TFormatter>(
                    this.methodOverloadsRegistrar.BinaryOverloads(returnValue, arguments), this.formatter);

            /// <summary>
            /// The single-argument-type form is forwarded as-is; the base registrar decides what it
            /// registers from that one type.
            /// </summary>
            public MethodOverloadRegistrar<TFormatter> BinaryOverload(DataValueType returnValue,
                                                                      DataValueType arguments) =>
                new MethodOverloadRegistrar<TFormatter>(
                    this.methodOverloadsRegistrar.BinaryOverload(returnValue, arguments), this.formatter);

            public MethodOverloadRegistrar<TFormatter> BinaryOverload(DataValueType returnValue,
                                                                      DataValueType argument1,
                                                                      DataValueType argument2) =>
                new MethodOverloadRegistrar<TFormatter>(
                    this.methodOverloadsRegistrar.BinaryOverload(returnValue, argument1, argument2), this.formatter);
        }
    }
}
