using System.Collections.Generic;

namespace DraraNor.SB
{
    /// <summary>
    /// A map from type (e.g. DataType.INT) to a factory object of type T.
    /// </summary>
    ///
    public class DataTypeRegistry<T>
    {
        /// <summary>
        /// Keys use DataType equality by EnumVal, so any instance of a kind finds the same entry.
        /// </summary>
        private Dictionary<DataType, T> factories;
        private bool @checked;

        public T this[DataType dt]
        {
            get
            {
                // The first lookup seals the registry and validates it; if any type lacks a
                // factory, this getter throws DraraNorException.
                if ( ! @checked ) FinishedRegistering();
                // With the registry complete, this only throws KeyNotFoundException for a DataType
                // outside the registered set, such as UNDEFINED.
                return factories[dt];
            }
        }
        /// <summary>
        /// Dispatches only on the outer kind; a list of int and a list of string get the same
        /// factory.
        /// </summary>
        public T this[CompleteDataType cdt] { get { return this[cdt.DataType]; } }
        public T this[Schema.Field cdt] { get { return this[cdt.GetDataType()]; } }


        /// <summary>
        /// Initializes but does not set any mappings in this registry.
        /// </summary>
        ///
        public DataTypeRegistry()
        {
            this.@checked = false;
            this.factories = new Dictionary<DataType,T>();
        }


        /// <summary>
        /// Initializes a registry object and sets the indicated basic data types' mappings to the indicated factory object.
        /// </summary>
        /// <param name="defaultFactory">the factory</param>
        /// <param name="types">the data types to map to the factory object</param>
        public DataTypeRegistry(T defaultFactory, params DataType[] types)
        {
            this.@checked = false;
            this.factories = new Dictionary<DataType, T>();
            // Runs the same checks as Register, so a factory that is not a DataTypeRegistryFunctor
            // fails here.
            Register(defaultFactory, types);
        }


        /// <summary>
        /// Register a factory or deserialization object for the data types specified.
        /// </summary>
        /// <param name="factory">a factory or deserializer for objects of the given data types</param>
        /// <param name="types">the data types for which to register the factory or deserializer</param>
        public void Register(T factory, params DataType[] types)
        {
            // Registration is closed once FinishedRegistering has succeeded or any lookup has
            // triggered it.
            if (@checked)
                throw new DraraNorException("Internal error: DataType.Registry.Register() called after DataType.Registry.FinishedRegistering");

            // A null factory throws NullReferenceException here, before the functor check.
            if ( ! typeof(DataTypeRegistryFunctor).IsAssignableFrom(factory.GetType()) )
                throw new DraraNorException("DataType Registry: an attempt was made to register a registry factory that doesn't implement SB.DataTypeRegistryFunctor");

            foreach ( DataType t in types )
            {
                // A duplicate type throws. Types earlier in the same call stay registered, so a
                // failed call can leave a partial mapping.
                if ( factories.ContainsKey(t) )
                    throw new DraraNorException("Internal error: Factory already registered for type: " + t.ToString());
                factories.Add(t, factory);
            }
        }


        /// <summary>
        /// Declare that we have finished registering factories for singles and make sure all types are covered.
        /// Must be called before doing any GET invocations.
        /// </summary>
        /// <throws>DraraNorException if some DataType in DataType.AllTypes() has no factory in this (self) object.</throws>
        public void FinishedRegistering()
        {
            // Validation runs only once; later calls return immediately.
            if (@checked)
                return;

            // Make sure we have a handler for each and every data type.
            List<DataType> missing = new List<DataType>();
            // Every type in the static registry must have a handler, including capture and
            // function, or the registry stays unsealed.
            foreach ( DataType dt in DataType._allTypes.Values )
            {
                if ( ! factories.ContainsKey(dt) )
                    missing.Add(dt);
            }
            if ( missing.Count > 0 )
            {
                System.Text.StringBuilder buf = new System.Text.StringBuilder("Internal error: Factories for the following types are missing: ");
                bool first = true;
                foreach ( DataType dt in missing )
                {
                    if ( ! first ) 
                        buf.Append(", ");
                    else
                        first = false;
                    buf.Append(dt.ToString());
                }
                // Lists the missing names, for example "...missing: capture, function". @checked
                // stays false, so a later call rechecks.
                throw new DraraNorException(buf.ToString());
            }    
            // Set only after a successful check; from here on Register throws and lookups skip
            // validation.
            this.@checked = true;
        }
    }
}
