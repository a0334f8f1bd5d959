using System;
using System.ComponentModel;
using System.Globalization;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Predictives
{
    /// <summary>
    /// Description attribute whose text is read from the localized resources.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Initializes an instance of <see cref="LocalizableDescriptionAttribute"/>.
        /// The resourceKey is used to retrieve the language specific string from the resource file.
        /// </summary>
        /// <param name="resourceKey">The key to the language specific text used in the description.</param>
        public LocalizableDescriptionAttribute(string resourceKey) : 
            base(Resources.ResourceManager.GetString(resourceKey, CultureInfo.CurrentUICulture))
        {
        }
    }
}
