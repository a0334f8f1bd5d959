using System;
using System.Collections;
using System.Data.Common;
using Composite.Data.Common;
using Composite.Data.CompositeClient;

namespace Composite.Data.CompositeClient
{
    /// <summary>
    /// Summary description for CompositeParameterCollection.
    /// </summary>
    public sealed class CompositeParameterCollection : DbParameterCollection
    {
        /// <summary>
        /// items holds the parameters in position order. indexHash maps each name to its position
        /// in items, and each parameter's ColumnIndex is kept at position + 1.
        /// </summary>
        private readonly System.Collections.ArrayList items    = new System.Collections.ArrayList();
        /// <summary>
        /// Names are looked up ignoring case under the current culture, so "Id" and "ID" count as
        /// the same parameter.
        /// </summary>
        private readonly System.Collections.Hashtable indexHash;
        private static readonly ADONetMessages rb        = ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");

        /// <summary>
        /// This is the single leading character that GetParameter strips when a lookup by the full
        /// name fails.
        /// </summary>
        private char                 paramMarker = '?';
        private bool                 bindbyname;
        /// <summary>
        /// In positional mode, parameter names come from this list in the order parameters are
        /// added. It must be set before the first Add, and its length caps Count.
        /// </summary>
        private System.Collections.Generic.List<string> namedParameters;
        
        ///<summary>
        /// Indicates the character placed at the begining of a parameter name
        ///</summary>
        internal char ParameterMarker 
        {
            get { return paramMarker; }
            set { paramMarker=value; }
        }

        internal System.Collections.Generic.List<string> NamedParameters
        {
            get { return namedParameters; }
            set { namedParameters = value; }
        }

        internal bool BindByName
        {
            get { return bindbyname; }
            set { bindbyname = value; }
        }

        internal CompositeParameterCollection(bool bindbyname)
        {
            this.bindbyname = bindbyname;
            // Set this hashtable to ignore case
            indexHash = new System.Collections.Hashtable(StringComparer.CurrentCultureIgnoreCase);
            Clear();
        }

        /// <summary>
        /// Only the hash key changes; the position and ColumnIndex stay the same. An unknown
        /// oldName is ignored, and a newName already in use makes Hashtable.Add throw.
        /// </summary>
        internal void ParameterNameChanged (CompositeParameter p, string oldName, string newName )
        {
          int index = IndexOf(oldName);
          if (index != -1) 
          {
            // After the item has been inserted into the collection, the 
            // collection has no way to track if the name within the 
            // collection has been changed. If the Value of the 
            // CompositeParameter indicates the name has been changed,
            // then we start adjusting the indexing and validity checks
            // to ensure we can still find the item within the collection.
            indexHash.Remove (oldName);
            indexHash.Add (newName, index);
          }
        }

        // item was not valid or is already contained in the collection
        private CompositeParameter InternalAdd(CompositeParameter value, int index)
        {
            if (null == value) 
            {
                throw new ArgumentException(rb.msg(ADONetMessageKeysFields.OnlyAcceptCompositeParameter));
            }

            // When binding 'by name', validate the parameter names.
            if (bindbyname)
            {
                    // Only by-name mode checks here. In positional mode a repeated name still
                    // fails, but as Hashtable's ArgumentException from the Add below.
                    string key = value.ParameterName;
                    if (indexHash.ContainsKey(key)) 
                    {
                        throw new UnexpectedException(rb.msg(ADONetMessageKeysFields.ParameterAlreadyExist, key));
                    }
            }

            // set the new index on the parameter
            if (-1 == index) 
            {
                index = items.Add (value);
                indexHash.Add( value.ParameterName, index);
            }
            else
            {
                // Insert shifts later items up by one. AdjustHash must run before the new name
                // enters indexHash, or the new entry would be shifted too. For example, inserting
                // x at 1 into [a, b, c] moves b to 2 and c to 3, then x gets 1.
                items.Insert(index, value);
                AdjustHash( index, true );
                indexHash.Add(value.ParameterName, index);
            }

            value.Collection = this;
            // ColumnIndex is 1-based: position 0 is column 1.
            value.ColumnIndex = Convert.ToInt32(indexHash[value.ParameterName]) + 1;
            return value;
        }

        // if IEqualityComparer took an arg for case sensitive or
        //  was case insensitive it might not require this walking
        private void AdjustHash(int keyIndex, bool addEntry) 
        {
            for (int i = 0; i < Count; i++)
            {
                CompositeParameter value = (CompositeParameter)items[i];
                // Skips parameters whose name is not indexed, such as one just inserted and not
                // yet added to indexHash.
                if (!indexHash.ContainsKey(value.ParameterName))
                    continue;
                
                int index = (int)indexHash[value.ParameterName];

                if (index >= keyIndex) 
                {
                    // adding the new objects causes indexes to increase
                    indexHash[value.ParameterName] = addEntry ? ++index : --index;
                    
                    if (value.ColumnIndex != Convert.ToInt32(indexHash[value.ParameterName]) + 1)
                       value.ColumnIndex = Convert.ToInt32(indexHash[value.ParameterName]) + 1;    
                }
            }
        }

