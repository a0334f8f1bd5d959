using System;
using System.Collections;
using System.Data;
using Composite.Data.Common;

namespace Composite.Data.CompositeClient
{
	/// <summary> 
	/// Implements the callableStatement interface.
	/// </summary>
	internal sealed class CallableStatement:PreparedStatement
	{
		private readonly System.Collections.Hashtable outputTypes;

		/// <summary> The Constructor. Sets up the table of registered output parameters.
		/// </summary>
		internal CallableStatement(CompositeCommand command):base(command)
		{
			outputTypes = new System.Collections.Hashtable();
		}

		internal override CompositeParameterCollection Parameters
		{
			get { return parameters; }
			set
			{
				ClearParameters();

				CompositeParameterCollection parameterColl = value;

				OrderParameterIndex(parameterColl);

				foreach (CompositeParameter compParam in parameterColl)
				{
					if (compParam.ParameterName == null || compParam.ParameterName == string.Empty)
					{
						// Every parameter must be named, including input-only ones.
						throw new UnexpectedException(Statement.rb.msg(ADONetMessageKeysFields.ParameterNamesRequirement));
					}

					// Output, InputOutput and ReturnValue parameters are all registered with their
					// type so the server can return them.
					if (compParam.Direction != ParameterDirection.Input)
						RegisterOutParameter(compParam.ColumnIndex, compParam.CompositeDbType);

					// Only parameters that carry an input value are bound; output-only and return
					// values are just registered.
					if (compParam.Direction == ParameterDirection.InputOutput || compParam.Direction == ParameterDirection.Input)
						SetObject(compParam.ColumnIndex, compParam.Value, (int)compParam.CompositeDbType);
				}

				parameters = parameterColl;
			}
		}

		protected override object[] GetOutputTypes()
		{
			// The result is a flat array of index and type pairs, in Hashtable order, which is not
			// parameter order.
			object[] outTypesArray = new object[outputTypes.Count * 2];
			int i = 0;
			foreach(ParameterImpl param in outputTypes.Values)
			{
				outTypesArray[i++] = param.GetIndex();
				outTypesArray[i++] = param.GetCompositeDbType();
			}
			return outTypesArray;
		}

		/// <summary>
		/// Clears the parameters and the registered output types.
		/// </summary>
		internal override void ClearParameters()
		{
			if (logger.IsInfoEnabled)
				logger.info("CallableStatement.ClearParameters()");
			base.ClearParameters();
			// The output registrations are cleared together with the base parameters, so a new
			// parameter set does not carry old output types forward.
			outputTypes.Clear();
		}
		
		/// <summary> 
		/// Register the OUT parameter by the index providing its OUT type.
		/// </summary>
		/// <param name="parameterIndex">
		/// index of the output parameter.
		/// </param>
		/// <param name="sqlType">
		/// Type of the OUT parameter.
		/// </param>
		internal void RegisterOutParameter(System.Int32 parameterIndex, CompositeDbType sqlType)
		{
			// Hashtable.Add throws on a duplicate key, so registering the same index twice without
			// clearing fails.
			outputTypes.Add(parameterIndex, new ParameterImpl(parameterIndex, (int)sqlType));
		}
		
		/// <summary> 
		/// Register the OUT parameter by the name providing its OUT type.
		/// </summary>
		/// <param name="parameterName">
		/// Name of the OUT parameter.
		/// </param>
		/// <param name="sqlType">
		/// Type of the OUT parameter.
		/// </param>
		internal void RegisterOutParameter(string parameterName, CompositeDbType sqlType)
		{
			// Names and indexes share one table; registering the same name twice throws, like a
			// repeated index.
			outputTypes.Add(parameterName, new ParameterImpl(parameterName, (int)sqlType));
		}
	}
}
