/*
 * Defines factories that build workers and say how their work is scheduled, prioritised and
 * cached. The non-generic base exposes the threading model, caching behaviour and thread priority
 * through overridable Core methods. It also checks that the model and item keys used for caching
 * are of an allowed type. The generic base ties all of this to one worker type and one document
 * node type: Create calls CreateCore, refuses a null result and copies the factory's threading
 * model onto the new worker. GroupId joins the factory's runtime type name with an optional
 * suffix.
 */
using System;
using System.Threading;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Threading
{
    /// <summary>
    /// Base for factories that create workers for work items.
    /// </summary>
    [ApiVersion("2.2.0")]
    [ActionModsApi("2.0", ActionModsApproval.Restricted, ActionModCapability.NotSafe, "Threading is not allowed.")]
    public abstract class WorkerFactory
    {
        /// <summary>
        /// Read once from application settings when the type is initialised; TransientErrorMaxAge
        /// returns this value unchanged.
        /// </summary>
        private static TimeSpan TransientErrorMaxAgeDefault = Elteno.Dxp.Framework.Properties.Settings.Default.ThreadingCache_TransientErrorMaxAge;
        internal static ILog log = LogManager.GetLogger(typeof(WorkerFactory));

        /// <summary>
        /// Cache for the lazily computed priority; priorityDefined records whether it has been
        /// filled.
        /// </summary>
        private ThreadPriority priority;
        private bool priorityDefined;

        internal WorkerFactory()
        {
        }

        internal abstract Type WorkerModelType { get; }

        internal virtual bool DoWorkInCurrentView
        {
            get
            {
                return false;
            }
        }

        [DoNotUseOutsideAssembly]
        internal ThreadingModel ThreadingModel
        {
            get
            {
                // Unlike Priority, this is not cached, so every read calls GetThreadingModelCore
                // again; Create and WorkerThread each read it separately.
                return GetThreadingModelCore();
            }
        }

        internal CachingBehavior CachingBehavior
        {
            get
            {
                return GetCachingBehaviorCore();
            }
        }

        [DoNotUseOutsideAssembly]
        internal ThreadPriority Priority
        {
            get
            {
                // The first read calls GetPriorityCore and stores the result. Later reads return
                // the stored value even if the override would now answer differently.
                if (!priorityDefined)
                {
                    priorityDefined = true;
                    priority = GetPriorityCore();
                }
                return priority;
            }
        }

        [DoNotUseOutsideAssembly]
        [Protected]
        internal virtual ThreadPriority GetPriorityCore()
        {
            // Used when a subclass does not override this.
            return ThreadPriority.Normal;
        }

        [ApiVersion("3.0.0")]
        protected virtual ThreadingModel GetThreadingModelCore()
        {
            return ThreadingModel.CreateDedicatedThreadingModel(1);
        }

        [ApiVersion("3.0.0")]
        protected virtual CachingBehavior GetCachingBehaviorCore()
        {
            // Caching is off unless a subclass overrides this. A subclass that turns it on must
            // also override GetItemKeyCore and GetModelKeyCore, whose defaults throw.
            return CachingBehavior.None;
        }

        internal static TimeSpan TransientErrorMaxAge
        {
            get
            {
                return TransientErrorMaxAgeDefault;
            }
        }

        [DoNotUseOutsideAssembly]
        internal object GetModelKey(DocumentNode model)
        {
            // The subclass supplies the key, and it is checked against the allowed types before it
            // is returned; a null key or one of another type throws.
            object modelKey = GetModelKeyCoreInternal(model);
            ValidateAllowedKey(modelKey);
            return modelKey;
        }

        [DoNotUseOutsideAssembly]
        internal object GetItemKey(WorkItem workItem)
        {
            object itemKey = GetItemKeyCoreInternal(workItem);
            ValidateAllowedKey(itemKey);
            return itemKey;
        }

        internal static void ValidateAllowedKey(object key)
        {
            // Null is rejected first, so key.GetType() below cannot fail on null.
            Robustness.Validate(key != null, Localization.FormatInvariant("The key is not allowed to be null."));

            // Types are compared exactly, so a boxed int or long passes but an enum value fails
            // even if its underlying type is int.
            Type type = key.GetType();

            if (type == typeof(string))
            {
                return;
            }
            if (type == typeof(int))
            {
                return;
            }
            if (type == typeof(uint))
            {
                return;
            }
            if (type == typeof(short))
            {
                return;
            }
            if (type == typeof(ushort))
            {
                return;
            }
            if (type == typeof(byte))
            {
                return;
            }
            if (type == typeof(DateTime))
            {
                return;
            }
            if (type == typeof(TimeSpan))
            {
                return;
            }
            if (type == typeof(double))
            {
                return;
            }
            if (type == typeof(float))
            {
                return;
            }
            if (type == typeof(decimal))
            {
                return;
            }
            if (type == typeof(long))
            {
                return;
            }
            // A wrapper passes only if it wraps a non-null object. A wrapper around null fails
            // with the same message as a bare null key.
            if (type == typeof(CacheableObjectWrapper))
            {
                Robustness.Validate(((CacheableObjectWrapper)key).CacheableObject.WrappedObject != null, Localization.FormatInvariant("The key is not allowed to be null."));
                return;
            }

            // Any other type, for example Guid, bool or char, ends here with an exception that
            // names the type.
            throw ExceptionHelper.InvalidOperation("The key was of an invalid type: {0}", key.GetType().FullName);
        }

        internal abstract Worker Create();

        /// <summary>
        /// Returns what triggers work for a model; the generic override never returns null.
        /// </summary>
        internal abstract Trigger GetWorkerModelTrigger(DocumentNode workerModel);

        [DoNotUseOutsideAssembly]
        internal abstract DocumentNodeHandle GetWorkerModelHandle(DocumentNode workerModel);

        [DoNotUseOutsideAssembly]
        internal abstract object GetModelKeyCoreInternal(DocumentNode model);

        [DoNotUseOutsideAssembly]
        internal abstract object GetItemKeyCoreInternal(WorkItem workItem);

        internal abstract string GroupId { get; }
    }

    /// <summary>
    /// Base for factories that create workers for work items of a specific document node model type.
    /// </summary>
    /// <typeparam name="TWorker">The a worker type.</typeparam>
    /// <typeparam name="TModel">The a document node model type.</typeparam>
    [ApiVersion("2.2.0")]
    public abstract class WorkerFactory<TWorker, TModel> : WorkerFactory
        where TWorker : Worker
        where TModel : DocumentNode
    {
        internal WorkerFactory()
            : base()
        {
        }

        [ApiVersion("2.2.0")]
        protected abstract TWorker CreateCore();

        internal override Type WorkerModelType
        {
            get
            {
                // Reports TModel as the model type this factory works with.
                return typeof(TModel);
            }
        }

        internal override Worker Create()
        {
            TWorker worker = CreateCore();
            // A null from CreateCore is reported with the worker type's name instead of being
            // passed on.
            if (worker == null)
            {
                throw new InvalidOperationException(Localization.Format("The factory for '{0}' returned null instead of a new instance.", typeof(TWorker).FullName));
            }
            // The worker takes the factory's threading model, which replaces the default from the
            // Worker constructor, so worker and factory agree.
            worker.ThreadingModel = ThreadingModel;
            return (Worker)worker;
        }

        internal override Trigger GetWorkerModelTrigger(DocumentNode workerModel)
        {
            Trigger trigger = null;
            // A model of another type is not an error here; it simply gets no trigger.
            TModel workerModelOfType = workerModel as TModel;
            if (workerModelOfType != null)
            {
                trigger = GetWorkerModelTriggerCore(workerModelOfType);
            }
            // A null from a type mismatch or from the override becomes NeverTrigger, so callers
            // never get null.
            if (trigger == null)
            {
                return Trigger.NeverTrigger;
            }
            return trigger;
        }

        internal override DocumentNodeHandle GetWorkerModelHandle(DocumentNode workerModel)
        {
            // Null passes through as null. A non-null model of another type fails on the cast
            // below.
            if (workerModel == null)
            {
                return null;
            }

            return new DocumentNodeHandle<TModel>((TModel)workerModel);
        }

        [ApiVersion("2.2.0")]
        protected virtual Trigger GetWorkerModelTriggerCore(TModel workerModel)
        {
            return Trigger.NeverTrigger;
        }

        internal override object GetItemKeyCoreInternal(WorkItem workItem)
        {
            // The item is passed untyped, so GetItemKeyCore receives a WorkItem rather than a
            // TItem.
            return GetItemKeyCore(workItem);
        }

        internal override object GetModelKeyCoreInternal(DocumentNode model)
        {
            // Unlike GetWorkerModelTrigger, a model of the wrong type is rejected here with a
            // validation error.
            Robustness.Validate(model is TModel, "model must be TModel.");
            return GetModelKeyCore((TModel)model);
        }

        [ApiVersion("3.0.0")]
        protected virtual object GetItemKeyCore(WorkItem workItem)
        {
            // A factory that turns on caching without overriding this fails at the first item key
            // request.
            throw ExceptionHelper.NotImplemented("GetItemKeyCore has not been overridden. When caching has been specified by overriding GetCachingBehaviorCore, GetItemKeyCore must be overridden.");
        }

        [ApiVersion("3.0.0")]
        protected virtual object GetModelKeyCore(TModel model)
        {
            throw ExceptionHelper.NotImplemented("GetModelKeyCore has not been overridden. When caching has been specified by overriding GetCachingBehaviorCore, GetModelKeyCore must be overridden.");
        }

        internal virtual string GetGroupIdCore()
        {
            return String.Empty;
        }

        internal override string GroupId
        {
            get
            {
                // For a factory type A.B whose GetGroupIdCore returns "x", this gives "A.B::x";
                // the default empty suffix gives "A.B::", and a null from an override counts as
                // empty.
                return this.GetType().FullName + "::" + (GetGroupIdCore() ?? String.Empty);
            }
        }
    }
}
