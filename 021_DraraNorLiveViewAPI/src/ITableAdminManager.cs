using System.Collections.Generic;

using DraraNor.SB;

namespace DraraNor.LiveView.API
{


    /// <summary>
    /// Table administration operations submitted to the LiveView Server.
    /// </summary>
    public interface ITableAdminManager
    {
        /// <summary>
        /// Asks the server to start the named tables. The names must refer to tables the server
        /// knows.
        /// </summary>
        void StartTables(params string[] tables);

        /// <summary>
        /// Drop the specified tables. Not specifying any will have no effect.
        /// </summary>
        void DropTables(params string[] tables);      

        /// <summary>
        /// A given schema, table name and indices are transmitted to the LiveView Server.
        /// On return, status is available indicating success or failure.
        /// </summary>
        /// <param name="tableName">Table's proposed name.</param>
        /// <param name="description">Table's description.</param>
        /// <param name="schema">Table's schema, must not be null for this call.</param>   
        /// <param name="indices">List of indexes to create: Provide index ordinal and index field ordinals. </param>
        void CreateTable(string tableName, string description, Schema schema,  IList<IList<string>> indices);

        /// <summary>
        /// A given schema, table name and indices are transmitted to the LiveView Server.
        /// On return, status is available indicating success or failure.
        /// </summary>
        /// <param name="tableName">Table's proposed name.</param>
        /// <param name="description">Table's description.</param>
        /// <param name="schema">Table's schema as a string name like that in a query package.</param>  
        /// <param name="indices">List of indexes to create: Provide index ordinal and index field ordinals. </param>
        void CreateTable(string tableName, string description, string schema, IList<IList<string>> indices);

        /// <summary>
        /// Create a Table on the LiveView Server. 
        /// On return, success or failure status is available and the new table can be
        /// examined either by a describe command, or by listing all the tables.
        /// </summary>
        /// <param name="tableName">Table's proposed name.</param>
        /// <param name="description">Table's description.</param>
        /// <param name="schema">Table's schema, must not be null for this call.</param>   
        /// <param name="primaryKeyFields">List of fields that refer to a primary key.</param>
        void CreateTable(string tableName, string description, Schema schema,  params string[] primaryKeyFields);

        /// <summary>
        /// Create a Table on the LiveView Server. On return, success or failure status is available and 
        /// the new table can be examined either by a describe command, or by listing all tables.
        /// </summary>
        /// <param name="tableName">Table's proposed name.</param>
        /// <param name="description">Table's description.</param>
        /// <param name="schema">Table's schema as a string name like that in a query package.</param>  
        /// <param name="primaryKeyFields">List of fields that refer to a primary key.</param>
        void CreateTable(string tableName, string description, string schema, params string[] primaryKeyFields);

        /// <summary>
        /// Create a Aggregate Table on the LiveView Server according to an aggregate query. 
        /// </summary>
        /// <param name="tablename">Table's proposed name.</param>
        /// <param name="descripton">Table's description.</param>
        /// <param name="aggregateQuery">An aggregate query must not be GBP aggregate.</param>
        /// <param name="indices">List of indexes to create: Provide index ordinal and index field ordinals. </param>
        void CreateAggregateTable(string tablename, string descripton, QueryConfig aggregateQuery,
                                  IList<IList<string>> indices);

        /// <summary>
        /// Check to see if a field name is acceptable to the LiveView Server.
        /// </summary>
        /// <param name="name">Candidate name for table or field.</param>
        /// <returns>True iff name is valid field name.</returns>
        bool IsValidFieldName(string name);
    }

}
