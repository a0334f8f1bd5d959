using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
    /// <summary>
    /// No JSON converter is applied here, so unlike the enums above this one serializes as a number
    /// by default and its member order matters.
    /// </summary>
    enum FormattingOperations
    {
        /// <summary>
        /// Reset is 0 and therefore the default value.
        /// </summary>
        Reset,
        Set
    }

    /// <summary>
    /// Interface containing the axis property formatting facility.
    /// </summary>
    interface IAxisFormatting
    {

        /// <summary>
        /// Gets or sets the function(deleage) returning a DataFormatterBase instance containing formatting settings
        /// for formatting axis properties
        /// </summary>
        Func<DataFormatterBase> GetFormatter { get; set; }
        /// <summary>
        /// Gets or sets the delegate setting new formatting settings
        /// </summary>
        Action<DataFormatterBase, FormattingTypes, DataType> SetFormatter { get; set; }

        /// <summary>
        /// Method that returns the formatting node for an axis property depending on the key identifying it
        /// </summary>
        /// <param name="key"></param>
        /// <returns>Formatting node or null if formatting is not to be used</returns>
        FormattingNode GetFormattingNode(AxisFormattingKey key);
        /// <summary>
        /// A function translating a merge key string to one of the formatting key enum
        /// </summary>
        /// <param name="mergeKey"></param>
        /// <returns>Category key or null if there is none</returns>
        CategoryKey MergeKeyToCategoryKey(string mergeKey);
        /// <summary>
        /// The dock node for the axis
        /// </summary>
        DocumentNode Node { get; }
        /// <summary>
        /// Property for returning a reference to the scale axis if there are sub axes
        /// </summary>
        ScaleAxisBase ScaleAxis { get; }
    }
}
