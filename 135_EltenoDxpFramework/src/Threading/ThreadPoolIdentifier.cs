using Elteno.Dxp.Shared;
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Threading
{
	/// <summary>
	/// 	<para>
	/// 		This API supports the infrastructure and is not intended to be used directly from your code.
	/// 	</para>
	/// </summary>
	internal abstract class ThreadPoolIdentifier
	{
		/// <summary>
		/// Gets the full name of the thread pool identifier.
		/// </summary>
		/// <returns>the name of the thread pool identifier.</returns>
		[DoNotUseOutsideAssembly]
		internal string GetFullName()
		{
			// Identity is the runtime type name, so every instance of the same subclass is the
			// same pool.
			return GetType().FullName;
		}

		/// <summary>
		/// Do not call this method. It is exposed for macros use only.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void DestroyWorker()
		{
			DestroyWorkerCore();
		}

		/// <summary>
		/// Do not call this method. It is exposed for macros use only.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal virtual void DestroyWorkerCore()
		{
		}

		#region Methods that are exposed for use of WorkDispatcher

		/// <summary>
		/// Do not call this method. It is exposed for macros use only.
		/// </summary>
		/// <param name="typelessWorker"></param>
		[DoNotUseOutsideAssembly]
		internal void InitWorker(JobSinkHelper.TypelessWorker typelessWorker)
		{
			InitWorkerCore(typelessWorker);
		}

		/// <summary>
		/// Do not call this method. It is exposed for macros use only.
		/// </summary>
		/// <param name="typelessWorker"></param>
		[DoNotUseOutsideAssembly]
		internal virtual void InitWorkerCore(JobSinkHelper.TypelessWorker typelessWorker)
		{
		}

		#endregion

		#region Object overrides

		/// <summary>
		/// Tests the equality between two object instances.
		/// </summary>
		/// <param name="obj">The object to compare.</param>
		/// <returns>Whether the two objects are equal.</returns>
		public sealed override bool Equals(object obj)
		{
			Robustness.ValidateArgumentNotNull("obj", obj);
			// Equality compares type names ordinally, so two separately created instances of one
			// identifier type are equal; a null argument throws rather than returning false.
			return GetFullName().EqualsOrdinal(obj.GetType().FullName);
		}

		/// <summary>
		/// Computes a hash code for the current thread pool identifier.
		/// </summary>
		/// <returns>A hash code for the current thread pool identifier.</returns>
		public sealed override int GetHashCode()
		{
			// Hash code uses the same ordinal full name as Equals, keeping instances usable as
			// dictionary keys.
			return GetFullName().GetHashCodeOrdinal();
		}

		/// <summary>
		/// Gets a string representation of the object instance.
		/// </summary>
		/// <returns>A string that represents the object instance.</returns>
		public sealed override string ToString()
		{
			return GetFullName();
		}

		#endregion
	}

	/// <summary>
	/// 	<para>
	/// 		This API supports the infrastructure and is not intended to be used directly from your code.
	/// 		This is a marker class that serve only to identify thread pools.
	/// 	</para>
	/// </summary>
	internal abstract class ThreadPoolIdentifiers
	{
		/// <summary>
		/// Creates an instance of ThreadPoolIdentifiers.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "We are throwing at the end of the constructor, so this virtual method call is harmless.")]
		protected ThreadPoolIdentifiers()
		{
			// Always throws, so subclasses can never be created; the class serves only as a holder
			// for static identifiers.
			throw ExceptionHelper.InvalidOperation("This class should never be instantiated.");
		}

		/// <summary>
		/// Gets the low priority thread pool identifier.
		/// </summary>
		public static ThreadPoolIdentifier LowPriority
		{
			// Each access returns a new instance; compare with Equals rather than by reference.
			get { return new LowPriorityThreadPoolIdentifier(); }
		}

        public static ThreadPoolIdentifier RenderingThread
        {
            get { return new RenderingThreadIdentifier(); }
        }

        public static ThreadPoolIdentifier DataThreads
        {
            get { return new DataThreadsIdentifier(); }
        }

        /// <summary>
        /// Returns an identifier equal to RenderingThread, since both are the same type.
        /// </summary>
        public static ThreadPoolIdentifier RenderingThreadEquivalent()
		{
			return new RenderingThreadIdentifier();
		}



		private class RenderingThreadIdentifier : ThreadPoolIdentifier
		{
		}

		private sealed class LowPriorityThreadPoolIdentifier : ThreadPoolIdentifier
		{
		}

        private class DataThreadsIdentifier : ThreadPoolIdentifier
        {
        }
    }
}
