/*
 * Supplies an import context whose services come from a document node reached through a
 * DocumentNodeHandle, or otherwise straight from another import context. Create makes the choice:
 * if the given context provides a DataManager, that node is wrapped in DocumentImpl; if not,
 * NonDocumentImpl forwards every GetService call to the given context.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Data.Import;

internal class SnapshotSafeImportContext : ImportContext
{
    private sealed class NonDocumentImpl : IServiceProvider
    {
        private readonly ImportContext importContext;

        public NonDocumentImpl(ImportContext importContext)
        {
            this.importContext = importContext;
        }

        public object GetService(Type serviceType)
        {
            return importContext.GetService(serviceType);
        }
    }

    private sealed class DocumentImpl : IServiceProvider
    {
        private readonly DocumentNodeHandle nodeHandle;

        internal DocumentImpl(DocumentNode node)
        {
            nodeHandle = new DocumentNodeHandle(node);
        }

        public object GetService(Type serviceType)
        {
            // Returns null when the handle yields no node, instead of throwing.
            return ((IServiceProvider)nodeHandle.Node)?.GetService(serviceType);
        }
    }

    internal SnapshotSafeImportContext(DocumentNode node)
        : base(new DocumentImpl(node))
    {
    }

    internal SnapshotSafeImportContext(ImportContext importContext)
        : base(Create(importContext))
    {
    }

    private static IServiceProvider Create(ImportContext importContext)
    {
        DataManager service = importContext.GetService<DataManager>();
        if (service != null)
        {
            return new DocumentImpl(service);
        }
        return new NonDocumentImpl(importContext);
    }
}