        public new CompositeParameter this[int index] 
        {
            get { return (CompositeParameter) GetParameter(index); }
            set { SetParameter(index, value); }
        }

        public new CompositeParameter this[string name] 
        {
            get { return (CompositeParameter) GetParameter(name); }
            set { SetParameter(name, value); }
        }

        public CompositeParameter Add(CompositeParameter value) 
        {
            if (bindbyname)
            {
                return InternalAdd(value, -1);
            }
            else
            {
                // Positional mode ignores the parameter's own name and gives it the next name from
                // NamedParameters. With two names, a third Add throws.
                if (items.Count >= NamedParameters.Count)
                {
                    throw new UnexpectedException(rb.msg(ADONetMessageKeysFields.ParameterCountNotMatch));
                }
                value.ParameterName = NamedParameters[items.Count];
                // Passing items.Count as the index appends through the insert path, and AdjustHash
                // then finds no position to shift.
                return InternalAdd(value, items.Count);
            }
        }


        /// <summary>
        /// Adds a CompositeParameter to the collection given the parameter name and the value.
        /// </summary>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The new CompositeParameter object.</returns>
        public CompositeParameter Add(String parameterName, Object value)
        {
            if ( !bindbyname )
            {
                parameterName = CheckScopeAndChangeParaName(parameterName);                    
            }
            return Add(new CompositeParameter(parameterName, value));
        }

        public CompositeParameter AddWithValue(String parameterName, Object value)
        {

            if ( !bindbyname )
            {
                parameterName = CheckScopeAndChangeParaName(parameterName);                    
            }
            return Add(new CompositeParameter(parameterName, value));
        }                
        
        /// <summary>
        /// Adds a CompositeParameter to the collection given the parameter name and the data type.
        /// </summary>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="dbType">One of the CompositeDbType values.</param>
        /// <returns>The new CompositeParameter object.</returns>
        public CompositeParameter Add(String parameterName, CompositeDbType dbType)
        {
            if ( !bindbyname )
            {
                parameterName = CheckScopeAndChangeParaName(parameterName);                    
            }
            return Add(new CompositeParameter(parameterName, dbType));
        }
        
        /// <summary>
        /// Adds a CompositeParameter to the collection given the parameter name, the data type and the size.
        /// </summary>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="dbType">One of the CompositeDbType values.</param>
        /// <param name="size">The length of the parameter.</param>
        /// <returns>The new CompositeParameter object.</returns>
        public CompositeParameter Add(String parameterName, CompositeDbType dbType, int size)
        {
            if ( !bindbyname )
            {
                parameterName = CheckScopeAndChangeParaName(parameterName);                    
            }
            return Add(new CompositeParameter(parameterName, dbType, size));
        }
        
        /// <summary>
        /// Adds a CompositeParameter to the collection with the parameter name, the data type, the column length and the source column.
        /// </summary>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="dbType">One of the CompositeDbType values.</param>
        /// <param name="size">The length of the parameter.</param>
        /// <param name="sourceColumn">The name of the source column</param>
        /// <returns>The new CompositeParameter object.</returns>
        public CompositeParameter Add(String parameterName, CompositeDbType dbType, int size, string sourceColumn)
        {

            if ( !bindbyname )
            {
                parameterName = CheckScopeAndChangeParaName(parameterName);
            }            
            return Add(new CompositeParameter(parameterName, dbType, size, sourceColumn));
        }

        /// <summary>
        /// Returns the name the next positional parameter will take and discards the name passed
        /// in. Throws once every name in NamedParameters is used. Add(CompositeParameter) later
        /// assigns the same name again.
        /// </summary>
        public string CheckScopeAndChangeParaName(String parameterName)
        {
            if (items.Count >= NamedParameters.Count)
            { 
                throw new UnexpectedException(rb.msg(ADONetMessageKeysFields.ParameterCountNotMatch));
            }

            parameterName = NamedParameters[items.Count];
           
            return parameterName;
        }

        public override void AddRange(System.Array values) 
        {
            // Each element is cast to DbParameter and goes through Add(object). A
            // non-CompositeParameter or an empty name throws, and elements added before it stay in
            // the collection.
            foreach ( DbParameter parameter in values )
            {
                Add(parameter);
            }
        }

        private void CheckIndex(int index) 
        {
            if ((index < 0) || (index >= Count))
            {
                throw new System.IndexOutOfRangeException(rb.msg(ADONetMessageKeysFields.IndexOutofRange, index.ToString()));
            }
        }

