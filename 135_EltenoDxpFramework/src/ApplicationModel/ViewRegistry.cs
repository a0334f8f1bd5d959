using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    /// <summary>
    /// The ViewRegistry holds information about mappings between Views and
    /// their corresponding model objects.
    /// </summary>
    [ApiVersion("2.0")]
    public class ViewRegistry : ExtensionRegistry
    {
        /// <summary>
        /// Keyed by (view base type, model type); a pair may map to only one view type, and a
        /// second registration of the same pair throws rather than replacing the first.
        /// </summary>
        private readonly Dictionary<TypePair, Type> viewMappings = new Dictionary<TypePair, Type>();

        /// <summary>
        /// Kept apart from viewMappings, so a pair may have both a view type and a factory;
        /// CreateView tries the view type first and uses the factory only when no view type is
        /// registered.
        /// </summary>
        private readonly Dictionary<TypePair, Func<object, object>> viewFactories = new Dictionary<TypePair, Func<object, object>>();

        internal ViewRegistry()
        {
        }

        /// <summary>
        /// Register a View Type for a specific model Type. Always use
        /// this method, and never the RegisterViewFactory method, in add-ins.
        /// </summary>
        /// <param name="viewBaseType"> The Type used when looking up the model object's View
        /// in the ViewRegistry. This type is often IView&lt;T&gt;, but can also be other types, such
        /// as IStatisticsModelView when the model object is a statistics model. The viewType must implement this
        /// interface.</param>
        /// <param name="modelType">The Type of the model object. The view should take
        /// an instance of this Type in its constructor</param>
        /// <param name="viewType">The Type of the View</param>
        internal void RegisterViewType(Type viewBaseType, Type modelType, Type viewType)
        {
            Robustness.ValidateArgumentNotNull("viewBaseType", viewBaseType);
            Robustness.ValidateArgumentNotNull("modelType", modelType);
            Robustness.ValidateArgumentNotNull("viewType", viewType);

            ValidateModificationAllowed();

            ValidateAssignable(viewBaseType, viewType);

            // Registration only needs some public constructor whose first parameter accepts the
            // model; the exact signature is checked again in ValidateConstructor when the view is
            // created.
            var constructor = viewType.GetConstructors().FirstOrDefault(c => 
            {
                var parameters = c.GetParameters();
                return parameters.Length > 0 && parameters[0].ParameterType.IsAssignableFrom(modelType);
            });

            if (constructor == null)
            {
                throw new ArgumentException(Localization.Format("Unable to find a public constructor of the Type '{0}' taking an argument of Type '{1}'.", viewType, modelType));
            }

            // Register this combination of types in the registry
            var tp = new TypePair(viewBaseType, modelType);

            // The duplicate check covers only the type pair, so registering the same pair with a
            // different view type also throws.
            if (viewMappings.ContainsKey(tp))
            {
                throw new InvalidOperationException(Localization.Format("Unable to add the View registration. The combination of View Base Type: '{0}', Model Object Type: '{1}' and View Type: '{2}' has already been registered.", viewBaseType, modelType, viewType));
            }

            viewMappings.Add(tp, viewType);
        }

        /// <summary>
        /// Register a View instance for a specific base view Type and model Type.
        /// Always use the RegisterViewType method, and never this method, in add-ins.
        /// </summary>
        /// <typeparam name="TViewBase">The generic Type used when looking up the model object's View
        /// in the ViewRegistry.</typeparam>
        /// <typeparam name="TModel">The Type of the model object.</typeparam>
        /// <param name="factory">A factory function that will create the view.</param>
        internal void RegisterViewFactory<TViewBase, TModel>(Func<TModel, TViewBase> factory)
        {
            ValidateModificationAllowed();

            Type viewBaseType = typeof(TViewBase);
            Type modelType = typeof(TModel);

            // Register this combination of types in the registry
            var tp = new TypePair(viewBaseType, modelType);

            if (viewFactories.ContainsKey(tp))
            {
                throw ExceptionHelper.InvalidOperation("A factory method for the combination of View Base Type: '{0}', Model Object Type: '{1}' has already been registered.", viewBaseType, modelType);
            }

            // The wrapper casts the model back to TModel, so a model whose type does not fit
            // throws InvalidCastException; ExecuteViewFactory wraps it as
            // InvalidOperationException.
            viewFactories.Add(tp, (model) => factory((TModel)model));
        }

        /// <summary>
        /// Checks if a view exists for a model type.
        /// </summary>
        /// <param name="modelType">The type of the model.</param>
        /// <returns>If a view exists for the type.</returns>
        internal bool Contains(Type modelType)
        {
            ValidateReadingAllowed();

            // This is a linear scan that matches the model type against any view base type. It
            // ignores factories and does not match derived model types.
            foreach (var tp in viewMappings.Keys)
            {
                if (tp.type2 == modelType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for the Type of the View corresponding to the given model type.
        /// </summary>
        /// <param name="viewBaseType">The type used when looking up the model object's View
        /// in the ViewRegistry.</param>
        /// <param name="modelType">The subject model Type for the view to look up.</param>
        /// <returns>The Type of the View or null if the model type was not registered.</returns>
        internal Type LookupViewType(Type viewBaseType, Type modelType)
        {
            Robustness.ValidateArgumentNotNull("viewBaseType", viewBaseType);
            Robustness.ValidateArgumentNotNull("modelType", modelType);

            ValidateReadingAllowed();

            Type result;
            // Lookup is an exact match on both types; a subclass of a registered model type finds
            // nothing unless modelType is passed explicitly.
            viewMappings.TryGetValue(new TypePair(viewBaseType, modelType), out result);
            return result;
        }

        /// <summary>
        /// Create a view corresponding to the type argument and using the specified model
        /// as argument to the constructor of the view type.
        /// </summary>
        /// <typeparam name="T">The base Type of the view to create.</typeparam>
        /// <param name="model">An instance of the model. This instance is also used to determine the type
        /// of the view.</param>
        /// <returns>The newly created view or null if no view was found in the registry for the model Type.</returns>
        [ApiVersion("2.0")]
        public T CreateView<T>(object model) where T : class
        {
            ValidateReadingAllowed();
            // The as-cast gives null both when no view is registered and when the created object
            // is not a T.
            return CreateView(typeof(T), model) as T;
        }

        /// <summary>
        /// Create a view corresponding to the type argument and using the specified model
        /// as argument to the constructor of the view type.
        /// </summary>
        /// <param name="viewBaseType">The base Type of the view to create.</param>
        /// <param name="model">An instance of the model. This instance is also used to determine the type
        /// of the view.</param>
        /// <returns>The newly created view or null if no view was found in the registry for the model Type.</returns>
        [ApiVersion("2.0")]
        public object CreateView(Type viewBaseType, object model)
        {
            Robustness.ValidateArgumentNotNull("model", model);

            ValidateReadingAllowed();

            // The runtime type of the model is used, so a view registered for a base type or
            // interface is not found by this overload.
            return CreateView(viewBaseType, model, model.GetType());
        }

        /// <summary>
        /// Create a view corresponding to the type argument and using the specified model
        /// as argument to the constructor of the view type.
        /// </summary>
        /// <typeparam name="T">The base Type of the view to create.</typeparam>
        /// <param name="model">An instance of the model.</param>
        /// <param name="modelType">The Type of the model.</param>
        /// <returns>The newly created view or null if no view was found in the registry for the model Type.</returns>
        [ApiVersion("2.0")]
        public T CreateView<T>(object model, Type modelType) where T : class
        {
            ValidateReadingAllowed();
            return CreateView(typeof(T), model, modelType) as T;
        }

        /// <summary>
        ///         Create a view corresponding to the Type parameter and using the specified model
        ///         as argument to the constructor of the view type.
        ///         1 view for every instance can be created.
        /// </summary>
        /// <typeparam name="T">The type of the view to create.</typeparam>
        /// <param name="model">An instance of the model.</param>
        /// <param name="additionalArguments">Optional arguments to the constructor of the view type. The constructor must have the model
        /// as the first argument, followed by these additional arguments.</param>
        /// <returns>The newly created view or null if no view was found in the registry for the model Type.</returns>
        internal T CreateView<T>(object model, params object[] additionalArguments) where T : class
        {
            ValidateReadingAllowed();
            return CreateView(typeof(T), model, model.GetType(), additionalArguments) as T;
        }

        /// <summary>
        /// Create a view corresponding to the type argument and using the specified model
        /// as argument to the constructor of the view type.
        /// </summary>
        /// <typeparam name="T">The base Type of the view to create.</typeparam>
        /// <param name="model">An instance of the model.</param>
        /// <param name="modelType">The Type of the model.</param>
        /// <param name="additionalArguments">Optional arguments to the constructor of the view type. The constructor must have the model
        /// as the first argument, followed by these additional arguments.</param>
        /// <returns>The newly created view or null if no view was found in the registry for the model Type.</returns>
        internal T CreateView<T>(object model, Type modelType, params object[] additionalArguments) where T : class
        {
            ValidateReadingAllowed();
            return CreateView(typeof(T), model, modelType, additionalArguments) as T;
        }

        internal object CreateView(Type viewBaseType, object model, Type modelType, params object[] additionalArguments)
        {
            Robustness.ValidateArgumentNotNull("viewBaseType", viewBaseType);
            Robustness.ValidateArgumentNotNull("modelType", modelType);
            Robustness.ValidateArgumentNotNull("model", model);

            ValidateReadingAllowed();

            // The model must be an instance of modelType, which lets callers look up a view
            // registered for a base type, e.g. modelType = IFoo for a model of class Foo.
            ValidateAssignable(modelType, model.GetType());

            // Look up the view
            Type typeOfView = LookupViewType(viewBaseType, modelType);

            if (typeOfView != null)
            {
                // A null entry in additionalArguments throws NullReferenceException here, because
                // GetType is called on every argument.
                var constructorArgumentTypes = additionalArguments.Select((a) => a.GetType()).ToArray();

                // Make sure that the view has a constructor that takes the model and possibly additional arguments
                ConstructorInfo cInfo = ValidateConstructor(typeOfView, modelType, constructorArgumentTypes);

                // Create the view
                return ExecuteViewFactory(typeOfView, modelType, () => 
                {
                    List<object> constructorArguments = new List<object> { model };
                    constructorArguments.AddRange(additionalArguments);
                    // Take as many arguments as the constructor actually takes, to support future extensions to
                    // take more than what's currently provided.
                    return cInfo.Invoke(constructorArguments.Take(cInfo.GetParameters().Length).ToArray());
                });
            }

            var factory = LookupViewFactory(viewBaseType, modelType);

            if (factory != null)
            {
                return ExecuteViewFactory(viewBaseType, modelType, () => factory(model));
            }

            // If no view was found, return null.
            return null;
        }

        private Func<object, object> LookupViewFactory(Type viewBaseType, Type modelType)
        {
            Robustness.ValidateArgumentNotNull("viewBaseType", viewBaseType);
            Robustness.ValidateArgumentNotNull("modelType", modelType);

            ValidateReadingAllowed();

            Func<object, object> result;
            viewFactories.TryGetValue(new TypePair(viewBaseType, modelType), out result);
            return result;
        }

        private static ConstructorInfo ValidateConstructor(Type viewType, Type modelType, params Type[] additionalArgumentTypes)
        {
            List<Type> types = new List<Type> { modelType };
            types.AddRange(additionalArgumentTypes);
            // GetConstructor matches the exact parameter types in order, so the model must be the
            // first parameter.
            ConstructorInfo cInfo = viewType.GetConstructor(types.ToArray());
            // Optional arguments: Try to use fewer arguments to find a viable constructor
            for (; cInfo == null && types.Count > 1; cInfo = viewType.GetConstructor(types.ToArray()))
            {
                types.RemoveAt(types.Count - 1); // Remove last given argument
            }
            if (cInfo == null)
            {
                var secondPart = string.Empty;
                if (additionalArgumentTypes.Length > 0)
                {
                    secondPart = " followed by " + string.Join(", ", additionalArgumentTypes.Select((t) => StringExtensionMethods.Printf("'{0}'",t)));
                }
                throw new ArgumentException(Localization.Format("Unable to find a public constructor of the Type '{0}' taking an argument of Type '{1}'{2}.", viewType, modelType, secondPart));
            }
            return cInfo;
        }

        private static void ValidateAssignable(Type baseType, Type derivedType)
        {
            if (!baseType.IsAssignableFrom(derivedType))
            {
                throw new ArgumentException(Localization.Format("The Type '{0}' must be assignable to Type '{1}'.", derivedType, baseType));
            }
        }

        private class TypePair
        {
            public readonly Type type1;
            public readonly Type type2;

            public TypePair(Type type1, Type type2)
            {
                Robustness.ValidateArgumentNotNull("type1", type1);
                Robustness.ValidateArgumentNotNull("type2", type2);
                this.type1 = type1;
                this.type2 = type2;
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // unchecked lets the multiply-and-add wrap around on overflow instead of
                    // throwing. Order matters, so (A, B) and (B, A) hash differently.
                    return ((23 * 37) + this.type1.GetHashCode()) * 37 + this.type2.GetHashCode();
                }
            }

            /// <inheritdoc />
            public override bool Equals(object obj)
            {
                var other = obj as TypePair;
                if (other == null)
                {
                    return false;
                }
                // Types are compared by reference identity, so the same type loaded twice in
                // different contexts gives two distinct keys.
                return this.type1 == other.type1 && this.type2 == other.type2;
            }
        }

        private object ExecuteViewFactory(Type typeOfView, Type modelType, Func<object> factoryFunc)
        {
            try
            {
                return factoryFunc();
            }
            catch (Exception ex)
            {
                // Any failure in the constructor or factory, including TargetInvocationException
                // from Invoke, is rethrown with the view and model types named; the original
                // exception is kept as the inner exception.
                throw new InvalidOperationException(Localization.Format("Unable to create the View '{0}' found in the ViewRegistry with argument '{1}'.", typeOfView, modelType), ex);
            }
        }
    }
}
