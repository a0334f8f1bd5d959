/*
 * Runs a SQL statement whose parameter values are gathered in the inputValues table, keyed by
 * column index or name, and sent with the statement over the connection's channel. Assigning
 * Parameters clears earlier values, renumbers each parameter's ColumnIndex by where its name
 * appears in CommandText, and records each value through SetObject. Execute sends call statements
 * to ExecuteCallableStatement; for other statements it picks one of three channel paths. These are
 * execplan2 when fast execution is enabled, execplan with the SQL text when the server reports
 * prepare optimization, and otherwise a one-time prepare whose request id later executions reuse.
 * Cancel and Close use that request id to stop the prepared request on the server.
 */
using System;
using System.Collections;
using System.Data;

namespace Composite.Data.CompositeClient
{
    /// <summary>
    /// An object that represents a precompiled SQL statement.
    /// </summary>
    internal class PreparedStatement:Statement
    {
        /// <summary>
        /// Request id returned by the server's prepare call. It is null until PrepareCheck runs and
        /// set back to null by Close, so it both blocks a second prepare and tells Cancel and Close
        /// whether there is a prepared request to stop.
        /// </summary>
        private string requestIdOfPrepare;
        /// <summary>
        /// Rows returned with the prepare result; only assigned when the result has rows, so it
        /// otherwise keeps its earlier value.
        /// </summary>
        private object[][] prepareMetaData;

        // The Parameters.
        internal override CompositeParameterCollection Parameters
        {
            get
            {
                return base.Parameters;
            }
            set
            {
                // Clearing comes first because SetObject uses Hashtable.Add, which would throw on
                // a column index or name left over from an earlier assignment.
                ClearParameters();
                CompositeParameterCollection newParam = value;
                // Renumbering runs before the loop so each SetObject below is keyed by the
                // ColumnIndex that matches the name's position in the SQL text, not by the order
                // of the collection.
                OrderParameterIndex(newParam);
                // order the parameter indexes by their position in the SQL text

                foreach ( CompositeParameter p in newParam)
                {
                    if ( p.ParameterName == null || p.ParameterName == System.String.Empty )
                    {
                        throw new Composite.Data.Common.UnexpectedException(rb.msg(Composite.Data.Common.ADONetMessageKeysFields.ParameterNamesRequirement));
                    }

                    // Set values of IN and INOUT parameters for this object.
                    SetObject(p.ColumnIndex, p.Value, (int)p.CompositeDbType);
                }
                // Stored only after every parameter has passed the name check; if one fails,
                // inputValues keeps the values already set and parameters stays null from
                // ClearParameters.
                parameters = newParam;
            }
        }//Parameters

