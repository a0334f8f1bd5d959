using System.Runtime.CompilerServices;

// The tests drive the wire encoder and decoder, which are internal, directly.
[assembly: InternalsVisibleTo("Composite.Data.Tests")]
