using System;
using System.ComponentModel;

using DraraNor.SB;

namespace DraraNor.LiveView.API {
    /// <summary>
    /// Observable extension to DraraNor tuples.
    /// </summary>
    /// <remarks>
    /// For use in conjunction with <see cref="ObservableQueryResult"/>.
    /// </remarks>
    public interface IObservableTuple : INotifyPropertyChanged, ICustomTypeDescriptor, ICloneable, IEquatable<IObservableTuple> {
        /// <summary>
        /// Identifier of the row in the query result. Use it to match updates to earlier values.
        /// </summary>
        long GetTupleID();

        /// <summary>
        /// Returns the underlying DraraNor tuple holding the current values.
        /// </summary>
        DraraNor.SB.Tuple GetTuple();

        /// <summary>
        /// Returns the values held before the most recent update.
        /// </summary>
        IObservableTuple GetPreviousValues();
    }
}