        // Order the input value index
        protected void OrderParameterIndex(CompositeParameterCollection parameters)
        {
            // Maps the position that IndexOf reports for each parameter name in the command text
            // to that parameter; names reported as -1 are left out.
            string sqlText = command.CommandText;
            Hashtable hashIndex = new Hashtable();
            int readIndex, bufferIndex = -1, sortIndex;                    
            
            foreach ( CompositeParameter p in parameters )
            {
                // Positions are compared only with one another, so only their order matters, not
                // their absolute values.
                readIndex = IndexOf(sqlText, p.ParameterName);            

                if ( readIndex != -1 )
                {
                    // Hashtable.Add throws ArgumentException if two parameter names are reported
                    // at the same position.
                    hashIndex.Add(readIndex, ((CompositeParameter)p));
                }
            }
            
            // If no name is found at all, the ColumnIndex values assigned by the collection are
            // left as they are.
            if ( hashIndex.Count == 0 )
            {
                return; 
            }

            // A partial match is an error: either every parameter is found in the text or none is.
            if ( hashIndex.Count != parameters.Count )
            {
                throw new Composite.Data.Common.UnexpectedException(Statement.rb.msg(Composite.Data.Common.ADONetMessageKeysFields.ParameterCountNotMatch));
            }
               
            // use selection sort for ordering
            bufferIndex = -1;
            // The keys are copied into an int array and sorted in ascending order by selection
            // sort; for example, positions 40, 12 and 25 become 12, 25 and 40.
            int[] orderIndex = new int[hashIndex.Keys.Count];
            hashIndex.Keys.CopyTo(orderIndex, 0);
            
            for ( int i = 0; i < orderIndex.Length; i ++ )
            {
                bufferIndex = i;
                
                for ( int j = i+1; j < orderIndex.Length; j ++ ) 
                {
                    if ( (int)orderIndex[bufferIndex] > (int)orderIndex[j] )
                    {
                        bufferIndex = j;
                    }
                }
                
                if ( bufferIndex != i )
                {
                    sortIndex = (int)orderIndex[i];
                    orderIndex[i] = (int)orderIndex[bufferIndex];
                    orderIndex[bufferIndex] = sortIndex;
                }                
            }       
            
            // The rank of each position becomes a 1-based ColumnIndex: with positions 12, 25 and
            // 40, the parameters found there get 1, 2 and 3.
            for ( int i = 0; i < orderIndex.Length; i ++ )
            {
                ((CompositeParameter)hashIndex[(int)orderIndex[i]]).ColumnIndex = i + 1;
            }            
        }

        /// <summary>
        /// Creates a new  <code>PreparedStatement</code> object.
        /// </summary>
        internal PreparedStatement( CompositeCommand command) : base(command)
        {
            // inputValues starts empty here; SetObject fills it and ClearParameters empties it. No
            // prepare has been done yet, so there is no request id or metadata.
            inputValues = new Hashtable();
            requestIdOfPrepare = null;
            prepareMetaData = null;
        }
                
        /// <summary>
        /// Executes the SQL query in this  <code>PreparedStatement</code> 
        /// object and returns the result set generated 
        /// by the query.
        /// </summary>
        /// <returns> a <code>CompositeDataReader</code> object that contains the data produced by the
        /// query; never <code>null</code> 
        /// </returns>
        internal CompositeDataReader ExecuteQuery()
        {
            if ( logger.IsInfoEnabled )
            {
                logger.info("PreparedStatement.ExecuteQuery()");
            }

            // execute query
            if ( Execute() == false && IsCall() == false )
            {
                // Execute returned false, meaning no result set, and the statement is not a call;
                // for a call the check is skipped and GetResultSet is used anyway.
                throw new Composite.Data.Common.SQLException(msg(Composite.Data.Common.ADONetMessageKeysFields.MissingResultSet));
            }

            // Reads the result set that Execute left behind; Execute must run first.
            return GetResultSet();
        }

        /// <summary>
        /// Executes the SQL statement in this PreparedStatement object,
        /// which must be an SQL INSERT, UPDATE or DELETE statement;
        /// or an SQL statement that returns nothing,
        /// such as a DDL statement. Call  getUpdateCount()
        /// to return the number of rows affected (for DML
        /// statements) or zero (for DDL statements).
        /// </summary>
        /// <returns> either the row count for INSERT, UPDATE or
        /// DELETE; or 0 for SQL statements that return nothing
        /// </returns>
        internal int ExecuteUpdate()
        {
            if ( logger.IsInfoEnabled )
            {
                logger.info("PreparedStatement.ExecuteUpdate()");
            }

            // execute
            if ( Execute() == true && IsCall() == false )
            {
                // Mirrors ExecuteQuery: a true result from Execute means a result set, which is an
                // error for an update unless the statement is a call.
                throw new Composite.Data.Common.SQLException(msg(Composite.Data.Common.ADONetMessageKeysFields.MissingUpdateCount));
            }
            
            // Returns the count that Execute recorded from the channel's result.
            return GetUpdateCount();
        }
        
