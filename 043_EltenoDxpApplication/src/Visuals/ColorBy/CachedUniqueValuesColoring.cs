/*
 * Caches a categorical color rule's distinct values grouped by data type and maps them onto one
 * flat index range. Types keep the order Create first met them, values keep their order within a
 * type, and one extra final index stands for the null category. GetCategoryAndDataType and
 * GetIndexOfCategoryKey walk this same ordering in opposite directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.ColorBy
{
    internal sealed class CachedUniqueValuesColoring
    {        
        private readonly List<DataType> colorValueOrder;
        private readonly Dictionary<DataType, List<object>> colorValues;
        private readonly int count;

        public int Count { get { return count; } }

        public CachedUniqueValuesColoring(
            Dictionary<DataType, List<object>> colorValues,
            List<DataType> colorValueOrder )
        {            
            this.colorValues = colorValues;
            this.colorValueOrder = colorValueOrder;
            var cnt = 0;
            foreach( var list in this.colorValues.Values )
            {
                cnt += list.Count;
            }
            // The extra slot is the null category at index Count - 1. Example: String [a, b] then
            // Integer [1, 2, 3] gives Count 6, with indices 0-1 for a and b, 2-4 for 1 to 3, and 5
            // for null.
            ++cnt;
            count = cnt;
        }

        public static CachedUniqueValuesColoring Create( CategoricalColorRule catRule )
        {
            var pdm = catRule.GetAncestor<Visualization>().PlotDataModel;
            if( pdm.IsAwaitingStreamingData() )
            {
                // Returns null while the plot data is still awaiting streaming data, so callers
                // must handle a missing cache.
                return null;
            }

            var colorValues = new Dictionary<DataType, List<object>>();
            var colorValueOrder = new List<DataType>();

            foreach( var value in pdm.GetRuleDistinctValues( catRule.Id, true ) )
            {
                var type = DataType.ToDataType( value.GetType() );

                if( !colorValueOrder.Contains( type ) )
                {
                    colorValueOrder.Add( type );
                    colorValues[type] = new List<object>();
                }

                colorValues[type].Add( value );
            }

            return new CachedUniqueValuesColoring(colorValues, colorValueOrder);
        }

        public void GetCategoryAndDataType( int valueIndex, out CategoryKey categoryKey, out DataType type )
        {
            if( valueIndex < 0 || valueIndex >= Count )
            {
                throw ExceptionHelper.Argument( "Value index out of range.");
            }

            if( valueIndex == Count - 1 )
            {
                type = DataType.Undefined;
                categoryKey = new CategoryKey( new object[]{null} );
                return;
            }

            int count = 0;

            foreach( var valueType in colorValueOrder )
            {
                // Subtracting the running total gives the position inside this type's list; in the
                // example, index 3 passes String's two values and lands on the Integer value 2.
                if( valueIndex < (count + colorValues[valueType].Count) )
                {
                    categoryKey = new CategoryKey(new object[]{colorValues[valueType][valueIndex - count]});
                    type = valueType;
                    return;
                }
                
                count += colorValues[valueType].Count;
            }

            // Reached only if the order list and the dictionary disagree, since each in-range
            // index below Count - 1 falls within some type's list.
            throw new InvalidOperationException( "Value index error." );
        }

        public int GetIndexOfCategoryKey( CategoryKey categoryKey )
        {
            if( categoryKey.Equals( new CategoryKey( new object[]{null} ) ) )
            {
                return Count - 1;
            }

            int count = 0;

            foreach( var valueType in colorValueOrder )
            {
                var listKeys = colorValues[valueType];
                for( int i = 0; i < listKeys.Count; i++ )
                {
                    // The first matching position in the walk is returned; a key matching no
                    // cached value falls through to -1.
                    if( categoryKey.Equals( new CategoryKey( new object[]{listKeys[i]} ) ) )
                    {
                        return count + i;
                    }
                }
                count += colorValues[valueType].Count;
            }

            return -1;
        }

    }
}
