using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using log4net;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access.Libraries {

	/// <summary>Base class to inherit from when implementing a custom data library type supporting deserialization from previously-serialized state. It has some common functionality required to support serialization.</summary>
	[DataAccessApi]
	[ImmutableObject(true)]
	public abstract class AdapterLibraryFactory {
		private static readonly ILog Logger = LogManager.GetLogger(typeof(AdapterLibraryFactory));

		/// <summary>Gets a unique identifier representing this library factory. This is used for serialization purposes.</summary>
		public abstract AdapterLibraryTypeIdentifier TypeId { get; }

		/// <summary>Tries to create a new data library based on the persisted state, namely the passed attributes. Implementors need to indicate failure by returning false rather than throwing an exception - if an exception is thrown it will be logged and conveyed in the same manner as if this method had indicated failure.</summary>
		/// <param name="context">The context of the operation.</param>
		/// <param name="attributes">The persisted attributes.</param>
		/// <param name="library">The newly created library.</param>
		public bool TryCreate(IAdapterLibraryFactoryContext context, ReadOnlyAttributes attributes, out AdapterLibrary library) {
			// An exception from TryCreateCore is turned into a false result, so callers only have
			// to check the returned value.
			try {
				return TryCreateCore(context, attributes, out library);
			} catch (System.Exception e) {
				// The attribute dump is built only when error logging is on, which avoids the
				// string work otherwise.
				if (Logger.IsErrorEnabled) {
					// Attribute values go into the log as they are. A null attributes argument
					// would throw here, inside the catch block.
					string sattr = string.Join("\r\n", attributes.Select(a => a.Key + ": " + a.Value));
					Logger.Error($"An exception occurred when attempting to create '{TypeId}' library. Attributes:\r\n{sattr}.", e);
				}
				// The out value is reset because TryCreateCore may have assigned it before it
				// threw.
				library = null;
				return false;
			}
		}

		/// <summary>Creates zero or more default data library instances.</summary>
		/// <param name="context">The context of the operation.</param>
		public IEnumerable<AdapterLibrary> CreateDefault(IAdapterLibraryFactoryContext context) {
			// The exception guard in TryCreate does not apply here, so failures in
			// CreateDefaultCore reach the caller.
			return CreateDefaultCore(context);
		}

		/// <summary>An implementation-defined core method of <see cref="TryCreate"/>.</summary>
		/// <param name="context">The context of the operation.</param>
		/// <param name="attributes">The persisted attributes.</param>
		/// <param name="library">The newly created library.</param>
		protected virtual bool TryCreateCore(IAdapterLibraryFactoryContext context, ReadOnlyAttributes attributes, out AdapterLibrary library) {
			// By default no persisted state is recognized, so a factory that does not override
			// this always fails.
			library = null;
			return false;
		}

		/// <summary>An implementation-defined core method of <see cref="CreateDefault"/>.</summary>
		/// <param name="context">The context of the operation.</param>
		protected virtual IEnumerable<AdapterLibrary> CreateDefaultCore(IAdapterLibraryFactoryContext context) {
			yield break;
		}
	}
}
