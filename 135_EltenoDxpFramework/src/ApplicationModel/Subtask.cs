/*
 * Subtask records a title, a UTC start time taken when it is constructed, and an optional parent
 * link. SubTaskHandle ends a subtask when it is disposed. MonitorableSubTaskHandle passes its
 * subtask to MonitorableProgress.PopSubtask on the first Dispose and throws on any later one.
 * IgnoringReportsSubTaskHandle does nothing on Dispose, so one shared instance can be handed out
 * repeatedly.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    internal class Subtask
    {
        private readonly string title;
        /// <summary>
        /// This is set once from DateTime.UtcNow in the constructor. StartTimeLocal converts it on
        /// every read, so it follows the machine's current time zone settings.
        /// </summary>
        private readonly DateTime startTimeUtc;
        private Subtask parentScope;

        public string Title
        {
            get
            {
                return title;
            }
        }

        public DateTime StartTimeUtc
        {
            get
            {
                return startTimeUtc;
            }
        }

        public DateTime StartTimeLocal
        {
            get
            {
                return startTimeUtc.ToLocalTime();
            }
        }

        /// <summary>
        /// The base version always returns an empty string. Derived types may override it.
        /// </summary>
        public virtual string ProgressDescription
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// This stays null until assigned, because the constructor does not set it.
        /// </summary>
        public Subtask ParentScope
        {
            get
            {
                return parentScope;
            }

            set
            {
                parentScope = value;
            }
        }

        public Subtask(string title)
        {
            this.title = title;
            this.startTimeUtc = DateTime.UtcNow;
        }
    }

    internal abstract class SubTaskHandle : IDisposable
    {
        protected SubTaskHandle()
        {
        }

        protected abstract void EndSubTask();

        #region IDisposable Members

        /// <summary>
        /// Dispose itself has no guard. Each subclass's EndSubTask decides what a repeated Dispose
        /// does.
        /// </summary>
        public void Dispose()
        {
            EndSubTask();
        }

        #endregion
    }

    /// <summary>
    /// Implements a subtask handle that will delegate ReportProgress calls to another instance of MonitorableProgress.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class MonitorableSubTaskHandle : SubTaskHandle
    {
        private bool disposed;
        private readonly Subtask subtask;
        private readonly MonitorableProgress monitorableProgress;

        public MonitorableSubTaskHandle(MonitorableProgress monitorableProgress, Subtask subtask)
        {
            this.disposed = false;
            this.subtask = subtask;
            this.monitorableProgress = monitorableProgress;
        }

        /// <summary>
        /// The flag is set before PopSubtask runs. If PopSubtask throws, the handle still counts as
        /// disposed, so a second Dispose throws instead of popping again.
        /// </summary>
        protected override void EndSubTask()
        {
            if (!this.disposed)
            {
                disposed = true;
                this.monitorableProgress.PopSubtask(this.subtask);
            }
            else
            {
                throw new InvalidOperationException("Attempt to dispose a subtask twice.");
            }
        }
    }

    /// <summary>
    /// Silently ignores calls to ReportProgress.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class IgnoringReportsSubTaskHandle : SubTaskHandle
    {
        protected override void EndSubTask()
        {
        }

        /// <summary>
        /// This is a shared instance whose Dispose is a no-op, so it can be disposed any number of
        /// times.
        /// </summary>
        internal static IgnoringReportsSubTaskHandle ConstantHandle = new IgnoringReportsSubTaskHandle();
    }
}
