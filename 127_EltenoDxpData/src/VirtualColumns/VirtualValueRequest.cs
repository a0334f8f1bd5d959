/*
 * Represents one request for a single virtual value. It holds the row's input values, a handle to
 * the column, a result that starts as the null value of the column's data type, and read-only
 * DataColumnProperties. BeginGetValue calls PreProcessVirtualValueRequest, which sets a cache key
 * built from a hash of the inputs and pushes a completion handler. A worker then calls one of the
 * Set*Result methods. The handler stores that result as immutable or as temporarily unavailable,
 * then moves the state to Completed or Canceled.
 */
namespace Elteno.Dxp.Data.VirtualColumns {
	using System;
	using System.Collections.Generic;
	using Elteno.Dxp.Data.Collections;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Threading;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Diagnostics;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Represents one individual request for a virtual value.
	/// </summary>
	[ApiVersion("2.2.0")]
	public sealed class VirtualValueRequest: WorkItem, IDataPropertyContainer, IDataPropertiesAccessor{
		private DataValue resultValue;
		private readonly DocumentNodeHandle<VirtualColumn> virtualColumnHandle;
		private readonly DataValueTuple inputValues;
		private HashValue hashValue;
		private readonly DataColumnProperties properties;
		private RequestState state;
		private VirtualValueRequestCacheKey key;

		/// <summary>
		/// Set by every Set*Result method, and Complete(RequestState.Completed) refuses to run
		/// while it is false.
		/// </summary>
		bool hasResult;

		VirtualColumn VirtualColumn {
			get { return this.virtualColumnHandle.Node; }
		}

		/// <exclude/>
		internal VirtualValueRequest(VirtualColumn column, IEnumerable<DataValue> inputValues, WorkItemHandler<VirtualValueRequest> asynchCallBack) {
			CorePerformanceCounters.ThreadingFramework.IncrementVirtualValueRequests();
			this.state = RequestState.Unfinished;

			this.inputValues = new DataValueTuple(inputValues);
			PushResultHandler(asynchCallBack);
			this.virtualColumnHandle = new DocumentNodeHandle<VirtualColumn>(column);
			// The result starts as the null value of the column's data type. SetEmptyResult and
			// the transient methods therefore only null this existing typed value instead of
			// creating one.
			this.resultValue = DataValue.Create(column.Properties.DataType, column.Properties.DataType.DefaultValue);
			this.resultValue.SetNullValue();
			// Marked read-only at once. IDataPropertyContainer.SetProperty below also throws
			// NotSupportedException.
			this.properties = new DataColumnProperties(this);
			this.properties.SetReadOnly(true);
			this.hasResult = false;
		}

		/// <exclude/> 
		internal DataValue ResultValue {
			get {
				return this.resultValue;
			}
		}

		private void SetResultInternal(DataValue dataValue, bool isTransientError, TimeSpan validitySpan) {
			this.resultValue = dataValue;
			hasResult = true;
			// Once an immutable result exists, later calls only replace resultValue and hasResult,
			// and no new cache entry is built. The entry's size comes from DataType.SizeOf of the
			// valid value.
			if (!this.HasImmutableResult) {
				CacheableObject cached = CacheableObject.Create(dataValue, DataType.SizeOf(dataValue.ValidValue));
				// A non-transient result becomes the immutable result. A transient one is stored
				// as temporarily unavailable for validitySpan, such as
				// WorkerFactory.TransientErrorMaxAge.
				if (!isTransientError) {
					SetImmutableResult(cached);
				} else {
					SetServiceTemporarilyUnavailable(cached, validitySpan);
				}
			}
		}

		/// <summary>
		/// Store the result of the virtual value lookup.
		/// </summary>
		/// <remarks>A result set to a virtual value request is expected to have 
		/// <see cref="DataValue.HasValidValue"/> set to true</remarks>
		/// <param name="value">The value to set.</param>
		[ApiVersion("2.2.0")]
		public void SetValidResult(object value) {
			Robustness.ValidateArgumentNotNull("value", value);
			// Builds a new DataValue of the Properties data type instead of reusing the null value
			// created in the constructor. Null is rejected above, and SetEmptyResult covers that
			// case instead.
			this.resultValue = DataValue.Create(this.Properties.DataType, value);
			this.hasResult = true;
			SetResultInternal(this.resultValue, false, default(TimeSpan));
		}

