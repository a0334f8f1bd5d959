/*
 * A query source over a view handle held in a CxxCreateViewResult, named by the handle's ViewName.
 * Its type-check context is built new from the given method registry, property registry and
 * session, with the handle added. The source reports no tables or views and cannot create a data
 * view. It takes part only by registering the handle into another context and metadata builder.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Data.Visuals
{
    internal class QuerySourceFromViewHandle : QuerySource
    {
        /// <summary>
        /// The handle is added to this source's own context at construction and to the caller's
        /// context in PopulateContexts.
        /// </summary>
        private readonly CxxCreateViewResult viewHandle;

     
        /// <summary>
        /// Create runs inside the base call, so the context holding the handle exists before this
        /// body stores the field.
        /// </summary>
        public QuerySourceFromViewHandle(CxxCreateViewResult viewHandle, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry, CxxSession session)
            : base(viewHandle.ViewName, Create(viewHandle, globalMethodRegistry, propertyRegistry, session))
        {
            this.viewHandle = viewHandle;
        }

       public override bool IsExternal
        {
            // The answer is always false, whatever the handle refers to.
            get { return false; }
        }

        /// <summary>
        /// Nothing is added, so a join or union that contains this source gets no tables or views
        /// from this side.
        /// </summary>
        public override void AddSources(HashSet<DataTable> sourceTables, HashSet<DataView2> sourceViews)
        {            
        }

        /// <summary>
        /// A data view is built from source tables and views, and the handle has neither (see
        /// <see cref="AddSources"/>); this source is only queried through <see cref="PopulateContexts"/>.
        /// </summary>
        public override DataView2 CreateView(DataTable mainTable, Query builder, Dictionary<AxisInformation, DataView2> hierarchyTables, Dictionary<AxisInformation, DataView2> hierarchyTablesInOverExpressions, IDictionary<string, DataTable> columnMarkerNameToTable, IList<DataSelection> additionalSelections, DataViewType dataViewType, bool gapFillingEnabled, bool onlyOneNonInteractiveSubset = false)
        {
            throw new NotSupportedException("A query source over a view handle cannot create a data view.");
        }

        public override void PopulateContexts(QualifiedTypeCheckContext context, MetadataBuilder metadata)
        {
            context.Add(this.viewHandle);
            // The session and method registry come from this source's own context, not from the
            // context argument; the last argument is null.
            metadata.Add(QualifiedTypeCheckContext.Session,
                 QualifiedTypeCheckContext.GlobalMethodRegistry, this.viewHandle, null);
        }

        /// <summary>
        /// Builds a context that knows about only this handle, using the registries and session
        /// that were passed in.
        /// </summary>
        private static QualifiedTypeCheckContext Create(CxxCreateViewResult viewHandle, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry, CxxSession session)
        {
            QualifiedTypeCheckContext context = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, session);
            context.Add(viewHandle);
            return context;
        }
    }
}
