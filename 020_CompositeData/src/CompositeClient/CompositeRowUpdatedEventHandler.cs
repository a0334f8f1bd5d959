/*
 * Declares a handler signature taking a sender and CompositeRowUpdatedEventArgs.
 */
namespace Composite.Data.CompositeClient;
public delegate void CompositeRowUpdatedEventHandler(
    object sender, CompositeRowUpdatedEventArgs e);
