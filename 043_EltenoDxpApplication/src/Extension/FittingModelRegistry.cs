/*
 * Keeps the registered fitting model factories in a list, in registration order, and looks them up
 * by model type, type identifier or identifier name. Every read goes through the base class's
 * reading check and Register goes through its modification check, so the base registry decides
 * when each is permitted.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    sealed class FittingModelRegistry
        : ExtensionRegistry
    {
        [DoNotUseOutsideAssembly]
        internal FittingModelRegistry() { }

        internal IEnumerable<IFittingModelFactory> Factories
        {
            get
            {
                ValidateReadingAllowed();
                return factories;
            }
        }

        /// <summary>
        /// A linear scan that returns the first factory whose model type matches exactly, or null
        /// when none does.
        /// </summary>
        internal IFittingModelFactory FindFactory(Type fittingModelType)
        {
            ValidateReadingAllowed();
            foreach (var factory in factories)
            {
                if (factory.FittingModelType == fittingModelType)
                    return factory;
            }
            return null;
        }

        internal IFittingModelFactory FindFactory(TypeIdentifier typeId)
        {
            ValidateReadingAllowed();
            foreach (var factory in factories)
            {
                if (factory.TypeId == typeId)
                    return factory;
            }
            return null;
        }

        /// <summary>
        /// Matches on TypeId.Name with ordinal string equality, so a name that differs only in case
        /// finds nothing.
        /// </summary>
        internal IFittingModelFactory FindFactory(string typeIdName)
        {
            ValidateReadingAllowed();
            foreach (var factory in factories)
            {
                if (factory.TypeId.Name == typeIdName)
                    return factory;
            }
            return null;
        }

        internal void Register(IFittingModelFactory factory)
        {
            Robustness.ValidateArgumentNotNull("factory", factory);
            ValidateModificationAllowed();
            // Only the type identifier is checked for duplicates, so two factories may share a
            // model type; FindFactory(Type) then returns the one registered first.
            foreach (var existing in factories)
            {
                if (existing.TypeId == factory.TypeId)
                    throw new ArgumentException(Localization.Format("The type name \"{0}\" has already been registered by the type \"{1}\".", factory.TypeId, existing.FittingModelType.FullName));
            }
            factories.Add(factory);
        }

        readonly List<IFittingModelFactory> factories = new List<IFittingModelFactory>();
    }
}
