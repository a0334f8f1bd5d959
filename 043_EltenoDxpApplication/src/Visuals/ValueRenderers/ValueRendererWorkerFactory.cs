using System;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
    #region factory

    /// <summary>
    /// Represents a worker factory that manages workers executing a <see cref="ValueRenderer"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ValueRendererWorkerFactory
        : WorkerFactory<ValueRendererWorker, ValueRendererSettings>
    {
        private readonly ValueRendererFactory wrappedValueRendererFactory;
        private readonly DocumentNodeHandle<ValueRendererSettings> valueRendererSettings; // A temporary handle that is only used to create a renderer.
        private readonly DocumentView documentView;

        /// <summary>
        /// Creates an instance of the <see cref="ValueRendererWorkerFactory"/> class.
        /// </summary>
        /// <param name="factoryThatShouldBeWrapped">A value renderer factory that should be wrapped.</param>
        public ValueRendererWorkerFactory(ValueRendererFactory factoryThatShouldBeWrapped)
        {
            // This path has no settings handle, so the factory must be able to create renderers
            // without settings.
            Robustness.Validate(factoryThatShouldBeWrapped.SupportsCreate(), "The value renderer factory must support CreateRendererCore.".FormatInvariant());
            this.wrappedValueRendererFactory = factoryThatShouldBeWrapped;
        }

        /// <summary>
        /// Creates an instance of the <see cref="ValueRendererWorkerFactory"/> class.
        /// </summary>
        /// <param name="rendererModel">A renderer model that should have a worker factory.</param>
        internal ValueRendererWorkerFactory(ValueRendererSettings rendererModel)
        {
            Robustness.ValidateArgumentNotNull(nameof(rendererModel), rendererModel);
            var valueRendererRegistry = rendererModel.Context.GetService<ValueRendererRegistry>();
            this.wrappedValueRendererFactory = valueRendererRegistry.FindFactory(rendererModel.TypeId);

            if (this.wrappedValueRendererFactory != null)
            {
                if (this.wrappedValueRendererFactory.SupportsCreate())
                {
                    // Factories that create renderers without settings need no handle to a live
                    // node.
                    valueRendererSettings = null;
                }
                else
                {
                    // Older factories need the settings node and the current document view later,
                    // when a renderer is created.
                    this.valueRendererSettings = new DocumentNodeHandle<ValueRendererSettings>(rendererModel);
                    this.documentView = DocumentView.Current;
                    // The handle can only resolve the node while the document is live, so this
                    // factory must be built then.
                    Robustness.Validate(valueRendererSettings.LiveNode != null, "A 2.2. value renderer worker factory must be created while the document still exists in live.");
                    this.wrappedValueRendererFactory.EnableLegacyApiBehavior();
                }
            }
        }

        /// <summary>
        /// Gets the threading model of this <see cref="WorkerFactory{TWorker}"/>.
        /// </summary>
        /// <returns>The threading model of this <see cref="WorkerFactory{TWorker}"/>.</returns>
        protected override ThreadingModel GetThreadingModelCore()
        {
            if (wrappedValueRendererFactory != null)
            {
                return wrappedValueRendererFactory.ThreadingModel;
            }
            return ThreadingModel.CreateDedicatedThreadingModel(1);
        }

        /// <summary>
        /// Creates a worker of the <see cref="ValueRendererWorker"/> type.
        /// </summary>
        /// <returns>A new worker of the <see cref="ValueRendererWorker"/> type.</returns>
        protected override ValueRendererWorker CreateCore()
        {
            ValueRenderer valueRenderer = null;
            if (wrappedValueRendererFactory != null)
            {
                if (wrappedValueRendererFactory.SupportsCreate())
                {
                    valueRenderer = wrappedValueRendererFactory.CreateRenderer();
                }
                else
                {
                    // The stored view is restored so that the older factory reads its node under
                    // the same document view it was created with.
                    using (DocumentView.BeginUse(this.documentView))
                    {
                        valueRenderer = wrappedValueRendererFactory.CreateRenderer(valueRendererSettings.Node); // this triggers a warning about calling on a modifying node but it should be safe here
                    }
                }
            }

            if (valueRenderer == null)
            {
                valueRenderer = new ValueRendererStandIn();
            }

            return new ValueRendererWorker(valueRenderer);
        }

        /// <summary>
        /// Gets a trigger used to determine if a worker model is out of date.
        /// </summary>
        /// <param name="workerModel">A worker model.</param>
        /// <returns>A trigger used to determine if a worker model is out of date.</returns>
        protected override Trigger GetWorkerModelTriggerCore(ValueRendererSettings workerModel)
        {
            // Watches only Changes, which the settings raise through their event relay.
            return Trigger.CreatePropertyTrigger(workerModel, ValueRendererSettings.PropertyNames.Changes);
        }

        /// <summary>
        /// Gets the caching behavior of this <see cref="WorkerFactory{TWorker}"/>.
        /// </summary>
        /// <returns>The caching behavior of this <see cref="WorkerFactory{TWorker}"/>.</returns>
        protected override CachingBehavior GetCachingBehaviorCore() => wrappedValueRendererFactory?.SupportsCreate() == true ? wrappedValueRendererFactory.CachingBehavior : CachingBehavior.Global;

        /// <summary>
        /// Gets the key to be used when retrieving the result from the cache.
        /// </summary>
        /// <param name="workItem">The relevant work item.</param>
        /// <returns>A caching key based on the <see cref="WorkItem.ModelGeneration"/> and the <see cref="ValueRendererWorkItem.ValueRendererArgs"/> properties.</returns>
        protected override object GetItemKeyCore(WorkItem workItem)
        {
            var workItemCast = (ValueRendererWorkItem)workItem;
            var id = Guid.Empty;
            // The action sets id; the check after it fails if the action never ran.
            workItemCast.ReadModel<DocumentNode>(node =>
            {
                Robustness.Validate(node != null, "No node in ReadModel.".FormatInvariant());
                var registry = (ValueRendererSettings)node;
                id = registry.DocumentNodeId;
            });
            Robustness.Validate(!id.Equals(Guid.Empty), "The ReadModel action was never executed.".FormatInvariant());
            // Results here depend only on the arguments, so document, generation and dispatcher
            // are zeroed and items can share entries across documents.
            if (wrappedValueRendererFactory != null && wrappedValueRendererFactory.SupportsCreate())
            {
                // We just have a global context, no need to specify documentid and generation
                return new CacheableObjectWrapper(new ValueRendererWorkItemKey(Guid.Empty, 0, workItemCast.ValueRendererArgs, Guid.Empty));
            }
            // Document id, model generation and dispatcher identifier are all in the key, so a
            // settings edit or another settings instance never reuses a stale result.
            return new CacheableObjectWrapper(new ValueRendererWorkItemKey(id, workItemCast.ModelGeneration, workItemCast.ValueRendererArgs, workItemCast.DispatcherGuid));
        }

        private class ValueRendererWorkItemKey : IDataCacheValueType
        {
            //We don't need to use the ModelBase here
            private readonly Guid documentId;
            private readonly int modelGeneration;
            private readonly ValueRendererArgs valueRendererArgs;
            private readonly Guid dispatcherGuid;

            public ValueRendererWorkItemKey(Guid documentId, int modelGeneration, ValueRendererArgs valueRendererArgs, Guid dispatcherGuid)
            {
                this.documentId = documentId;
                this.modelGeneration = modelGeneration;
                this.valueRendererArgs = valueRendererArgs;
                this.dispatcherGuid = dispatcherGuid;
            }


            /// <summary>
            /// All four parts must match for two keys to be equal, consistent with the hash below.
            /// </summary>
            public override bool Equals(object obj)
            {
                var otherKey = obj as ValueRendererWorkItemKey;
                return otherKey != null
                    && this.documentId.Equals(otherKey.documentId)
                    && this.modelGeneration.Equals(otherKey.modelGeneration)
                    && this.valueRendererArgs.Equals(otherKey.valueRendererArgs)
                    && this.dispatcherGuid.Equals(otherKey.dispatcherGuid);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // A standard 23/37 hash combine; unchecked lets the multiplication wrap on
                    // overflow without throwing.
                    var result = 23;
                    result = result * 37 + documentId.GetHashCode();
                    result = result * 37 + modelGeneration.GetHashCode();
                    result = result * 37 + valueRendererArgs.GetHashCode();
                    result = result * 37 + dispatcherGuid.GetHashCode();
                    return result;
                }
            }

            public int ByteSize
            {
                get
                {
                    // A fixed nominal size is used for the key; the arguments add their own size
                    // below.
                    return 8;
                }
            }

            public bool Immutable
            {
                get
                {
                    return true;
                }
            }

            public int SizeWithChildren
            {
                get
                {
                    return ByteSize + ((IDataCacheValueType)valueRendererArgs).SizeWithChildren;
                }
            }
        }

        /// <summary>
        /// Gets a key to be used when retrieving a value (or values) from a context specific data cache service.
        /// </summary>
        /// <param name="model">A value renderer settings object.</param>
        /// <returns>A key based on the <paramref name="model"/>.</returns>
        protected override object GetModelKeyCore(ValueRendererSettings model)
        {
            if (wrappedValueRendererFactory != null && wrappedValueRendererFactory.SupportsCreate())
            {
                return wrappedValueRendererFactory.GetModelKey(model);
            }
            return new CacheableObjectWrapper(CacheableObject.Constant);
        }

        /// <summary>
        /// Gets a key to be used when retrieving a value (or values) from a context specific data cache service.
        /// </summary>
        /// <param name="model">A value renderer settings object.</param>
        /// <returns>A key based on the <paramref name="model"/>.</returns>
        internal override object GetModelKeyCoreInternal(DocumentNode model)
        {
            if( wrappedValueRendererFactory != null)
            {
                object modelKey = GetModelKeyCore((ValueRendererSettings)model);
                // A null key is passed through unchanged.
                if (modelKey == null)
                    return modelKey;

                // The factory type name is combined into the key so that settings of different
                // renderer types never share a model cache entry.
                if (modelKey is CacheableObjectWrapper wrapper)
                    return new CacheableObjectWrapper(CacheableObject.Combine(wrapper.CacheableObject, CacheableObject.AsCachableObject(wrappedValueRendererFactory.TypeId.Name)));

                return new CacheableObjectWrapper(
                    CacheableObject.Combine(
                        CacheableObject.AsCachableObject(modelKey),
                        CacheableObject.AsCachableObject(wrappedValueRendererFactory.TypeId.Name)));
            }
            return new CacheableObjectWrapper(CacheableObject.Constant);
        }

        internal override string GetGroupIdCore()
        {
            return wrappedValueRendererFactory != null ? wrappedValueRendererFactory.TypeId.Name : ", " + typeof(ValueRendererStandIn).FullName;
        }
    }
    #endregion
}