        protected override DbParameter GetParameter(string parameterName)  
        {
            int index = IndexOf(parameterName);
            if (index < 0) 
            {
                // A name not found as given is retried once without one leading marker, so "?id"
                // finds "id".
                if (parameterName.StartsWith(ParameterMarker.ToString()))
                {
                    string newParameterName = parameterName.Substring(1);
                    index = IndexOf(newParameterName);
                    if (index != -1)
                    {
                      return (DbParameter) items[index];
                    }
                }
                
                throw new ArgumentException(rb.msg(ADONetMessageKeysFields.ParameterNotFound, parameterName));
            }
          

            return (DbParameter) items[index];
        }

        protected override DbParameter GetParameter(int index) 
        {
            CheckIndex(index);
            return (DbParameter) items[index];
        }

        protected override void SetParameter(string parameterName, DbParameter value) 
        {
            int index = IndexOf(parameterName);
            if (index < 0)
            {
                throw new ArgumentException(rb.msg(ADONetMessageKeysFields.ParameterNotFound, parameterName));
            }
            SetParameter(index, value);
        }

        protected override void SetParameter(int index, DbParameter value) 
        {
            CheckIndex(index);
            CompositeParameter currentParameter = (CompositeParameter) items[index];
            // The new value takes the same slot. The old name is removed from the index before the
            // new one is added.
            indexHash.Remove(currentParameter.ParameterName);
            currentParameter.Collection = null;
            items[index] = (CompositeParameter) value;
            indexHash.Add(value.ParameterName, index);
            ((CompositeParameter) value).Collection = this;
            ((CompositeParameter) value).ColumnIndex = index + 1;
        }

        public override int Add(object value)
        {
            if (!(value is CompositeParameter))
            {
                throw new ArgumentException(rb.msg(ADONetMessageKeysFields.OnlyAcceptCompositeParameter));
            }
            CompositeParameter parameter = (CompositeParameter)value;

            // An empty name is refused in both modes, even though positional mode replaces the
            // name right after.
            if ( parameter.ParameterName == null || parameter.ParameterName == System.String.Empty )
            {
                throw new UnexpectedException(rb.msg(ADONetMessageKeysFields.ParameterNamesRequirement));
            }

            parameter = Add(parameter);

            // Returns the position found by an Equals search through items.
            return IndexOf(parameter);
        }

        public override void Clear() 
        {
            // Every parameter drops its link to this collection before the lists are emptied.
            foreach (object item in items )
            {
                ((CompositeParameter) item).Collection = null;
            }
            items.Clear();
            indexHash.Clear();
        }

        public override bool Contains(string value) 
        {
            return (-1 != IndexOf(value));
        }

        public override bool Contains(object value) 
        {
            return items.Contains(value);
        }

        public override void CopyTo(System.Array array, int index) 
        {
            items.CopyTo(array, index);
        }

        public override int Count 
        {
            get { return items.Count; }
        }

        public override System.Collections.IEnumerator GetEnumerator() 
        {
            return items.GetEnumerator();
        }

        public override int IndexOf(string parameterName) 
        {
            // Hashtable returns null for a missing key, which is mapped to -1 here. A null name
            // makes Hashtable throw ArgumentNullException.
            object index = indexHash[parameterName];

            if (null == index) 
            {
                return -1;
            }
            return (int) index;
        }

        public override int IndexOf(object value) 
        {
            return items.IndexOf(value);
        }

        public override void Insert(int index, object value) 
        {
            if (!(value is CompositeParameter)) 
            {
                throw new ArgumentException(rb.msg(ADONetMessageKeysFields.OnlyAcceptCompositeParameter));
            }
            InternalAdd((CompositeParameter) value, index);
        }

        public override bool IsFixedSize 
        {
            get {return items.IsFixedSize;}
        }

        public override bool IsReadOnly 
        {
            get { return items.IsReadOnly; }
        }

        public override bool IsSynchronized 
        {
            get { return items.IsSynchronized; }
        }

        public override void Remove(object value) 
        {
            // value must be a CompositeParameter held here. Its position is read before removal so
            // AdjustHash can shift the entries after it. For example, removing b from [a, b, c]
            // moves c from 2 to 1 and its column from 3 to 2.
            CompositeParameter parameter = (value as CompositeParameter);
            parameter.Collection = null;
            int index = IndexOf(parameter);

            items.Remove(parameter);
            indexHash.Remove (parameter.ParameterName);
            AdjustHash(index, false);
        }

        public override void RemoveAt(string parameterName) 
        {
            DbParameter existing = GetParameter(parameterName);
            Remove(existing);
        }

        public override void RemoveAt(int index) 
        {
            // An index out of range throws from ArrayList before anything changes.
            object existing = items[index];
            Remove(existing);
        }

        public override object SyncRoot 
        {
            get { return items.SyncRoot; }
        }
    }
}