		/// <summary>
		/// Store the error result of the virtual value lookup.
		/// </summary>
		/// <param name="message">The error message to set.</param>
		[ApiVersion("2.2.0")]
		[Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void SetErrorResult(string message) {
			Robustness.ValidateArgumentNotNullOrEmptyString("message", message);
			// The message is checked for null or empty but stored nowhere, so the effect equals
			// SetTransientEmptyResult.
			this.resultValue.SetNullValue();
			this.hasResult = true;
			SetResultInternal(this.resultValue, true, WorkerFactory.TransientErrorMaxAge);
		}

		/// <summary>
		/// Store the result of the virtual value lookup.
		/// Sets the result to the null value, and the request is subject to the transient error rules.
		/// </summary>
		[ApiVersion("5.0.0")]
		public void SetTransientEmptyResult() {
			this.resultValue.SetNullValue();
			this.hasResult = true;
			SetResultInternal(this.resultValue, true, WorkerFactory.TransientErrorMaxAge);
		}
		/// <summary>
		/// Store an empty result of the virtual value lookup.
		/// Sets the result to the null value, and clears any errors.
		/// </summary>
		[ApiVersion("2.2.0")]
		public void SetEmptyResult() {
			this.resultValue.SetNullValue();
			this.hasResult = true;
			// Passing false makes the null value the immutable result rather than one that can be
			// retried after TransientErrorMaxAge.
			SetResultInternal(this.resultValue, false, default(TimeSpan));
		}

		internal override void SetImmutableResultCore(object result) {
			base.SetImmutableResultCore(result);
			// The cast expects a CacheableObject wrapping a DataValue, as SetResultInternal
			// builds. Any other object throws InvalidCastException after the base call has already
			// stored it.
			this.resultValue = (DataValue) ((CacheableObject) result).WrappedObject;
		}

		internal VirtualValueRequestCacheKey VirtualValueRequestKey {
			get { return this.key; }
			set { this.key = value; }
		}

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal HashValue HashValue {
			get {
				// The hash is computed on first use and kept, and InputCacheKey reads it during
				// PreProcessVirtualValueRequest.
				if (this.hashValue == null) {
					this.hashValue = CreateHashValue();
				}
				return this.hashValue;
			}
		}

		private HashValue CreateHashValue() {
			// The cache key consists of three parts:
			//	1. Virtual column identifier - this is creted in the request handler
			//  2. Property state (currently just the external id, columns use this to
			//     differentiate from the one external id producers)
			//  3. Inputvalues - written here
			
			HashValueBuilder builder = HashValueBuilder.CreateHashValueBuilder();
			// The input count goes in first, then the external id, then a validity flag and the
			// value for each input. For example, two valid inputs "a" and 5 add 2, the external
			// id, true, "a", true and 5 in that order.
			builder.Add(InputValues.Count);
			builder.Add(this.properties.ExternalId);
			foreach (DataValue item in InputValues) {
				builder.Add(item.HasValidValue);
				object o = item.ValidValue;
				// A null ValidValue adds only its validity flag. A value of any type not listed
				// throws NotSupportedException, so hashing fails for that request.
				if (o != null) {
					if (o is string) {
						builder.Add((string)o);
					} else if (o is Int32) {
						builder.Add((Int32)o);
					} else if (o is Double) {
						builder.Add((Double)o);
					} else if (o is DateTime) {
						builder.Add((DateTime)o);
					} else if (o is BinaryLargeObject) {
						builder.Add((BinaryLargeObject) o);
					} else if (o is Decimal) {
						builder.Add((Decimal)o);
					} else if (o is Single) {
						builder.Add((Single)o);
					} else if (o is Int64) {
						builder.Add((Int64)o);
					} else if (o is TimeSpan) {
						builder.Add((TimeSpan)o);
					} else if (o is Boolean) {
						builder.Add((Boolean) o);
					} else {
						throw ExceptionHelper.NotSupported("{0} is not a supported data type implementation type.", o.GetType().FullName);
					}
				}
			}
			return builder.Build();
		}

		/// <summary>
		/// Gets the input values that the virtual column has in the current row.
		/// </summary>
		public DataValueTuple InputValues {
			[ApiVersion("2.2.0")]
			get {
				return this.inputValues;
			}
		}

		internal void Complete(RequestState state) {
			if (state == RequestState.Completed) {
				// Only the Completed state requires a stored result, so Canceled can be set
				// without one.
				Robustness.Validate(this.hasResult, "SetValidResult, SetEmptyResult or SetErrorResult must be called for VirtualValueRequest before completing it.");
			}
			this.state = state;
		}

		/// <summary>
		/// Gets the virtual column properties. 
		/// </summary>
		[ApiVersion("2.2.0")]
		public DataColumnProperties Properties {
			[ApiVersion("2.2.0")]
			get {
				return this.properties;
			}
		}

		/// <exclude/>
		internal RequestState State {
			get {
				return this.state;
			}
		}


		void IDataPropertyContainer.SetProperty(string name, object value) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// These overloads ignore the registry and forward to the name-only members below.
		/// </summary>
		IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry) {
			return ((IDataPropertiesAccessor)this).PropertyNames;
		}

