namespace Elteno.Dxp.Data.Persistence
{
	using Elteno.Dxp.Internal.Diagnostics;
	using System;
	using System.Threading;
	using log4net;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Data.Exceptions;
	using Elteno.Dxp.Data.Producers;

	/// <summary>
	/// The class DataItem, is an internal class, that provides methods and fields relying in managing the data within a document.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataItem : IDisposable
	{
		/// <summary>
		/// The log
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(DataItem));
		private readonly string resultKey;
		private readonly ColumnProducerContext context;
		private ProducerResult producerResult;
		private Exception updateDataConnectionException;
		private int refCount;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataItem"/> class.
		/// </summary>
		/// <param name="context">The context.</param>
		public DataItem(ColumnProducerContext context)
		{
			// A new GUID per instance, so two items built from the same context still have
			// different keys.
			resultKey = Guid.NewGuid().ToString();
			this.context = context;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataItem"/> class.
		/// </summary>
		/// <param name="producerResult">The producer result.</param>
		/// <param name="context">The context.</param>
		public DataItem(ProducerResult producerResult, ColumnProducerContext context) : this(context)
		{
			this.producerResult = producerResult;
		}

		/// <summary>
		/// Gets the reference count.
		/// </summary>
		/// <value>The reference count.</value>
		public int ReferenceCount
		{
			// Comparing with 0 and swapping in 0 leaves the count unchanged and returns a value
			// read atomically across threads.
			get { return Interlocked.CompareExchange(ref refCount, 0, 0); }
		}

		/// <summary>
		/// Gets the producer result.
		/// </summary>
		/// <value>The producer result.</value>
		public ProducerResult ProducerResult
		{
			get { return producerResult; }
		}

		/// <summary>
		/// Gets the result key.
		/// </summary>
		/// <value>The result key.</value>
		public string ResultKey
		{
			get { return resultKey; }
		}

		/// <summary>
		/// Gets the context.
		/// </summary>
		/// <value>The context.</value>
		public ColumnProducerContext Context
		{
			get { return context; }
		}

		/// <summary>
		/// Adds the reference.
		/// </summary>
		/// <param name="referenceReason">The reference reason.</param>
		/// <returns></returns>
		public int AddReference(ReferenceReason referenceReason)
		{
			if(TraceLogger.IsTraceEnabled(log))
				TraceLogger.TraceFormat(log, "Adding reference {0}.", referenceReason);

			// Returns the count after the increment, so the first reference returns 1.
			return Interlocked.Increment(ref refCount);
		}

		/// <summary>
		/// Removes the reference.
		/// </summary>
		/// <param name="referenceReason">The reference reason.</param>
		/// <returns></returns>
		public int RemoveReference(ReferenceReason referenceReason)
		{
			if(TraceLogger.IsTraceEnabled(log))
				TraceLogger.TraceFormat(log, "Removing reference {0}.", referenceReason);

			// Returns the count after the decrement; nothing here stops it from going below zero
			// or disposes the item when it reaches zero.
			return Interlocked.Decrement(ref refCount);
		}

		#region IDisposable Members

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// Setting the field to null makes a second Dispose call do nothing, and later updates
			// will load a fresh result.
			if (producerResult != null)
			{
				producerResult.Dispose();
				producerResult = null;
			}
		}

		#endregion

		/// <summary>
		/// Converts this instance to a <see cref="System.String" />.
		/// </summary>
		/// <returns>A String value containing a describing of this instance.</returns>
		public override string ToString()
		{
			System.Text.StringBuilder s = new System.Text.StringBuilder();
			s.Append("DataItem[");
			if (ProducerResult != null)
			{
				s.Append("columnCount=");
				s.Append(ProducerResult.Columns.Count);
				if (ProducerResult.Columns.Count > 0)
				{
					// The row count is taken from the first column, which assumes all columns have
					// the same length.
					int rowCount = ProducerResult.Columns[0].RowValues.Count;
					s.Append(", rowCount=");
					s.Append(rowCount);
				}
			}
			else
			{
				s.Append("columns=null");
			}
			s.Append(']');

			return s.ToString();
		}

		[DoNotUseOutsideAssembly]
		internal void Update(DataColumnProducer producer)
		{
			ApplicationThread thread = producer.Context.GetService<ApplicationThread>();
			if(((Node)producer).NodeInternals.NodeState.IsSnapshot || thread.IsCurrentThreadApplicationThread)
			{
				PerformUpdate(producer);
			}
			else
			{
				try
				{
					thread.Invoke(new ApplicationInvocation(delegate { PerformUpdate(producer); }));
				}
				catch (System.Reflection.TargetInvocationException ex)
				{
					throw new DataException("Failed to update item.", ex.InnerException);
				}
			}
		}

		internal int Update(SourceColumnProducer producer, DataSourceConnection connection)
		{
			ApplicationThread thread = producer.Context.GetService<ApplicationThread>();
			int rowCount = -1;
			// Snapshot nodes and calls already on the application thread load inline; any other
			// thread marshals the load onto the application thread.
			if (((Node)producer).NodeInternals.NodeState.IsSnapshot || thread.IsCurrentThreadApplicationThread)
			{
				rowCount = PerformUpdate(producer, connection);
			}
			else
			{
				try
				{
					// rowCount is assigned inside the delegate, so the value returned is the one
					// produced on the application thread.
					thread.Invoke(new ApplicationInvocation(delegate { rowCount = PerformUpdate(producer, connection); }));
				}
				catch (System.Reflection.TargetInvocationException ex)
				{
					// Invoke wraps the load's failure in a TargetInvocationException, and this
					// unwraps it so the caller's DataException carries the real cause.
					throw new DataException("Failed to update item.", ex.InnerException);
				}
			}

			return rowCount;
		}

		private void PerformUpdate(DataColumnProducer producer)
		{
			// The lock plus the null check make concurrent updates load the result only once; the
			// first caller to finish wins.
			lock(this)
			{
				if (ProducerResult != null)
					return;

				producerResult = producer.GetColumnsAndProperties();
			}
		}

		private int PerformUpdate(SourceColumnProducer producer, DataSourceConnection connection)
		{
			lock (this)
			{
				// A result already loaded is reused without touching the connection, and its row
				// count comes from the first column, or 0 when there are no columns.
				if (ProducerResult != null)
				{
					return producerResult.Columns.Count == 0 ? 0 : producerResult.Columns[0].RowCount;
				}

				// A failed connection load is never retried; each later call throws a new
				// DataException wrapping the exception that was stored first.
				if(updateDataConnectionException != null)
					throw new DataException("Failed to update item.", updateDataConnectionException);

				try
				{
					// Any failure here is cached below, so this load runs at most once per
					// instance and every later caller gets the first error.
					producerResult = producer.GetColumnsAndProperties(connection);
					return producerResult.Columns.Count == 0 ? 0 : producerResult.Columns[0].RowCount;
				}
				catch(Exception exception)
				{
					// Since the underlying item (i.e. this instance of DataItem) is cached, we store any exception
					// so that the caller doesn't just see an InvalidOperationException due to the disposed data connection.
					updateDataConnectionException = exception;
					throw;
				}
			}
		}
	}
}
