/*
 * Holds a DataSourceOutOfProcessExecutionMode together with a list of prompt model types. Both
 * values are read-only after construction.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import
{
    [DoNotUseOutsideAssembly]
    internal class DataSourceOutOfProcessExecutionInfo
    {
        private readonly DataSourceOutOfProcessExecutionMode mode;
        private readonly List<Type> promptModelTypes;

        /// <summary>
        /// This constructor supplies a new empty list, so PromptModelTypes is never null when it is
        /// used.
        /// </summary>
        public DataSourceOutOfProcessExecutionInfo(DataSourceOutOfProcessExecutionMode mode)
                : this(mode, new List<Type>())
        {
        }

        /// <summary>
        /// The list is stored as given, so later changes made by the caller show through
        /// PromptModelTypes.
        /// </summary>
        public DataSourceOutOfProcessExecutionInfo(DataSourceOutOfProcessExecutionMode mode, List<Type> promptModelTypes)
        {
            this.mode = mode;
            this.promptModelTypes = promptModelTypes;
        }

        public DataSourceOutOfProcessExecutionMode Mode
        {
            get
            {
                return this.mode;
            }
        }

        public List<Type> PromptModelTypes
        {
            get
            {
                return this.promptModelTypes;
            }
        }
    }
}
