using DraraNor.SB;

namespace DraraNor.LiveView.API
{
    using System.Collections.Generic;
    using System.ComponentModel;

    // NB: IDataErrorInfo isn't implemented, as LiveView has no mechanism for
    //     returning errors on a per-record basis

    // This could be abstracted into a generic tuple holder, but we don't want to expose this class,
    // so this is fine for now
    internal class ObservableTuple : IObservableTuple, INotifyPropertyChanged, ICustomTypeDescriptor, System.ICloneable, System.IEquatable<IObservableTuple>
    {
        /// <summary>
        /// Descriptors are built once from the first tuple's schema and reused. This assumes the
        /// schema of this tuple never changes.
        /// </summary>
        private PropertyDescriptorCollection propCache = null;
        internal Tuple tuple;
        internal long id;
        /// <summary>
        /// This is created lazily on the first write. Until then GetPreviousValues returns a
        /// snapshot of the current values.
        /// </summary>
        private ObservableTuple previousValues = null;
        private List<string> updatedProps = new List<string>();

        public ObservableTuple(Tuple t, long ID)
        {
            this.tuple = t;
            this.id = ID;
        }

        public Tuple GetTuple() { return tuple; }
        public long GetTupleID() { return id; }
        public IObservableTuple GetPreviousValues()
        {
            if (previousValues == null)
            {
                // The snapshot is cached. Later writes update it field by field in SetValueImpl,
                // so it never reflects a fresh full copy.
                previousValues = (ObservableTuple)(Clone());
            }
            return previousValues;
        }

        public AttributeCollection GetAttributes() { return new AttributeCollection(null); }
        public string GetClassName() { return null; }
        public string GetComponentName() { return null; }
        public TypeConverter GetConverter() { return null; }
        public EventDescriptor GetDefaultEvent() { return null; }
        public PropertyDescriptor GetDefaultProperty() { return null; }
        public object GetEditor(System.Type editorBaseType) { return null; }
        public EventDescriptorCollection GetEvents(System.Attribute[] attributes) { return new EventDescriptorCollection(null); }
        public EventDescriptorCollection GetEvents() { return new EventDescriptorCollection(null); }
        public PropertyDescriptorCollection GetProperties(System.Attribute[] attributes)
        {
            if (propCache == null)
            {
                // Every field of the schema gets a descriptor. Field types that PropertyType
                // rejects will throw only when a binder asks for their type.
                PropertyDescriptor[] pds = new PropertyDescriptor[tuple.Schema.Fields.Length];
                int pdPos = 0;
                foreach (DraraNor.SB.Schema.Field fld in tuple.Schema.Fields)
                {
                    pds[pdPos] = new ObservableTuplePropertyDescriptor(fld);
                    pdPos++;
                }
                propCache = new PropertyDescriptorCollection(pds);
            }
            return propCache;
        }
        public PropertyDescriptorCollection GetProperties() { return ((ICustomTypeDescriptor)this).GetProperties(null); }
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }

        internal object GetValueImpl(Schema.Field fld)
        {
            if (tuple.IsNull(fld)) { return null; }
            return tuple.GetField(fld);
        }

        internal void DeferredNotificationSetValue(Schema.Field fld, object val)
        {
            SetValueImpl(fld, val);
            // Names are collected without de-duplication, so a field changed twice in one update
            // raises two notifications.
            updatedProps.Add(fld.Name);
        }

        internal void SetValueImpl(Schema.Field fld, object val)
        {
            // The clone must exist before the first overwrite so it still holds the old value of
            // every field.
            if (previousValues == null)
            {
                previousValues = (ObservableTuple)(Clone());
            }

            object currVal = GetValueImpl(fld);
            // Only the changed field is copied into previousValues, so it keeps the last prior
            // value of each field that was ever written.
            if (currVal == null) { previousValues.tuple.SetNull(fld); }
            else { previousValues.tuple.SetField(fld, currVal); }

            if (val == null) { tuple.SetNull(fld); return; }
            tuple.SetField(fld, val);
        }

        /// <summary>Creates a new object that is a copy of the current instance.</summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public object Clone()
        {
            // The inner tuple is cloned so that writes to the copy do not affect this row. The id
            // is shared, which makes the two equal under Equals.
            return new ObservableTuple((Tuple)tuple.Clone(), id);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> to compare with this instance.
        /// </param>
        /// <returns><c>true</c> if the specified <see cref="T:System.Object" /> is equal to
        /// this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            ObservableTuple p = (ObservableTuple)obj;
            // Equality rests only on the id, so two rows with the same id but different values
            // compare equal. ObservableCollection.Remove relies on this.
            return (id == p.id);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        internal void BeginUpdate()
        {
            updatedProps.Clear();
        }

        internal void EndUpdate()
        {
            foreach (string prop in updatedProps)
            {
                NotifyPropertyChanged(prop);
            }
        }

        internal void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                // Each handler is called separately with its own event args. An exception from one
                // handler stops the remaining ones from running.
                foreach (PropertyChangedEventHandler invokee in PropertyChanged.GetInvocationList())
                {
                    PropertyChangedEventArgs args = new PropertyChangedEventArgs(info);
                    invokee(this, args);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Equals(IObservableTuple other)
        {
            // This throws NullReferenceException if other is null, unlike Equals(object).
            return other.GetTupleID() == this.GetTupleID();
        }
    }

    internal class ObservableTuplePropertyDescriptor : PropertyDescriptor
    {
        private Schema.Field fld;

        internal ObservableTuplePropertyDescriptor(Schema.Field f) : base(f.Name, null)
        {
            this.fld = f;
        }

        public override bool CanResetValue(object component) { return true; }

        public override System.Type ComponentType { get { return typeof(ObservableTuple); } }

        public override object GetValue(object component) { return ((ObservableTuple)component).GetValueImpl(fld); }

        public override bool IsReadOnly { get { return false; } }

        public override System.Type PropertyType
        {
            get
            {
                // The field's DraraNor type maps to a CLR type for data binding. Compound types
                // and unknown types throw instead of returning object.
                if (fld.DataType == DataType.STRING) { return typeof(string); }
                if (fld.DataType == DataType.BOOL) { return typeof(bool); }
                if (fld.DataType == DataType.INT) { return typeof(int); }
                if (fld.DataType == DataType.LONG) { return typeof(long); }
                if (fld.DataType == DataType.DOUBLE) { return typeof(double); }
                if (fld.DataType == DataType.TIMESTAMP) { return typeof(Timestamp); }
                if (fld.DataType == DataType.TUPLE || fld.DataType == DataType.BLOB || fld.DataType == DataType.LIST || fld.DataType == DataType.FUNCTION)
                {
                    throw new DraraNorIllegalArgumentException(
                           string.Format("Unsupported DataType {0} for field {1}", fld.DataType.ToString(), fld.Name));
                }
                throw new DraraNorIllegalArgumentException(
                           string.Format("Unknown DataType {0} for field {1}", fld.DataType.ToString(), fld.Name));
            }
        }

        public override void ResetValue(object component)
        {
            ((ObservableTuple)component).SetValueImpl(fld, null);
            ((ObservableTuple)component).NotifyPropertyChanged(fld.Name);
        }

        public override void SetValue(object component, object value)
        {
            ((ObservableTuple)component).SetValueImpl(fld, value);
            ((ObservableTuple)component).NotifyPropertyChanged(fld.Name);
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
