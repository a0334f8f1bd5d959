using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    ///     Represents a collection of <see cref="DataFunction"/> instances that are used as data functions in the analysis or data table.
    /// </summary>
    /// <remarks>
    ///     New in 3.0
    /// </remarks>
    [Serializable]
    [PersistenceVersion(6, 0)]
    [ApiVersion("3.1.0")]
    [ExcludeSubtreeFromState]
    public sealed class DataFunctionCollection : DocumentNode, IEnumerable<DataFunction>
    {
        /// <summary>
        ///     References a <see cref="PropertyName"/> object.
        /// </summary>
        /// <remarks>
        ///     New in 3.0
        /// </remarks>
        [ApiVersion("3.1.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames()
            {
            }

            /// <summary>
            ///     A property name.
            /// </summary>
            /// <remarks>
            ///     New in 3.0
            /// </remarks>
            [ApiVersion("3.1.0")]
            public new static readonly PropertyName Items = DocumentNode.PropertyNames.CreatePropertyName("Items");
        }

        private readonly UndoableList<DataFunction> items;

        [DoNotUseOutsideAssembly]
        internal DataFunctionCollection()
        {
            CreateProperty(PropertyNames.Items, out items);
        }

        private DataFunctionCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The deserialized items list must be bound to the same property name the constructor
            // uses, or persisted documents lose their functions.
            DeserializeProperty(info, context, PropertyNames.Items, out items);
        }
        /// <summary>
        ///     Gets the number of <see cref="DataFunction"/> objects in the collection.
        /// </summary>
        /// <remarks>
        ///     New in 3.0
        /// </remarks>
        [ApiVersion("3.1.0")]
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        ///     Gets the data function at the given index.
        /// </summary>
        /// <param name="index">The zero-based index.</param>
        /// <returns>The data function.</returns>
        /// <remarks>
        ///     New in 3.0
        /// </remarks>
        [ApiVersion("3.1.0")]
        public DataFunction this[int index]
        {
            get
            {
                return items[index];
            }
        }

        /// <summary>
        ///     Checks if the specified data function is contained in the collection.
        /// </summary>
        /// <param name="value">A data function.</param>
        /// <returns><code>true</code> if the data function is contained in the collection.</returns>
        /// <remarks>
        ///     New in 3.0
        /// </remarks>
        [ApiVersion("3.1.0")]
        public bool Contains(DataFunction value)
        {
            return items.Contains(value);
        }

        /// <summary>
        ///     Gets an enumerator for iterating over the data functions in the collection.
        /// </summary>
        /// <returns>An enumerator.</returns>
        /// <remarks>
        ///     New in 3.0
        /// </remarks>
        [ApiVersion("3.1.0")]
        public IEnumerator<DataFunction> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        [ApiVersion("3.1.0")]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        /// <summary>
        ///     Adds a new data function to the collection. The name of the new data function may
        ///     be a unique variation of the suggested name. If there already exists a data function
        ///     with the suggested name in this collection, a new unique name, based on the suggested
        ///     name, will be assigned to the new data function.
        /// </summary>
        /// <param name="suggestedName">The suggested data function name.</param>
        /// <param name="dataFunctionDefinition">The data function definition to use when creating the data function.</param>
        /// <returns>The new <see cref="DataFunction"/> object.</returns>
        /// <exception cref="ArgumentNullException">If the name or data function definition is null or empty string.</exception>
        /// <remarks>
        ///     New in 3.0
        /// </remarks>
        [ApiVersion("3.1.0")]
        public DataFunction AddNew(string suggestedName, DataFunctionDefinition dataFunctionDefinition)
        {
            // Public calls are logged as API actions. Internal callers supply their own log
            // context through the overload below.
            var logContext = DataFunctionActionLogContext.Api(this.Context.GetService<ServerLoggerManager>(),
                                                              this.Context.GetService<ApplicationThread>());
            return this.AddNew(suggestedName, dataFunctionDefinition, logContext);
        }

        internal DataFunction AddNew(string suggestedName, DataFunctionDefinition dataFunctionDefinition, DataFunctionActionLogContext logContext)
        {
            DataFunction dataFunction = this.CreateNew(suggestedName, dataFunctionDefinition);
            this.AddFunction(dataFunction, logContext);
            return dataFunction;
        }

        /// <summary>
        ///     Checks if a name is valid within this collection of data functions.
        /// </summary>
        /// <param name="suggestedName">The name to validate.</param>
        /// <returns><code>true</code> if the name is valid is valid.</returns>
        /// <remarks>
        ///     New in 3.0
        /// </remarks>
        [ApiVersion("3.1.0")]
        public bool IsValidName(string suggestedName)
        {
            return this.IsValidName(suggestedName, null, out _);
        }

        /// <summary>
        ///     Removes the data functions that match the conditions defined by the specified predicate.
        /// </summary>
        /// <param name="predicate">A delegate that returns <code>true</code> if the data function should be removed; otherwise <code>false</code>.</param>
        /// <remarks>
        ///     New in 3.0
        /// </remarks>
        [ApiVersion("3.1.0")]
        public void RemoveAll(Predicate<DataFunction> predicate)
        {
            Robustness.ValidateArgumentNotNull(nameof(predicate), predicate);
            // Removals through this method are not passed to a log context, unlike Remove.
            items.RemoveAll(predicate);
        }

        /// <summary>
        ///     Creates a unique name in this collection based on the specified function name.
        /// </summary>
        /// <param name="functionName">The suggested name.</param>
        /// <returns>A unique name based on the <paramref name="functionName"/> parameter.</returns>
        /// <exception cref="ArgumentException">If the function name parameter resulted in null or empty string.</exception>
        /// <remarks>
        ///    New in 3.2.0
        /// </remarks>
        [ApiVersion("3.2.0")]
        public string CreateUniqueName(string functionName)
        {
            return this.CreateUniqueName(functionName, null);
        }

        internal string CreateUniqueName(string functionName, DataFunction dataFunctionToIgnore)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(functionName), functionName);
            // This overload trims the name before generating a unique name, and its existing-name
            // set comes from UniqueNameGenerator rather than the case-insensitive HashSet used by
            // CreateNew and IsValidName.
            var generator = new UniqueNameGenerator(this.Where(fc => !fc.Equals(dataFunctionToIgnore)).Select(fc => fc.Name));
            return generator.CreateUniqueName(functionName.Trim());
        }

        /// <summary>
        ///     Removes the specified data function if it belongs to the collection.
        /// </summary>
        /// <param name="function">The data function to remove.</param>
        /// <returns>True if <paramref name="function"/> existed in list.</returns>
        /// <remarks>
        ///     New in 3.0
        /// </remarks>
        [ApiVersion("3.1.0")]
        public bool Remove(DataFunction function)
        {
            Robustness.ValidateArgumentNotNull(nameof(function), function);
            var logContext = DataFunctionActionLogContext.Api(this.Context.GetService<ServerLoggerManager>(),
                                                              this.Context.GetService<ApplicationThread>());
            return this.Remove(function, logContext);
        }

        internal bool Remove(DataFunction function, DataFunctionActionLogContext logContext)
        {
            // The definition and name are captured before removal so the log entry can still
            // describe the function after it leaves the list.
            DataFunctionDefinition dataFunctionDefinition = function.DataFunctionDefinition;
            string dataFunctionName = function.Name;

            // The removal goes through the undoable list and is therefore part of the document's
            // undo history.
            bool result = items.Remove(function);

            // The removal is logged even when the function was not in the collection, with result
            // passed as false.
            logContext.LogRemove(dataFunctionName, dataFunctionDefinition, result);

            return result;
        }

        internal bool IsValidName(string suggestedName, DataFunction dataFunctionToIgnore, out string errorMessage)
        {
            // Names are compared ignoring case, so "Fit" and "fit" collide. Passing the function
            // being renamed as dataFunctionToIgnore lets it keep its own name.
            var existingNames = this.Where(fc => !fc.Equals(dataFunctionToIgnore))
                                    .Aggregate(new HashSet<string>(StringComparer.OrdinalIgnoreCase), (set, fc) => set.Apply(s => s.Add(fc.Name)));
            return NameString.IsValidUniqueNameFromNames(suggestedName, existingNames, out errorMessage);
        }

        internal DataFunction CreateNew(string suggestedName, DataFunctionDefinition dataFunctionDefinition)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(suggestedName), suggestedName);
            Robustness.ValidateArgumentNotNull(nameof(dataFunctionDefinition), dataFunctionDefinition);

            // Uniqueness is checked only against the current contents. Two CreateNew calls made
            // before either AddFunction can produce the same name.
            var existingNames = this.Aggregate(new HashSet<string>(StringComparer.OrdinalIgnoreCase), (set, fc) => set.Apply(s => s.Add(fc.Name)));
            var name = NameString.CreateUniqueName(suggestedName, existingNames);
            return new DataFunction(name, dataFunctionDefinition);
        }

        internal void AddFunction(DataFunction dataFunction, DataFunctionActionLogContext logContext)
        {
            // The function is added first and the add is logged afterwards, so an exception thrown
            // by Add means no log entry is written.
            items.Add(dataFunction);

            logContext.LogAdd(dataFunction);
        }

        internal bool TryGetValue(Guid id, out DataFunction dataFunction)
        {
            Robustness.ValidateArgumentNotNull(nameof(id), id);
            Robustness.ValidateArgumentNotEmptyGuid(nameof(id), id);

            // Matching uses the document node id, not the name, so the lookup survives renames.
            // Find returns the first match.
            dataFunction = items.Find(df => df.DocumentNodeId.Equals(id));

            return dataFunction != null;
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            this.SerializeProperty(info, context, this.items);
        }
    }
}
