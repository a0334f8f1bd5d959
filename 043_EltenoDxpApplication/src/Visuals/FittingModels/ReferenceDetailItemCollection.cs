/*
 * Holds the detail items shown for a reference item and keeps its result-variable details in step
 * with a list of names. Synchronization removes result-variable details whose names are no longer
 * listed, updates the data type of the ones kept, appends details for new names, then applies any
 * default formatter. Other detail types in the collection are left untouched.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Formatters;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{

	/// <summary>
	/// Represents a collection of ReferenceDetailItems
	/// </summary>
	[ApiVersion("2.1.0"), Serializable, PersistenceVersion(3, 0)]
	public sealed class ReferenceDetailItemCollection : DocumentNodeListBase<ReferenceDetailItem>
	{
		[DoNotUseOutsideAssembly]
		internal ReferenceDetailItemCollection()
		{
		}

		/// <summary>
		/// Matches the exact runtime type, so an instance of a subclass of T is not returned; gives
		/// null when nothing matches.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal T GetDetail<T>() where T : ReferenceDetailItem
		{
			foreach (var item in this)
			{
				if (item.GetType() == typeof(T))
					return item as T;
			}
			return default(T);
		}

		/// <summary>
		/// Adds a ReferenceDetailItem.
		/// </summary>
		/// <param name="referenceItemDetail">The ReferenceDetailItem to add.</param>
		[DoNotUseOutsideAssembly]
		internal void Add(ReferenceDetailItem referenceItemDetail)
		{
			Robustness.ValidateArgumentNotNull("referenceItemDetail", referenceItemDetail);
			InternalAdd(referenceItemDetail);
		}

		/// <summary>
		/// Clears the collection.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void Clear()
		{
			InternalClear();
		}

		[DoNotUseOutsideAssembly]
		internal void SynchronizeReferenceVariableDetails(ResultVariableCollection resultVariables, ResultVariableDetailsInfo detailsInfo)
		{
			Dictionary<string, ResultVariableReferenceItemDetail> existingItems = new Dictionary<string, ResultVariableReferenceItemDetail>();

			// Walks backwards so that removing at i does not shift the indices still to be
			// visited.
			for (int i = this.Count - 1; i >= 0; i--)
			{
				var detail = this[i] as ResultVariableReferenceItemDetail;
				if (detail != null)
				{
					if (!detailsInfo.Names.Contains(detail.ResultVariableName))
					{
						this.InternalRemoveAt(i);
					}
					else
					{
						// Dictionary.Add throws if two kept details carry the same result variable
						// name.
						existingItems.Add(detail.ResultVariableName, detail);
					}
				}
			}

			foreach (string detailName in detailsInfo.Names)
			{
				ResultVariable rv = resultVariables[detailName];
				ResultVariableReferenceItemDetail rvri = null;

				if (existingItems.ContainsKey(detailName))
				{
					rvri = existingItems[detailName];
					if (rv.DataType != rvri.ResultVariableDataType)
					{
						rvri.ResultVariableDataType = rv.DataType;
					}
				}
				else
				{
					// New details go to the end, after every kept item, in the order of
					// detailsInfo.Names.
					rvri = new ResultVariableReferenceItemDetail(rv);
					InternalAdd(rvri);
				}
				IDataFormatter df = detailsInfo.GetDefaultFormatter(detailName);
				// A null default keeps whatever formatter the detail already has; the Formatter
				// setter throws InvalidOperationException when the detail does not support
				// formatters.
				if (df != null)
				{
					rvri.Formatter = df;
				}
			} 
		}

		internal ReferenceDetailItemCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

	}
}