        internal override void Cancel()
        {
            if ( logger.IsInfoEnabled )
            {
                logger.info("PreparedStatement.Cancel()");
            }
            
            base.Cancel();
                        
            // Base cancellation always runs, but the channel cancel is sent only once a prepare
            // has produced a request id. Cancel leaves requestIdOfPrepare set, so a later Execute
            // on the prepare path reuses it without preparing again.
            if ( requestIdOfPrepare == null )
            {
                return;
            }

            // The channel comes from the connection that owns this statement, the same one used to
            // prepare.
            ClientChannelConnection conn = GetConnectionImpl().GetChannel();

            try
            {
                conn.cancelnoclose(GetQueryTimeout(), requestIdOfPrepare);
            }
            catch ( System.IO.IOException e )
            {
                conn.getLogger().error(e);
                // Channel IOExceptions are logged on the channel's logger and rethrown as
                // SQLException, keeping only the message.
                throw new Composite.Data.Common.SQLException(e.Message);
            }            
        }

        private void PrepareCheck()
        {
            // Prepares at most once: later executions reuse requestIdOfPrepare until Close clears
            // it.
            if ( requestIdOfPrepare != null )
            {
                return;
            }

            // The prepare sends the placeholder-replaced SQL together with the key/type pairs from
            // GetInputTypes. The types in inputValues at the first prepare are the ones sent, and
            // later type changes are not sent again.
            Result result = GetConnectionImpl().GetChannel().prepare(GetQueryTimeout(),
                                                                      GetConnectionImpl().AutoCommit,
                                                                                               ReplacePlaceholder(GetSql()),
                                                                                               GetInputTypes());
                    
            requestIdOfPrepare = result.getRequestId();
            // Rows with the prepare result are kept as prepare metadata; a null row set leaves the
            // field unchanged.
            object[][] rows = result.getRows();
            if ( rows != null )
            {
                prepareMetaData = rows;
            }    
        }

        protected object[] GetInputTypes()
        {
            // Builds a flat array with two slots per input value: the key (the name if the
            // ParameterImpl has one, otherwise its index) followed by its type. For two indexed
            // values this gives [1, type1, 2, type2], in Hashtable enumeration order, which need
            // not follow the indexes.
            object[] inputTypes = new object[inputValues.Count * 2];
            int index = 0;

            foreach ( ParameterImpl p in inputValues.Values )
            {
                if (p.GetName() != null)
                    inputTypes[index++] = p.GetName();
                else
                    inputTypes[index++] = p.GetIndex();
                // The type is the one passed to SetObject as targetSqlType.
                inputTypes[index++] = p.GetCompositeDbType();
            }

            return inputTypes;
        }

        protected override object[] GetInputValues()
        {
            // Uses the same pair layout as GetInputTypes, but the second slot holds the value, so
            // for an unchanged table both arrays list the entries in the same order.
            object[] inputTypes = new object[inputValues.Count * 2];
            int index = 0;

            foreach ( ParameterImpl p in inputValues.Values )
            {
                if (p.GetName() != null)
                    inputTypes[index++] = p.GetName();
                else
                    inputTypes[index++] = p.GetIndex();
                // Values may be null; they are sent as they are.
                inputTypes[index++] = p.GetValue();
            }

            return inputTypes;
        }

        internal virtual void ClearParameters()
        {
            if ( logger.IsInfoEnabled )
            {
                logger.info("PreparedStatement.ClearParameters()");
            }
            
            // The parameter collection reference is dropped as well. The prepared request id is
            // kept, so values can be set again without a new prepare.
            inputValues.Clear();
            parameters = null;
        }
        
        internal override void Close()
        {                        
            if ( logger.IsInfoEnabled )
            {
                logger.info("PreparedStatement.Close()");
            }

            // Base close runs first, then the parameters are cleared, and then the prepared
            // request is cancelled on the channel and its id forgotten.
            base.Close();
            
            ClearParameters();
            
            if ( requestIdOfPrepare != null )
            {
                ClientChannelConnection conn = GetConnectionImpl().GetChannel();

                try
                {
                    conn.cancel(GetQueryTimeout(), requestIdOfPrepare);
                }
                catch ( System.IO.IOException e )
                {
                    conn.getLogger().error(e);
                    throw new Composite.Data.Common.SQLException(e.Message);
                }
                
                // Reached only when cancel did not throw; after an IOException the id stays set.
                requestIdOfPrepare = null;
            }
        }
                