		object IDataPropertiesAccessor.GetProperty(IDataPropertyRegistry propertyRegistry, string name) {
			return ((IDataPropertiesAccessor)this).GetProperty(name);
		}

		bool IDataPropertiesAccessor.PropertyExists(IDataPropertyRegistry propertyRegistry, string name) {
			return ((IDataPropertiesAccessor)this).PropertyExists(name);
		}

		bool IDataPropertiesAccessor.HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name) {
			return ((IDataPropertiesAccessor)this).HasPropertyValue(name);
		}

		object IDataPropertiesAccessor.GetProperty(string name) {
			// With no WorkDispatcher the column properties are read directly. Otherwise the read
			// runs inside ReadModel through the VirtualColumn handle, and the value captured by
			// the lambda is returned right after, so ReadModel must have run it by then. The three
			// members below follow the same pattern.
			if (this.WorkDispatcher == null) {
				return this.VirtualColumn.Properties.GetProperty(name);
			}
			object result = null;
			ReadModel<VirtualColumn>(col => result = this.VirtualColumn.Properties.GetProperty(name));
			return result;
		}

		IEnumerable<string> IDataPropertiesAccessor.PropertyNames {
			get {
				if (this.WorkDispatcher == null) {
					return this.VirtualColumn.Properties.PropertyNames;
				}
				IEnumerable<string> propertyNames = null;
				ReadModel<VirtualColumn>(col => propertyNames = this.VirtualColumn.Properties.PropertyNames);
				return propertyNames;
			}
		}

		bool IDataPropertiesAccessor.PropertyExists(string name) {
			if (this.WorkDispatcher == null) {
				return this.VirtualColumn.Properties.PropertyExists(name);
			}
			bool result = false;
			ReadModel<VirtualColumn>(col => result = this.VirtualColumn.Properties.PropertyExists(name));
			return result;
		}

		bool IDataPropertiesAccessor.HasPropertyValue(string name) {
			if (this.WorkDispatcher == null) {
				return this.VirtualColumn.Properties.HasPropertyValue(name);
			}
			bool result = false;
			ReadModel<VirtualColumn>(col => result = this.VirtualColumn.Properties.HasPropertyValue(name));
			return result;
		}

		internal void PreProcessVirtualValueRequest(VirtualColumnProducer virtualColumnProducer) {
			// If the producer's ModelCacheKey is IgnoreCacheKey, the key is the input hash alone.
			// Otherwise the input key and the model key are combined, in that order, in a
			// MultipleCacheKey.
			VirtualValueRequestCacheKey requestKey = virtualColumnProducer.ModelCacheKey;
			VirtualValueRequestCacheKey resultKey;

			if (requestKey.Equals(VirtualValueRequestCacheKey.IgnoreCacheKey)) {
				resultKey = new InputCacheKey(this);
			} else {
				resultKey = new MultipleCacheKey(new InputCacheKey(this), requestKey);
			}
			VirtualValueRequestKey = resultKey;

			// Records the thread that queues the request, so the handler can tell whether it runs
			// on a different thread.
			int thisThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
			PushResultHandler(
				delegate(VirtualValueRequest vvr) {
					try {
						// Stores the current result again using the WorkItem's own unavailable
						// flag and retry delay. SetResultInternal skips caching if an immutable
						// result already exists.
						vvr.SetResultInternal(vvr.ResultValue, vvr.ServiceWasTemporarilyUnavailable, vvr.DelayTimeBeforeRetry);
						// On another thread, a canceled request ends Canceled and any other ends
						// Completed, while on the queuing thread it always ends Completed.
						// ReturnItem runs in every case through finally.
						if (System.Threading.Thread.CurrentThread.ManagedThreadId != thisThread) {
							if (vvr.IsCanceled) {
								CompleteCanceled (vvr);
								return;
							}
							CompleteAsynchronously(vvr);
							return;
						}
						// Throws if no Set*Result method was called, though ReturnItem still runs
						// through finally.
						vvr.Complete(RequestState.Completed);
					} finally {
						vvr.ReturnItem();
					}

				});
		}

		/// <summary>
		/// Both helpers check that the request and its ResultValue are not null before setting the
		/// final state through CompleteAsync.
		/// </summary>
		private static void CompleteAsynchronously(VirtualValueRequest request) {
			Robustness.ValidateArgumentNotNull("request", request);
			Robustness.ValidateArgumentNotNull("request.ResultValue", request.ResultValue);
			CompleteAsync(request, RequestState.Completed);
		}

		private static void CompleteCanceled(VirtualValueRequest request) {
			Robustness.ValidateArgumentNotNull("request", request);
			Robustness.ValidateArgumentNotNull("request.ResultValue", request.ResultValue);
			CompleteAsync(request, RequestState.Canceled);
		}

		private static void CompleteAsync(VirtualValueRequest request, RequestState completedState) {
			request.Complete(completedState);
		}

	}
}
