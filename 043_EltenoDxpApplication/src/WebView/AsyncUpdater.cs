/*
 * Computes a string from a snapshot of a document node on a worker thread and hands it to the
 * application thread, dropping results from calls that a newer one has superseded. Each Update
 * increments a shared generation counter. The worker and the application-thread callback compare
 * their captured generation with the current one and skip their work once a newer Update has
 * started. Reads that the snapshot reports as invalid, or that are cancelled, are reported through
 * notValidCallback on the application thread.
 */
using System;
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.WebView
{
    internal sealed class AsyncUpdater<TNode> where TNode : DocumentNode
    {
        /// <summary>
        /// Only ever incremented, so once a captured generation is stale it stays stale.
        /// </summary>
        private long generation;

        /// <summary>
        /// CompareExchange with equal comparand and value returns the current value without
        /// changing it, which gives an atomic read of the 64-bit counter.
        /// </summary>
        private long Generation => Interlocked.CompareExchange(ref this.generation, 0, 0);

        public void Update(
            ApplicationThread applicationThread,
            TNode root,
            Func<TNode, string> calulcator,
            Action<Snapshot<TNode>, string> updater,
            Action<bool> notValidCallback)
        {
            // Example: two quick calls capture gen 1 and gen 2. The first worker then sees
            // Generation 2, skips both the calculation and the update, and only the second call's
            // value reaches updater.
            var gen = Interlocked.Increment(ref this.generation);
            // The snapshot is taken on the calling thread before the worker starts, so the
            // calculation sees the tree as it was when Update was called.
            var snapshot = Snapshot<TNode>.Create(root);

            var workerThreadExecutor = new WorkerThreadExecutor(() =>
            {
                var calculatedValue = string.Empty;
                if (snapshot is null)
                {
                    return;
                }

                using (snapshot)
                {
                    if (this.Generation == gen)
                    {
                        var invalid = false;
                        var isStreaming = false;

                        // The current progress is swapped for a fresh one so that cancelling it
                        // touches only this read. The finally block restores the previous progress
                        // even when Read throws.
                        var previousProgress = ProgressService.CurrentProgress;
                        var progress = new MonitorableProgress("Update Filter", string.Empty);
                        try
                        {
                            ProgressService.CurrentProgress = progress;
                            // The second callback marks the read invalid. When the case is not
                            // streaming, it also cancels the progress, which can surface as the
                            // ProgressCanceledException caught below.
                            snapshot.Read(node => { calculatedValue = calulcator(node); },
                                isStream =>
                                {
                                    invalid = true;
                                    isStreaming = isStream;
                                    if (!isStreaming)
                                    {
                                        progress.Cancel();
                                    }
                                });
                        }
                        catch (ProgressCanceledException)
                        {
                            invalid = true;
                            isStreaming = false;
                        }
                        finally
                        {
                            ProgressService.CurrentProgress = previousProgress;
                        }

                        if (invalid)
                        {
                            applicationThread.Invoke(new ApplicationInvocation(() =>
                                notValidCallback(isStreaming)));
                        }
                    }

                    // This check also runs after an invalid read, in which case calculatedValue
                    // may still be the empty string it started as.
                    if (this.Generation == gen)
                    {
                        applicationThread.Invoke(new ApplicationInvocation(() =>
                        {
                            // Checked again on the application thread, because another Update may
                            // have started between posting this invocation and running it.
                            if (this.Generation == gen)
                            {
                                updater(snapshot, calculatedValue);
                            }
                        }));
                    }
                }
            });

            applicationThread.ExecuteOnWorkerThread(nameof(AsyncUpdater<TNode>), workerThreadExecutor);
        }
    }
}
