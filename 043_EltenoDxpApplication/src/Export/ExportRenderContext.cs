/*
 * Holds the state for one export render: the application thread, the progress service, the output
 * format, an identifying Guid, a render timer and a device pixel ratio. The public constructor
 * chains to the protected one with a fresh Guid, so each context gets its own id unless a subclass
 * passes one in. Only the pixel ratio can change after construction, and only for PNG output.
 */
using System;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Export
{
    internal class ExportRenderContext
    {
        #region Constructor

        public ExportRenderContext(ApplicationThread applicationThread,
                                   ProgressService progressService,
                                   OutputFormat format)
            : this(applicationThread, progressService, format, Guid.NewGuid())
        {
        }
        #endregion

        #region Variable Declarations

        private readonly ApplicationThread applicationThread;
        private readonly OutputFormat format;
        private readonly ProgressService progressService;
        /// <summary>
        /// Created with the context, so each context has its own timer.
        /// </summary>
        private readonly RenderTimer timer = new RenderTimer();

        /// <summary>
        /// Stays 1 unless set. The setter does no range check, so any int, including zero or a
        /// negative value, is stored.
        /// </summary>
        private int devicePixelRatio = 1;

        #endregion

        #region Properties

        public ApplicationThread ApplicationThread
        {
            get { return applicationThread; }
        }

        public int DevicePixelRatio
        {
            get { return devicePixelRatio; }
            set
            {
                // Only PNG output takes a ratio. For any other format the call throws and the
                // ratio keeps its old value.
                if (format != OutputFormat.Png)
                {
                    throw ExceptionHelper.InvalidOperation("Setting device pixel ratio is only allowed when rastering images.");
                }

                devicePixelRatio = value;
            }
        }

        public OutputFormat Format
        {
            get { return format; }
        }

        public Guid Id { get; private set; }

        public ProgressService ProgressService
        {
            get { return progressService; }
        }

        public RenderTimer Timer
        {
            get { return timer; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Only the thread and the progress service are checked for null. Any OutputFormat value
        /// and any id, including Guid.Empty, are accepted.
        /// </summary>
        protected ExportRenderContext(ApplicationThread applicationThread,
                                      ProgressService progressService,
                                      OutputFormat format,
                                      Guid id)
        {
            Robustness.ValidateArgumentNotNull("applicationThread", applicationThread);
            Robustness.ValidateArgumentNotNull("progressService", progressService);

            Id = id;
            this.applicationThread = applicationThread;
            this.progressService = progressService;
            this.format = format;
        }
        #endregion
    }
}
