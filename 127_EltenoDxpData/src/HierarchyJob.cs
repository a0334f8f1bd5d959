/*
 * Represents one background fetch of the children of a partial-hierarchy node. Start queues a
 * query that runs on a worker thread against a snapshot of the source hierarchy. The result,
 * either nodes or an error, goes back to the application thread through the manager's
 * OnJobCompleted, which applies it to the live node. Two jobs are equal when their handle and node
 * id are equal, which lets HierarchyJobManager ignore a request that is already running.
 */
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
namespace Elteno.Dxp.Data
{
  [DoNotUseOutsideAssembly]
  internal class HierarchyJob
  {
    /// <summary>
    /// A handle rather than the node itself, so the manager can apply the result only if the node
    /// is still attached when the job finishes.
    /// </summary>
    private readonly DocumentNodeHandle<SourcePartialHierarchyImpl> handle;
    private readonly PartialHierarchyNodeId nodeId;
    
    public HierarchyJob(DocumentNodeHandle<SourcePartialHierarchyImpl> handle, PartialHierarchyNodeId nodeId)
    {
      this.handle = handle;
      this.nodeId = nodeId;
    }

    public DocumentNodeHandle<SourcePartialHierarchyImpl> Handle 
    {
      get { return handle; }
    }

    public PartialHierarchyNodeId NodeId 
    {
      get { return nodeId; }
    }

    public override bool Equals(object obj)
    {
      var other = obj as HierarchyJob;
      if (other == null)
        return false;
      if (!handle.Equals(other.handle))
      {
        return false;
      }
      return nodeId.Equals(other.nodeId);
    }

    /// <summary>
    /// Hashes the same two fields that Equals compares, keeping HashSet lookups consistent.
    /// </summary>
    public override int GetHashCode()
    {
      return handle.GetHashCode() * 397 + nodeId.GetHashCode();
    }

    public void Start(HierarchyJobManager jobManager, ApplicationThread applicationThread, Snapshot<SourcePartialHierarchyImpl> snapshot, List<object> path)
    { 
      // Returns at once; the query and result posting happen on the worker thread.
      applicationThread.ExecuteOnWorkerThread("hierarchy value fetch worker", CreateWorkerThreadExecutor(jobManager, applicationThread, snapshot, path)); 
    }
    
    private void UpdateWithResult(ApplicationThread applicationThread, HierarchyJobManager jobManager, Action<SourcePartialHierarchyImpl> updater)
    {
      // Waits while a modal operation is running before the update reaches the application thread.
      applicationThread.InvokeButWaitIfModalOperationIsRunning(CreateUpdaterInvocation(jobManager, updater));
    }
      
    private ApplicationInvocation CreateUpdaterInvocation(HierarchyJobManager jobManager, Action<SourcePartialHierarchyImpl> updater)
    {      
      return new ApplicationInvocation(() => jobManager.OnJobCompleted(this, updater));
    }
    
    private WorkerThreadExecutor CreateWorkerThreadExecutor(HierarchyJobManager jobManager, ApplicationThread applicationThread, Snapshot<SourcePartialHierarchyImpl> snapshot, List<object> path)
    {
      return new WorkerThreadExecutor(delegate
                 {
                   // The snapshot is disposed when the worker finishes, on the error path as well
                   // as the success path.
                   using (snapshot)
                   {
                     snapshot.Read(sourceHierarchyImpl =>
                                        {
                                          // Runs against the snapshot's copy, not the live node.
                                          // Either outcome goes through UpdateWithResult, so the
                                          // manager removes the job from its active set in both
                                          // cases.
                                          var resultViewHandle = sourceHierarchyImpl.QueryForNodes(path);
                                          var error = resultViewHandle.Error;
                                          if (error != null)
                                          {
                                            UpdateWithResult(applicationThread, jobManager, impl => impl.UpdateHierarchyWithError(nodeId, error));
                                            return;
                                          }
                                          
                                          var nodes = SourcePartialHierarchyImpl.ExtractNodes(resultViewHandle);
                                          UpdateWithResult(applicationThread, jobManager, sourcePartialHierarchyImpl => sourcePartialHierarchyImpl.UpdateHierarchy(nodeId, nodes));
                                        });
                   }
                 });
    }
  }
}
