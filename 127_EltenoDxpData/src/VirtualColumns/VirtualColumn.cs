/*
 * A computed column kept in the document model. Its name, data type, external id and other column
 * properties live in one undoable dictionary, and the data property registry supplies defaults for
 * unset keys. Values come from the enclosing VirtualColumnProducer, which gathers the input values
 * for a row; a VirtualValueProducer then computes the result asynchronously. GetValue wraps that
 * in a blocking call. Update copies propagated properties from a source column and records which
 * inputs feed this column.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Linq;

namespace Elteno.Dxp.Data.VirtualColumns {
	/// <summary>
	/// Represents a column computed based on other columns. 
	/// </summary>
	[PersistenceVersion(4, 20), Serializable, ApiVersion("2.2.0")]
	public sealed class VirtualColumn : DocumentNode, IDataPropertyContainer, IDataPropertiesAccessor, IRowValueProvider {
		/// <summary>
		/// Holds every explicitly set column property, including "Name", "DataType" and
		/// "ExternalId". A key that is absent falls back to the registry default.
		/// </summary>
		readonly UndoableDictionary<string, object> assignedProperties;
		/// <summary>
		/// Set by Update and read through InputIdentifier. It starts as the default value until the
		/// first Update.
		/// </summary>
		readonly UndoableProperty<VirtualColumnInputIdentifier> inputIdentifier;
		/// <summary>
		/// Not serialized, so the deserialization constructor rebuilds it around this instance.
		/// </summary>
		[NonSerialized]
		private readonly DataColumnProperties dataColumnProperties;
		#region Property names

		/// <summary>
		/// The names of the properties associated with this type.
		/// </summary>
		[ApiVersion("2.2.0")]
		public abstract new class PropertyNames : DocumentNode.PropertyNames {
			/// <summary>
			/// Column properties
			/// </summary>
			internal static readonly PropertyName Properties = CreatePropertyName("Properties");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			public static readonly PropertyName Id = CreatePropertyName("Id");
			public static readonly PropertyName InputIdentifier = CreatePropertyName("InputIdentifier");
		}
		#endregion

		[DoNotUseOutsideAssembly()]
		internal VirtualColumn(string name) {
			dataColumnProperties = new DataColumnProperties(this);
			CreateProperty(PropertyNames.Properties, out assignedProperties);
			assignedProperties["Name"] = name;
			CreateReadOnlyProperty(PrivatePropertyNames.Id, Guid.NewGuid(), out id);
			CreateProperty(PrivatePropertyNames.InputIdentifier, out inputIdentifier, default(VirtualColumnInputIdentifier));
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		public string Name {
			[ApiVersion("2.2.0")]
			get { return (string)assignedProperties["Name"]; }
			[ApiVersion("2.2.0")]
			set {
				// Checks run in this order: validity, then uniqueness. A column must be attached
				// under a VirtualColumnProducer for the second check.
				if (!NameString.IsValidName(value)) {
					throw ExceptionHelper.Argument("{0} is not a valid column name", value);
				}
				VirtualColumnProducer producer = Context.GetAncestor<VirtualColumnProducer>();
				// Comparison ignores case, so renaming to "sales" throws when another column is
				// already named "Sales".
				var otherNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				otherNames.AddRange(producer.ColumnNames);
				// This column's own current name is left out, so re-assigning its existing name
				// only throws if producer.ColumnNames contains it.
				foreach (var c in producer.Columns) {
					if (!c.Equals(this))
						otherNames.Add(c.Name);
				}
				if (otherNames.Contains(value)) {
					throw ExceptionHelper.Argument("The name '{0}' is not unique.", value);
				}
				assignedProperties["Name"] = value;
			}
		}

		/// <summary>
		/// Kept outside the property dictionary and written as a read-only property, so it survives
		/// serialization unchanged.
		/// </summary>
		private readonly Guid id;
		internal Guid Id { get { return id; } }

		/// <summary>
		/// Gets the <see cref="DataType"/> of the column.
		/// </summary>
		public DataType DataType {
			[ApiVersion("2.2.0")]
			get { return (DataType)assignedProperties["DataType"]; }
		}

		/// <summary>
		/// Gets a string representation of the <see cref="DataType"/> of the column.
		/// </summary>
		public string ContentType {
			[ApiVersion("2.2.0")]
			get { return (string)((IDataPropertiesAccessor)this).GetProperty("ContentType"); }
		}

		/// <summary>
		/// Gets the external ID of the column.
		/// </summary>
		public string ExternalId {
			[ApiVersion("2.2.0")]
			get { return (string)assignedProperties["ExternalId"]; }
		}

		/// <summary>
		/// Gets the properties of the column.
		/// </summary>
		public DataColumnProperties Properties {
			[ApiVersion("2.2.0")]
			get { return dataColumnProperties; }
		}

		internal VirtualColumnInputIdentifier InputIdentifier {
			get {
				return this.inputIdentifier.Value;
			}
		}

		internal VirtualColumnProducer Producer { get { return Context.GetAncestor<VirtualColumnProducer>(); } }

		/// <summary>
		/// Only registry column properties that are propagated, plus DataType and ExternalId, are
		/// copied. A property with no value in the source is left as it is here and is not cleared.
		/// Each copy goes through SetProperty, so registry validation applies.
		/// </summary>
		internal void Update(DataColumnProperties properties, VirtualColumnInputIdentifier inputIdentifier) {
			foreach (var dataProperty in PropertyRegistry.GetProperties(DataPropertyClass.Column)) {
				var n = dataProperty.Name;
				if (dataProperty.IsPropagated || n.Equals("DataType") || n.Equals("ExternalId")) {
					if (properties.HasPropertyValue(n)) {
						((IDataPropertyContainer)this).SetProperty(n, properties.GetProperty(n));
					}
				}
			}
			// Assigned after the properties.
			this.inputIdentifier.Value = inputIdentifier;
		}

		/// <summary>
		/// The producer collects this row's input values. The callback fires when the
		/// VirtualValueProducer has a result. The caller owns the returned request.
		/// </summary>
		internal VirtualValueRequest BeginGetValue(int dataRowIndex, WorkItemHandler<VirtualValueRequest> asynchValueAvailable, VirtualValueProducer virtualValueProducer) {
			var request = new VirtualValueRequest(this, Producer.GetInputValues(this, dataRowIndex), asynchValueAvailable);
			virtualValueProducer.BeginGetValue(request);
			return request;
		}

		/// <summary>
		/// Same as the row-index overload, but the input values are given directly instead of being
		/// read from the producer.
		/// </summary>
		internal VirtualValueRequest BeginGetValue(IEnumerable<DataValue> values, WorkItemHandler<VirtualValueRequest> asynchValueAvailable, VirtualValueProducer virtualValueProducer) {
			var request = new VirtualValueRequest(this, values, asynchValueAvailable);
			virtualValueProducer.BeginGetValue(request);
			return request;
		}

		/// <summary>
		/// A blocking wrapper over BeginGetValue, built on a monitor wait on a private lock object.
		/// </summary>
		internal DataValue GetValue(int dataRowIndex) {
			bool waiting = true;
			object waitingLock = new object();
			DataValue value = null;

			// We create a new value producer here since the current thread for example could be a value producer thread
			// and create a deadlock if we didn't create a new thread here.
			using (var virtualValueProducer = VirtualValueProducer.Create(null, Producer, 1, 1)) {
				// Under the lock, the waiting flag covers a callback that fires before the wait
				// loop starts: the loop then never waits. Only the first callback's result is
				// stored.
				var req = BeginGetValue(dataRowIndex, req1 => {
					lock (waitingLock) {
						if (waiting) {
							waiting = false;
							value = req1.ResultValue;
							System.Threading.Monitor.PulseAll(waitingLock);
						}
					}
				}, virtualValueProducer);
				// Wait runs inside a loop on the flag, so a wake-up with the flag still set waits
				// again.
				lock (waitingLock) {
					while (waiting) {
						System.Threading.Monitor.Wait(waitingLock);
					}
				}
				// The request is handed back only after its result has been copied out. The using
				// block then disposes the dedicated producer.
				req.ReturnItem();
			}
			return value;
		}

		/// <summary>
		/// Reads the same three properties that GetObjectData writes: the dictionary, the Id and
		/// the input identifier.
		/// </summary>
		private VirtualColumn(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			dataColumnProperties = new DataColumnProperties(this);
			DeserializeProperty(info, context, PropertyNames.Properties, out assignedProperties);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, out id);
			DeserializeProperty(info, context, PrivatePropertyNames.InputIdentifier, out inputIdentifier);
		}

		/// <summary>
		/// Resolved from the document context on every use, so property access throws
		/// InvalidOperationException when the column is not attached to a document with a
		/// DataManager.
		/// </summary>
		private DataPropertyRegistry PropertyRegistry {
			get {
				var documentDataSource = Context.GetService<DataManager>();
				if (documentDataSource == null)
					throw new InvalidOperationException("Could not find the DataManager. This VirtualColumn is not properly attached to the document");
				return documentDataSource.Properties;
			}
		}

		#region Serialization

		/// <summary>
		/// Gets the object data for serialization.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			SerializeProperty(info, context, assignedProperties);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, id);
			SerializeProperty(info, context, inputIdentifier);
		}

		#endregion

		#region IDataPropertyContainer Members

		/// <summary>
		/// Passing null removes an existing key, so the registry default shows again. Null for a
		/// key not yet set is rejected by the not-null check.
		/// </summary>
		void IDataPropertyContainer.SetProperty(string name, object value) {
			PropertyRegistry.ValidateSetProperty(DataPropertyClass.Column, name, value);
			if (assignedProperties.ContainsKey(name)) {
				if (value == null) {
					assignedProperties.Remove(name);
				} else {
					assignedProperties[name] = value;
				}
			} else {
				Robustness.ValidateArgumentNotNullAfterContractBlock("value", value);
				assignedProperties.Add(name, value);
			}
		}

		#endregion


		#region IDataPropertiesAccessor Members

		IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry) {
			return ((IDataPropertiesAccessor)this).PropertyNames;
		}

		object IDataPropertiesAccessor.GetProperty(Data.DataProperties.IDataPropertyRegistry propertyRegistry, string name) {
			return ((IDataPropertiesAccessor)this).GetProperty(name);
		}

		bool IDataPropertiesAccessor.PropertyExists(IDataPropertyRegistry propertyRegistry, string name) {
			return ((IDataPropertiesAccessor)this).PropertyExists(name);
		}
		bool IDataPropertiesAccessor.HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name) {
			return ((IDataPropertiesAccessor)this).HasPropertyValue(name);
		}

		/// <summary>
		/// Lookup order: the assigned value first, then the registry's value for that column
		/// property, otherwise null.
		/// </summary>
		object IDataPropertiesAccessor.GetProperty(string name) {
			object value;
			if (assignedProperties.TryGetValue(name, out value)) {
				return value;
			} else if (PropertyRegistry.ContainsProperty(DataPropertyClass.Column, name)) {
				DataProperty property = PropertyRegistry.GetProperty(DataPropertyClass.Column, name);
				if (property != null) {
					return property.Value;
				}
			}
			return null;
		}

		IEnumerable<string> IDataPropertiesAccessor.PropertyNames {
			// Lists only registry names. A key set in the dictionary but missing from the registry
			// is not listed, although PropertyExists reports it.
			get {
				foreach (DataProperty p in PropertyRegistry.GetProperties(DataPropertyClass.Column))
					yield return p.Name;
			}
		}

		bool IDataPropertiesAccessor.PropertyExists(string name) {
			return assignedProperties.ContainsKey(name) || PropertyRegistry.ContainsProperty(DataPropertyClass.Column, name);
		}

		/// <summary>
		/// True for a non-null assigned value, or when the registry holds a non-null value for the
		/// name.
		/// </summary>
		bool IDataPropertiesAccessor.HasPropertyValue(string name) {
			object val;
			if (assignedProperties.TryGetValue(name, out val) && val != null)
				return true;

			if (PropertyRegistry.ContainsProperty(DataPropertyClass.Column, name)) {
				DataProperty property = PropertyRegistry.GetProperty(DataPropertyClass.Column, name);
				if (property != null) {
					return property.Value != null;
				}
			}
			return false;
		}

		#endregion

		/// <summary>
		/// A new signature is built from Properties on each read.
		/// </summary>
		DataColumnSignature IRowValueProvider.DataColumnSignature {
			get { return new DataColumnSignature(this.Properties); }
		}

		/// <summary>
		/// Each call goes through the blocking GetValue, which creates and disposes its own value
		/// producer.
		/// </summary>
		DataValue IRowValueProvider.GetValue(int rowIndex) {
			return GetValue(rowIndex);
		}

		/// <summary>
		/// The trigger comes from the enclosing producer, so it fires for changes to that
		/// producer's row values.
		/// </summary>
		Trigger IRowValueProvider.GetValuesChangedTrigger() {
			return VirtualColumnProducer.RowValuesTrigger_(Producer);
		}
	}
}
