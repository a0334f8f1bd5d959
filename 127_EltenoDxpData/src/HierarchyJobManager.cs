/*
 * Tracks in-flight HierarchyJob instances so each hierarchy and node pair is fetched at most once
 * at a time. ExecuteJob runs on the application thread, skips duplicates, snapshots the hierarchy
 * and starts the job. OnJobCompleted removes the job first, then applies the updater only if the
 * node is still attached.
 */
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Elteno.Dxp.Data
{
  [DoNotUseOutsideAssembly]
  internal sealed class HierarchyJobManager
  {
    /// <summary>
    /// Changed only on the application thread: ExecuteJob validates the thread, and OnJobCompleted
    /// arrives as an application invocation.
    /// </summary>
    private readonly HashSet<HierarchyJob> activeJobs;
    public HierarchyJobManager()
    {
      activeJobs = new HashSet<HierarchyJob>();
    }

    internal void ExecuteJob(ApplicationThread applicationThread, SourcePartialHierarchyImpl sourceHierarchyImpl, PartialHierarchyNodeId nodeId, List<object> path)
    {
      applicationThread.ValidateOnApplicationThread();
      var job = new HierarchyJob(new DocumentNodeHandle<SourcePartialHierarchyImpl>(sourceHierarchyImpl), nodeId);
      if (activeJobs.Contains(job))
      {
        return;
      }
      activeJobs.Add(job);
      var snapshot = Snapshot<SourcePartialHierarchyImpl>.Create(sourceHierarchyImpl);
      job.Start(this, applicationThread, snapshot, path);

    }

    internal void OnJobCompleted(HierarchyJob hierarchyJob, Action<SourcePartialHierarchyImpl> updater)
    {
      activeJobs.Remove(hierarchyJob);
      // Null when the node has been detached, in which case the fetched result is dropped.
      var providerColumn = hierarchyJob.Handle.AttachedLiveNode;
      if (providerColumn != null)
        updater(providerColumn);
    }
  }
}
