/*
 * Declares a handler signature taking a sender and CompositeRowUpdatingEventArgs.
 */
namespace Composite.Data.CompositeClient;
public delegate void CompositeRowUpdatingEventHandler(
    object sender, CompositeRowUpdatingEventArgs e);
