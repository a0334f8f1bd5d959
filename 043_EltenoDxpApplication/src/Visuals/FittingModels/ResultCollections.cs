using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
	/// <summary>
	/// An ordered set of named result values, comparable by content.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ResultTuple
	{
		/// <summary>
		/// Entries keep insertion order, and that order takes part in equality and hashing, so two
		/// tuples with the same pairs in a different order are not equal.
		/// </summary>
		private readonly List<Pair<string, DistinctDataValue>> parts;

		/// <summary>
		/// The capacity only presizes the list; more parts than this can still be added.
		/// </summary>
		public ResultTuple(int initialCapacity)
		{
			parts = new List<Pair<string, DistinctDataValue>>(initialCapacity);
		}

		public void Add(string variableName, DistinctDataValue result)
		{
			parts.Add(new Pair<string, DistinctDataValue>(variableName, result));
		}

		/// <summary>
		/// Builds one ResultValue per part, in insertion order. Each constructor call rejects a
		/// null or empty name and a null value, so an invalid part throws here rather than in Add.
		/// </summary>
		public ResultValue[] CreateResultValueArray()
		{
			var result = new ResultValue[parts.Count];
			int index = 0;
			foreach (Pair<string, DistinctDataValue> part in parts)
			{
				result[index++] = new ResultValue(part.First, part.Second);
			}
			return result;
		}

		/// <exclude/>
		public override bool Equals(object obj)
		{
			var other = obj as ResultTuple;
			if (other == null)
			{
				return false;
			}
			// Differing counts can never match position by position, so they are rejected before
			// the loop.
			if (parts.Count != other.parts.Count)
			{
				return false;
			}
			for (int i = 0; i < parts.Count; i++)
			{
				Pair<string, DistinctDataValue> mine = parts[i];
				Pair<string, DistinctDataValue> theirs = other.parts[i];
				// Names and values are compared with object.Equals, so two null names count as
				// equal here.
				if (!object.Equals(mine.First, theirs.First) || !object.Equals(mine.Second, theirs.Second))
				{
					return false;
				}
			}
			return true;
		}

		/// <exclude/>
		public override int GetHashCode()
		{
			// The hash folds every pair in order with a multiplier of 37, so it agrees with the
			// ordered Equals above. For two parts with hashes h1 and h2 the result is (23*37 +
			// h1)*37 + h2, and integer overflow simply wraps.
			int hash = 23;
			foreach (Pair<string, DistinctDataValue> part in parts)
			{
				hash = hash * 37 + part.GetHashCode();
			}
			return hash;
		}
	}

	/// <summary>
	/// An immutable class holding the value of a result variable in a fitting model.
	/// </summary>
	/// <since>2.1</since>
	[Serializable]
	[ApiVersion("2.1.0")]
    [PersistenceVersion(3, 0)]
	public sealed class ResultValue : ISerializable
	{
		private readonly string variableName;
		private readonly DistinctDataValue value;

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal ResultValue(string variableName, DistinctDataValue value)
		{
			// Both checks also guard the public double overload, which chains to this constructor.
			Robustness.ValidateArgumentNotNullOrEmptyString("variableName", variableName);
			Robustness.ValidateArgumentNotNull("value", value);

			this.variableName = variableName;
			this.value = value;
		}

		/// <summary>
		/// Initializes a new instance of the ResultValue class.
		/// </summary>
		/// <param name="variableName">The name matching one of the result variables from the used fitting model.</param>
		/// <param name="value">The value.</param>
		/// <since>2.1</since>
		[ApiVersion("2.1.0")]
		public ResultValue(string variableName, double value) : this(variableName, new DistinctDataValue(value))
		{}

		/// <summary>
		/// Gets the name of the result variable that this value corresponds to.
		/// </summary>
		/// <since>2.1</since>
		public string VariableName
		{
			[ApiVersion("2.1.0")]
			get { return variableName; }
		}
	
		/// <summary>
		/// Gets the value of the result variable.
		/// </summary>
		/// <since>2.1</since>
		public DistinctDataValue Value
		{
			[ApiVersion("2.1.0")]
			get { return value; }
		}

		#region ISerializable Members

		/// <summary>
		/// Deserialization reads only the two keys written by GetObjectData below. It skips the
		/// constructor checks, so the values are taken as stored.
		/// </summary>
		private ResultValue(SerializationInfo info, StreamingContext context)
		{
			variableName = info.GetString("VariableName");
		    value = (DistinctDataValue) info.GetValue("Value", typeof(DistinctDataValue));
		}

		[ApiVersion("2.1.0")]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("VariableName", variableName);
		    info.AddValue("Value", value, typeof(DistinctDataValue));
		}

		#endregion		

		/// <exclude/>
		public override string ToString()
		{
			// FormatInvariant keeps this debug text the same whatever the current culture is.
			return Localization.FormatInvariant("ResultValue: {0} = {1}", variableName, value.Value);
		}
	}

	/// <summary>
	/// A class holding a number of result values.
	/// </summary>
	[Serializable]
    [PersistenceVersion(3, 0)]
	[DoNotUseOutsideAssembly]
	internal sealed class ResultValueCollection : IEnumerable<ResultValue>, ISerializable
	{
        /// <summary>
        /// This dictionary is only used for fast lookups from result value name to result value and since we never 
        /// change this collection and we can easily create this dictionary from the values we don't need to 
        /// serialize it, this will also restores the old serialization behavior.
        /// </summary>
	    [NonSerialized] 
        private readonly Dictionary<string, ResultValue> resultDictionary;

	    /// <summary>
	    /// This array is the only lookup source that gets serialized. The dictionary is always
	    /// rebuilt from it.
	    /// </summary>
	    private readonly ResultValue[] values;

	    private readonly List<string> warnings;  

        #region Constructor
        
        /// <summary>
        /// Dictionary.Add throws on a duplicate variable name, so every variable name in the values
        /// must be unique. An empty array gives an empty dictionary.
        /// </summary>
        private Dictionary<string, ResultValue> CreateDictionary()
        {
            var d = new Dictionary<string, ResultValue>();
            foreach (ResultValue resultValue in values)
            {
                d.Add(resultValue.VariableName, resultValue);
            }
            return d;
        }

        public ResultValueCollection(ResultValue[] values)
            : this(values, new List<string>())
	    { }

        public ResultValueCollection(ResultValue[] values, List<string> warnings)
		{
			this.values = values;
			this.warnings = warnings;
            // The dictionary must be built after values is assigned, because CreateDictionary
            // reads that field.
            this.resultDictionary = CreateDictionary();
		}
		#endregion Constructor

        #region Result values

        /// <summary>
		/// Gets the number of <see cref="ResultValue"/> objects in this collection.
		/// </summary>
		public int Count
		{
			get { return values.Length; }
		}
        
		/// <summary>
		/// Gets the warning collection.
		/// </summary>
		public List<string> Warnings
		{
		    get { return warnings; }
		}

		/// <summary>
		/// Gets the result value corresponding to the specified variable name.
		/// </summary>
		/// <param name="variableName">Name of the variable.</param>
		/// <returns>The value registered for the given name.</returns>
		public DistinctDataValue GetResult(string variableName)
		{
            ResultValue resultValue;
            // An unknown name throws ArgumentOutOfRangeException instead of returning a default,
            // so callers must only ask for registered names.
            if (resultDictionary.TryGetValue(variableName, out resultValue))
            {
                return resultValue.Value;
            }
            else
            {
                throw new ArgumentOutOfRangeException("variableName");
            }
		}

		#endregion

		#region Enumeration

		/// <summary>
		/// Gets an enumerator over all <see cref="ResultValue"/> objects in this collection.
		/// </summary>
		/// <returns>Enumerator for all <see cref="ResultValue"/> objects in this collection.</returns>
		public IEnumerator<ResultValue> GetEnumerator()
		{
			foreach (ResultValue resultValue in values)
			{
				yield return resultValue;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// This non-generic path enumerates the array directly, but yields the same items as
			// the generic enumerator.
			return values.GetEnumerator();
		}
		#endregion

		#region ISerializable Members

		private ResultValueCollection(SerializationInfo info, StreamingContext context)
		{
			values = (ResultValue[]) info.GetValue("Values", typeof (ResultValue[]));
            warnings = (List<string>)info.GetValue("Warnings", typeof(List<string>));
            // The NonSerialized dictionary is restored from the deserialized values, so lookups
            // behave the same as on a freshly constructed instance.
            resultDictionary = CreateDictionary();
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
		    info.AddValue("Values", values, typeof(ResultValue[]));
            info.AddValue("Warnings", warnings, typeof(List<string>));
		}

		#endregion
	}


    /// <majorchange>7.0.0</majorchange>
    /// <summary>
    /// Describes a result variable of a fitting model, i.e. a value that is outputted as a result of the
    /// fitting model but that is not explicitly outputted as an in-document column.
    /// </summary>
    [Serializable]
    [PersistenceVersion(10, 10)]
    [DoNotUseOutsideAssembly]
    internal sealed class ResultVariable : ISerializable
    {
        #region private members

        private readonly string name;
        private readonly string description;
        private readonly DataType dataType;

        #endregion

        #region public properties

        /// <summary>
        /// Gets the name, which is unique within the result variable's collection.
        /// Used to identify the result variable, for example when calculating the curve fits.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the description of the variable, which explains what the variable means.
        /// </summary>
        public string Description
        {
            get { return description; }
        }

        /// <summary>
        /// Gets the data type of the result variable, used for example for formatting when created as a detail item for a reference line.
        /// </summary>
        public DataType DataType
        {
            get { return dataType; }
        }

        #endregion

        #region ResultVariable constructors

        /// <summary>
        /// Initializes a new ResultVariable. Is specific for the known types that can be shown. No support for DataType.DateTime.
        /// </summary>
        /// <param name="name">The name of the variable, used to access the value.</param>
        /// <param name="dataType">The type of the variable.</param>
        /// <param name="description">A textual description of the variable (not used by Elteno Lib itself, but can be used by clients).</param>
        internal ResultVariable(string name, string description, DataType dataType)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            Robustness.ValidateArgumentNotNull("description", description);
            Robustness.ValidateArgumentNotNull("dataType", dataType);

            this.name = name;
            this.description = description;
            this.dataType = dataType;
        }

        #endregion

        #region Public object overrides

        /// <exclude/>
        public override bool Equals(object obj)
        {
            // Comparing exact runtime types keeps equality symmetric even for other object types.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }
            // Identity rests on the name alone, which is compared case-sensitively. Description
            // and data type are ignored, matching GetHashCode.
            return name.Equals((obj as ResultVariable).name);
        }

        /// <exclude/>
        public override int GetHashCode()
        {
            return name.GetHashCode();
        }
        #endregion

        #region ISerializable Members

        private ResultVariable(SerializationInfo info, StreamingContext context)
        {
            name = info.GetString("Name");
            description = info.GetString("Description");
            dataType = (DataType)info.GetValue("DataType", typeof(DataType));
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", name);
            info.AddValue("Description", description);
            info.AddValue("DataType", dataType, typeof(DataType));
        }

        #endregion
    }

    /// <summary>
    /// A collection of result variables describing what a fitting model result contains.
    /// </summary>
    /// <mastername>ResultVariable</mastername>
    [Serializable]
    [PersistenceVersion(3, 0)]
    [DoNotUseOutsideAssembly]
    internal sealed class ResultVariableCollection : DocumentNodeListBase<ResultVariable>
    {
        #region Construction and serialization

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultVariableCollection"/> class.
        /// </summary>
        /// <exclude/>
        internal ResultVariableCollection()
        {
            // The runtime property is not serialized, so both constructors have to create it.
            this.InitRuntimeProperties(out this.nameToIndexMapper);
        }

        private ResultVariableCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.InitRuntimeProperties(out this.nameToIndexMapper);
        }

        /// <summary>
        /// Sends object data to serialization (undocumented from 12.0).
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName NameToIndexMapper = CreatePropertyName("NameToIndexMapper");
        }
        #endregion

        #region Methods

        /// <summary>
        /// Adds a new result variable item to the list.
        /// </summary>
        /// <param name="name">Name used to identify variable in fitting model output.</param>
        /// <param name="description">Description of variable, to be displayed in the UI.</param>
        /// <param name="dataType">DataType of the variable.</param>
        /// <returns></returns>
        [DoNotUseOutsideAssembly]
        public ResultVariable AddNew(string name, string description, DataType dataType)
        {
            var item = new ResultVariable(name, description, dataType);
            this.InternalAdd(item);
            return item;
        }

        /// <summary>
        /// Returns the result variable with the given name.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <returns>The result variable with the given name.</returns>
        /// <exception cref="KeyNotFoundException">Thrown if <param name="name"/> is not a variable found in this collection.</exception>
        [DoNotUseOutsideAssembly]
        public ResultVariable this[string name]
        {
            [DoNotUseOutsideAssembly]
            get { return this[this.nameToIndexMapper.Value[name]]; }
        }

        /// <summary>
        /// Indicate whether this collection has a variable with the given name.
        /// </summary>
        /// <param name="name">Name of the variable to test for.</param>
        /// <returns>True if a member of this collection has the given name, otherwise false.</returns>
        public bool Contains(string name)
        {
            return this.nameToIndexMapper.Value.ContainsKey(name);
        }

        /// <exclude/>
        [DoNotUseOutsideAssembly]
        public void Clear()
        {
            this.InternalClear();
        }

        #endregion


        private static readonly StatelessPropertyComputer<Dictionary<string, int>> NameToIndexMapperCompute = node =>
        {
            var thisCol = (ResultVariableCollection) node;
            var nameToIndex = new Dictionary<string, int>();
            for (int i = 0; i < thisCol.Count; i++)
            {
                // Indexer assignment means that with duplicate names the last index wins and
                // nothing throws.
                nameToIndex[thisCol[i].Name] = i;
            }
            return nameToIndex;
        };
        [field: NonSerialized] 
        private readonly RuntimeProperty<Dictionary<string, int>> nameToIndexMapper;
        /// <summary>
        /// The map is recomputed whenever Items changes, which keeps the name lookup in step with
        /// adds and clears.
        /// </summary>
        private static readonly StatelessDependencyDeclarer NameToIndexMapperTrigger = node => Trigger.CreatePropertyTrigger(node, PropertyNames.Items);
        private void InitRuntimeProperties(out RuntimeProperty<Dictionary<string, int>> nameToIndexMapper)
        {
            this.CreateRuntimeProperty(PrivatePropertyNames.NameToIndexMapper, out nameToIndexMapper,
                NameToIndexMapperTrigger, NameToIndexMapperCompute);
        }



    }
}
