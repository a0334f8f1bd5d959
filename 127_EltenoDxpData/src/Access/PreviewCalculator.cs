using System;
using System.Threading;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// This class is used to take snapshots of any core calculation and run calculations in a background thread
    /// </summary>
    internal class PreviewCalculator: IDisposable
    {
        /// <summary>
        /// The main calculate method that is used to get data
        /// </summary>
        /// <param name="toDispose">The calculate result.</param>
        /// <param name="maxRowsRequested">The max number of rows requested.</param>
        /// <param name="propertyRegistry">The property registry.</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>If the calculation was successful to DataAdapterError if the process fails</returns>
        internal delegate Either<CxxViewResult, DataAdapterError> Calculator(
            DisposableCollection toDispose,
            ulong maxRowsRequested,
            IDataPropertyRegistry propertyRegistry,
            CancellationToken token);


        /// <summary>
        /// This flag is read and written only under lockObject. That keeps Calculate from cloning
        /// impl after Dispose has released it.
        /// </summary>
        private bool isDisposed;
        private readonly PreviewCalculator.ICalculatorImpl impl;

        private readonly object lockObject = new object();

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="impl">The internal implementation</param>
        protected PreviewCalculator(ICalculatorImpl impl)
        {
            //Since the snapshot is created on the application thread ensure that no .Read call is made on the appliction thread causing a deadlock.
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();
            this.impl = impl;
        }


        private class CalculatorImplDataPropertyRegistry : ICalculatorImpl
        {
            private readonly DataPropertyRegistrySnapshot snapshotRegistry;
            private readonly Calculator calculator;

            public CalculatorImplDataPropertyRegistry(
                DataPropertyRegistrySnapshot snapshotRegistry,
                Calculator calculator)
            {
                this.snapshotRegistry = snapshotRegistry;
                this.calculator = calculator;
            }

            public ICalculatorImpl Clone()
            {
                // The calculator delegate is shared between clones, and only the snapshot is
                // duplicated. The delegate must therefore not keep per-call state.
                return new CalculatorImplDataPropertyRegistry(snapshotRegistry.Clone(), calculator);
            }

            public Either<CxxViewResult, DataAdapterError> Calculate(DisposableCollection toDispose, ulong maxRowsRequested, CancellationToken token)
            {
                Either<CxxViewResult, DataAdapterError> result = null;
                // Read runs the calculator callback, and its return value is carried out through
                // the captured local. If Read never runs the callback, the result is null.
                snapshotRegistry.Read(prop =>
                        result = calculator(toDispose, maxRowsRequested, prop, token));
                return result;
            }

            public void Dispose()
            {
                snapshotRegistry.Dispose();
            }
        }

        /// <summary>
        /// Create a new instance that calculates using the provided <see cref="Calculator"/>. The input data used for this
        /// will be a snapshot of the <see cref="IDataPropertyRegistry"/>.
        /// </summary>
        /// <param name="dataPropertyRegistry"></param>
        /// <param name="calculator">the calculation</param>
        /// <returns>A new instance</returns>
        public static PreviewCalculator Create(
            IDataPropertyRegistry dataPropertyRegistry,
            Calculator calculator)
        {
            // The registry snapshot is taken here, on the calling thread, which must be the
            // application thread. Later Calculate calls only work on clones of it.
            return new PreviewCalculator(new CalculatorImplDataPropertyRegistry(
                DataPropertyRegistrySnapshot.Create(dataPropertyRegistry), calculator));
        }

        /// <summary>
        /// Calculate the result based on a clone of the snapshot. Call only from inside the calculator thread.
        /// <para/>
        /// The function will throw an exception if the PreviewCalculator is disposed, or if the thread is aborted.
        /// If the calculation involves calling backend functions, it is possible that the calculation completes
        /// before the exception or thread abort is processed.</summary>
        /// <param name="toDispose">All disposable results from the calculation should be added to this set
        /// before exiting. If an exception is thrown before exiting the <see cref="Calculate"/> method, the <paramref name="toDispose"/>
        /// parameter will not be disposed, so the call should atomically determine it won't need it and dispose it.</param>
        /// <param name="maxRowsRequested"></param>
        /// <param name="token">cancellation token in the backend thread.</param>
        /// <returns>The result</returns>
        /// <exception cref="OperationCanceledException">The object has been disposed.</exception>
        public Either<CxxViewResult, DataAdapterError> Calculate(DisposableCollection toDispose,
            ulong maxRowsRequested, CancellationToken token)
        {
            ICalculatorImpl safeCopy;
            lock (lockObject)
            {
                //It is important that the snapshot is cloned in this state, as the calculation might be run on any other thread and we cannot trust
                //the snapshot calculations done with the snapshot
                if (isDisposed)
                {
                    // A disposed calculator reports cancellation, not ObjectDisposedException, so
                    // callers can treat disposal like an ordinary cancelled preview.
                    throw new OperationCanceledException();
                }
                // Every call works on its own clone, so several calculations can run at once, and
                // none of them shares read state with the snapshot held here. Cloning inside the
                // lock makes sure the clone is never taken from a snapshot that Dispose is tearing
                // down at the same moment.
                safeCopy = impl.Clone();
            }

            // The clone is disposed when the calculation returns or throws. Results that must
            // outlive this call belong in toDispose, which this method never disposes.
            using (safeCopy)
            {
                //The calculate gets a cloned snapshot so in any case the snapshot is working on its own only.
                return safeCopy.Calculate(toDispose, maxRowsRequested, token);
            }
        }

        /// <summary>
        /// Disposes the snapshot
        /// </summary>
        public void Dispose()
        {
            // The flag and the dispose happen under the same lock that Calculate uses. So a clone
            // is either finished before the snapshot is released, or Calculate sees the flag and
            // throws.
            lock (lockObject)
            {
                // A second Dispose does nothing, so impl is released only once.
                if (!isDisposed)
                {
                    isDisposed = true;
                    impl.Dispose();
                }
            }
        }


        /// <summary>
        /// Represents the implementation hidden behind the public API
        /// </summary>
        protected interface ICalculatorImpl : IDisposable
        {
            /// <summary>
            /// Makes a clone of the calculator implementation based on a snapshot
            /// </summary>
            /// <returns>A clone of the implementation</returns>
            ICalculatorImpl Clone();

            /// <summary>
            /// Computes the value based on the snapshot
            /// </summary>
            /// <param name="toDispose"></param>
            /// <param name="maxRowsRequested"></param>
            /// <param name="token"></param>
            /// <returns>The calculated value</returns>
            Either<CxxViewResult, DataAdapterError> Calculate(
                DisposableCollection toDispose,
                ulong maxRowsRequested,
                CancellationToken token);
        }
    }

    /// <summary>
    /// This class is used to take snapshots of any core calculation and run calculations in a background thread. The generic type T should be inherited from DocumentNode.
    /// </summary>
    /// <typeparam name="T">A core data structure meant to be used with NodeSnapshot, such as DataPropertyRegistry</typeparam>
    /// <seealso cref="PreviewCalculator"/>
    /// <seealso cref="Snapshot{T}"/>
    internal class PreviewCalculator<T>: PreviewCalculator where T : DocumentNode
    {
        /// <summary>
        /// The main calculate method that is used to get data
        /// </summary>
        /// <param name="toDispose">The calculate result.</param>
        /// <param name="maxRowsRequested">The max number of rows requested.</param>
        /// <param name="documentNode">The document node requested.</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>If the calculation was successful to DataAdapterError if the process fails</returns>
        internal new delegate Either<CxxViewResult, DataAdapterError> Calculator(
            DisposableCollection toDispose,
            ulong maxRowsRequested,
            T documentNode,
            CancellationToken token);


        private PreviewCalculator(CalculatorImpl impl) : base(impl)
        {
        }


        private class CalculatorImpl : ICalculatorImpl
        {
            private readonly Snapshot<T> snapshot;
            private readonly Calculator calculator;

            public CalculatorImpl(
                Snapshot<T> snapshot,
                Calculator calculator)
            {
                this.snapshot = snapshot;
                this.calculator = calculator;
            }

            public ICalculatorImpl Clone()
            {
                // The delegate is shared between clones, and only the snapshot is duplicated. Each
                // clone owns its snapshot and releases it in Dispose.
                return new CalculatorImpl(snapshot.Clone(), calculator);
            }

            public Either<CxxViewResult, DataAdapterError> Calculate(DisposableCollection toDispose, ulong maxRowsRequested, CancellationToken token)
            {
                Either<CxxViewResult, DataAdapterError> result = null;
                // The callback result is captured in the local. If Read does not run the callback,
                // null is returned.
                snapshot.Read(prop =>
                        result = calculator(toDispose, maxRowsRequested, prop, token));
                return result;
            }

            public void Dispose()
            {
                snapshot.Dispose();
            }
        }

        /// <summary>
        /// Create a new instance that calculates using the provided <see cref="Calculator"/>. The input data used for this
        /// will be a snapshot of the <typeparamref name="T"/>.
        /// </summary>
        /// <param name="documentNode"></param>
        /// <param name="calculator">the calculation</param>
        /// <returns>A new instance</returns>
        public static PreviewCalculator<T> Create(T documentNode, Calculator calculator)
        {
            // The snapshot is taken here, on the calling thread. The base constructor requires
            // that thread to be the application thread and throws otherwise.
            return new PreviewCalculator<T>(new CalculatorImpl(Snapshot<T>.Create(documentNode), calculator));
        }
    }
}