        internal override bool Execute()
        {
            if ( logger.IsInfoEnabled )
            {
                logger.info("PreparedStatement.Execute()");
            }

            ExecuteCheck();

            // case 1, call statement
            if ( IsCallableStatement(GetSql()) == true )
            {
                // Call statements skip all three channel paths below.
                return ExecuteCallableStatement(GetSql());
            }
            
            ClientChannelConnection conn = GetConnectionImpl().GetChannel();
            
            try
            {
                if (conn.getLogger().IsInfoEnabled)
                {
                    conn.getLogger().info("PreparedStatement: incoming sql=`"+GetSql()+"`");
                }

                Result result;
            
                // EnableFastExec takes priority over prepare optimization. Neither fast path calls
                // PrepareCheck, so neither sets requestIdOfPrepare.
                if ( conn.Settings.EnableFastExec == true )
                {
                    // Sends the SQL text, the value pairs and the inputValues table in one
                    // request.
                    result = conn.execplan2(GetQueryTimeout(),
                                                             GetConnectionImpl().AutoCommit,
                                                             ReplacePlaceholder(GetSql()),
                                                             GetInputValues(),
                                                             inputValues);
                } 
                else                
                {
                    // The server capability is compared with the string "true", so any other
                    // value, including null, selects the prepare path.
                    if ( "true".Equals(conn.SupportPrepareOptimization) == true )
                    {
                        result = conn.execplan(GetQueryTimeout(),
                                                                                   GetConnectionImpl().AutoCommit,
                                                                                   ReplacePlaceholder(GetSql()),
                                                                                   GetInputValues(),
                                                                                   inputValues);
                    }
                    else
                    {
                        // Without prepare optimization the statement is prepared once, and each
                        // execution then sends only requestIdOfPrepare with the current values.
                        PrepareCheck();

                        // argument 'inputTypes' is not needed.
                        result = conn.execplan(GetQueryTimeout(),
                                    GetConnectionImpl().AutoCommit,
                                    requestIdOfPrepare,
                                    GetInputValues(),
                                    inputValues);
                    }
                }

                // ExecuteResult turns the channel result into this method's return value: true
                // when there is a result set, as ExecuteQuery and ExecuteUpdate expect.
                return ExecuteResult(result);
            }
            catch ( System.IO.IOException e )
            {
                conn.getLogger().error(e);
                throw new Composite.Data.Common.SQLException(e.Message);
            }
        }//Execute
      
        protected void SetObject(int parameterIndex, object x, int targetSqlType)
        {
            if ( logger.IsInfoEnabled )
            {
                logger.info("PreparedStatement.SetObject(" + parameterIndex.ToString()
				              + ", " + (x != null ? x.ToString() : null) + ", " + targetSqlType.ToString() + ") ");
            }

            // Hashtable.Add throws if this index was already set since the last ClearParameters,
            // so each index can be set only once per Parameters assignment.
            inputValues.Add(parameterIndex, new ParameterImpl(parameterIndex, targetSqlType, x));        
        }

        protected void SetObject(String parameterName, object x, int targetSqlType)
        {
            if ( logger.IsInfoEnabled )
            {
                logger.info("PreparedStatement.SetObject(" + parameterName
				              + ", " + (x != null ? x.ToString() : null) + ", " + targetSqlType.ToString() + ") ");
            }

            // Named values go into the same table, keyed by name instead of by index.
            inputValues.Add(parameterName, new ParameterImpl(parameterName, targetSqlType, x));        
        }
    }//class
}//namespace
