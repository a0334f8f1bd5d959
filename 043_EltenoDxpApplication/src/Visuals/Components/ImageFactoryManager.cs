using System;
using System.Collections.Generic;

using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Framework.ApplicationModel;
using System.Resources;
using System.Collections;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Manages a collection of ImageFactory instances.
    /// Creates a new factory if needed and disposes of those no longer configured.
    /// </summary>
    class ImageFactoryManager : IDisposable
    {
        readonly Dictionary<Guid,ImageFactory> nodeIdToImageFactory;

        /// <summary>
        /// Explicitly shared by all image factories.
        /// </summary>
        readonly ApplicationThread applicationThread = AnalysisServices.GetService<ApplicationThread>();

        /// <summary>
        /// Gets raised when an image factory is ready to provide an image.
        /// This most likely means that a job has finished but it could also for other reasons.
        /// </summary>
        public event EventHandler<EventArgs> ImageReady;

        readonly object accessLock = new object();

        readonly object imageReadyEventLock = new object();
        bool imageReadyEventSchedueled = false;

        public ImageFactoryManager()
        {
            this.nodeIdToImageFactory = new Dictionary<Guid, ImageFactory>();
        }

        /// <summary>
        /// Gets an ImageFactory based on its current configuration specified in its settings.
        /// </summary>
        /// <param name="node">The node will be disposed if previously in using in the cache but no longer eligible.</param>
        /// <param name="imageFactory"></param>
        /// <returns>True if an ImageFactory has been found using this configuration.</returns>
        public bool TryGetImageFactory(ValueRendererSettings node, out ImageFactory imageFactory)
        {
            // The lookup uses the settings node id; a cached factory whose signature no longer
            // matches reports not found, but stays cached and is not disposed here.
            lock (accessLock)
            {
                // Find based on node.DocumentNodeId if any.
                bool found = this.nodeIdToImageFactory.TryGetValue(node.DocumentNodeId, out imageFactory);

                // When found it might not be valid anymore, check that..
                if (found)
                {
                    if (imageFactory.IsValidFor(node) == false)
                    {
                        imageFactory = null;
                        return false;
                    }
                }
                return found;
            }
        }

        /// <summary>
        /// Disposes of the instance.
        /// </summary>
        public void Dispose()
        {
            lock (accessLock)
            {
                // Dispose of factories and clear the cache
                foreach (ImageFactory item in this.nodeIdToImageFactory.Values)
                {
                    // Unsubscribing first stops events from a factory that is being disposed from
                    // reaching listeners.
                    item.ImageReady -= ImageFactory_ImageReady;
                    item.Dispose();
                }

                this.nodeIdToImageFactory.Clear();
            }
        }

        /// <summary>
        /// Parses the list of value renderer settings and updates the factories.
        /// </summary>
        /// <param name="rendererSettings"></param>
        /// <param name="maxQueueSize"></param>
        public void ConfigureImageFactories(IEnumerable<ValueRendererSettings> rendererSettings, int maxQueueSize)
        {
            List<ImageFactory> imageFactoriesToBeDisposed = new List<ImageFactory>();
            // The whole cache is rebuilt on every call, even for unchanged settings; old factories
            // are unsubscribed under the lock and disposed after it is released.
            lock (accessLock)
            {
                // Queue for disposal but don't dispose 
                // while locking since that may trigger worker factory
                // model events trying to find the image factory.
                foreach (ImageFactory item in this.nodeIdToImageFactory.Values)
                {
                    item.ImageReady -= ImageFactory_ImageReady;
                    imageFactoriesToBeDisposed.Add(item);
                }

                // Clear cache/map and create new ones ..
                this.nodeIdToImageFactory.Clear();

                foreach (ValueRendererSettings item in rendererSettings)
                {
                    // Duplicate DocumentNodeId values in rendererSettings make Add throw, leaving
                    // the factories created so far in the map.
                    ImageFactory imageFactory = new ImageFactory(item, maxQueueSize);       
                    imageFactory.ImageReady += ImageFactory_ImageReady;
                    // Cache in map so that it is ready when the nodes are examined
                    this.nodeIdToImageFactory.Add(item.DocumentNodeId, imageFactory);
                }
            }

            // Dispose outside lock
            foreach (ImageFactory item in imageFactoriesToBeDisposed)
            {
                item.Dispose();
            }
        }

        void ImageFactory_ImageReady(object sender, EventArgs e)
        {
            lock (imageReadyEventLock)
            {
                // Coalesces bursts: while one notification is pending on the application thread,
                // further ImageReady events from any factory are dropped.
                if (imageReadyEventSchedueled) return;
                imageReadyEventSchedueled = true;
            }

            applicationThread.BackgroundTaskStart();
            applicationThread.InvokeAsynchronously(delegate
            {
                lock (imageReadyEventLock)
                {
                    // Cleared before the handlers run, so images that become ready during handling
                    // schedule a new notification.
                    imageReadyEventSchedueled = false;
                }

                var handler = ImageReady;
                if (handler != null)
                    handler(this, new EventArgs());

                // Paired with BackgroundTaskStart above so the application thread tracks the
                // pending notification.
                applicationThread.BackgroundTaskFinished();
            });
        }
    }
}
