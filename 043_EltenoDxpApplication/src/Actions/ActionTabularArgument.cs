using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Actions.Dto;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Tabular data to external services.
	/// </summary>
	internal sealed class ActionTabularArgument : ActionArgument, IDisposable
	{
		private readonly string[] columnNames;
		/// <summary>
		/// This argument owns the view result and disposes it in Dispose.
		/// </summary>
		private readonly CxxViewResult viewResult;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="name">Name of argument.</param>
		/// <param name="columnNames">The names of the columns</param>
		/// <param name="viewResult">The view.</param>
		public ActionTabularArgument(string name, string[] columnNames, CxxViewResult viewResult)
			: base(name, true)
		{
			this.columnNames = columnNames;
			this.viewResult = viewResult;
		}

		/// <summary>
		/// Not allowed
		/// </summary>
		/// <returns></returns>
		public override string StringValue
		{
			get { throw new InvalidOperationException("Currently not allowed."); }
		}

		/// <summary>
		/// The view containing the data.
		/// </summary>
		public CxxViewResult CxxViewResult
		{
			get
			{
				return viewResult;
			}
		}

		/// <summary>
		/// Name of the view exported.
		/// </summary>
		public string ViewName
		{
			get
			{
				return viewResult.View.ViewName;
			}
		}

		/// <summary>
		/// Creates a dto object that is suitable to send to the client.
		/// </summary>
		/// <returns></returns>
		public override Argument ToUiDto()
		{
			// The client is sent only the view name, never the rows.
			return new Argument(Name, ArgumentValueType.TabularValue, ViewName);
		}

		/// <summary>
		/// Add data to a json bundle.
		/// </summary>
		/// <param name="bundle"></param>
		public override void AddToBundle(JsonBundle bundle)
		{
			// The reader doesn't own the view result, so disposing the reader leaves it open for
			// Dispose to release.
			using (var additionalValueReader = CxxViewReader.CreateNonOwningReader(CxxViewResult, null))
			{
				var dataRowBundles = new List<JsonBundle>();
				while (additionalValueReader.MoveNext())
				{
					var singleBundle = new JsonBundle();
					// Column i of the reader is written under columnNames[i], so the names must be
					// in the reader's column order and no longer than its column list.
					for (int i = 0; i < columnNames.Length; i++)
					{
						singleBundle.Add(columnNames[i], additionalValueReader.Columns[i].Cursor.CurrentDataValue.ValidValue);
					}
					dataRowBundles.Add(singleBundle);
				}
				// Every row becomes one JSON object, all rows under Name; with no rows the value
				// is an empty array.
				bundle.Add(Name, dataRowBundles.ToArray());
			}
		}

		/// <summary>
		/// Disposes viewResult.
		/// </summary>
		public void Dispose()
		{
			viewResult?.Dispose();
		}
	}
}
