using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using INode = Elteno.Dxp.Framework.Styles.ContainmentModel.INode;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.Styles
{
    /// <summary>
    /// A StyledElement that acts as a box in the style hierarchy and provides style overrides 
    /// through a JsonBundle.
    /// This is a private class for the Elteno Platform. Use at own risk!
    /// </summary>
    internal class JsonOverrideBox : Box, IStyledPropertyOverride
    {
        /// <summary>
        /// Holds the CSS-style overrides consulted before the style sheet; the root constructor
        /// sets an empty bundle, the other constructors store whatever is passed in.
        /// </summary>
        private readonly JsonBundle overriddenProperties;

        /// <summary>
        /// Creates a new style box.
        /// </summary>
        /// <param name="styleNode">The style node that describes how this style box is related to 
        /// its parent box in the style mechanism.</param>
        /// <param name="parent">The parent box.</param>
        /// <param name="overriddenProperties">Style overrides to consider before anything else
        /// when looking up values.</param>
        /// <param name="overrideStyleSheet">An optional style sheet that will override the
        /// default one for this box and all its descendants.</param>
        /// <exception cref="ArgumentNullException">Is <paramref name="styleNode"/> is 
        /// <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">The <see cref="INode.Parent"/> property of 
        /// <paramref name="styleNode"/> is not the same instance as <paramref name="parent"/>.</exception>
        public JsonOverrideBox(INode styleNode, Box parent, JsonBundle overriddenProperties, StyleSheet overrideStyleSheet = null)
            : base(styleNode, parent, overrideStyleSheet)
        {
            this.overriddenProperties = overriddenProperties;
        }

        /// <summary>
        /// Creates a new style box.
        /// </summary>
        /// <param name="styleNode">An indexed node that can create the Node that describes how 
        /// this style box is related to its parent box in the style mechanism.</param>
        /// <param name="parent">The parent box.</param>
        /// <param name="overriddenProperties">Style overrides to consider before anything else
        /// when looking up values.</param>
        /// <param name="overrideStyleSheet">An optional style sheet that will override the
        /// default one for this box and all its descendants.</param>
        /// <exception cref="ArgumentNullException">Is <paramref name="styleNode"/> is 
        /// <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">The <see cref="INode.Parent"/> property of 
        /// <paramref name="styleNode"/> is not the same instance as <paramref name="parent"/>.</exception>
        public JsonOverrideBox(IIndexedNode styleNode, Box parent, JsonBundle overriddenProperties, StyleSheet overrideStyleSheet = null)
            : base(styleNode, parent, overrideStyleSheet)
        {
            this.overriddenProperties = overriddenProperties;
        }

        /// <summary>
        /// Creates a root style box.
        /// </summary>
        /// <param name="styleNode">The node that describes what css style this box has.</param>
        /// <param name="styleSheet">The root style sheet.</param>
        /// <exception cref="ArgumentNullException">Is <paramref name="styleNode"/> is 
        /// <see langword="null"/> or if <paramref name="styleSheet"/> is.</exception>
        /// <exception cref="ArgumentException">The <see cref="INode.Parent"/> property of 
        /// <paramref name="styleNode"/> is not <see langword="null"/> or if 
        /// <paramref name="styleSheet"/> is not a root style sheet, i.e. its 
        /// <see cref="StyleSheet.Parent"/> property is not <see langword="null"/>.</exception>
        protected JsonOverrideBox(INode styleNode, StyleSheet styleSheet)
            : base(styleNode, styleSheet)
        {
            this.overriddenProperties = new JsonBundle();
        }

        /// <summary>
        /// Tries each candidate CSS name in turn, so a side-specific entry such as
        /// "border-left-width" wins over a general "border-width" entry.
        /// </summary>
        bool IStyledPropertyOverride.TryGetValue<T>(StyledPropertyName<T> propertyName, out T value)
        {
            foreach (string cssName in GetCssNameWithGeneralizations(propertyName))
            {
                string cssValue;
                // A string entry is converted only when the target type is ColorInfo or an enum;
                // for other types the same name is still tried as float, int and raw object below.
                if (overriddenProperties.TryGet(cssName, out cssValue))
                {
                    Type targetType = typeof(T);

                    if (targetType == typeof(ColorInfo))
                    {
                        try
                        {
                            // A string that is not a valid CSS colour is caught and skipped, so a
                            // malformed entry falls through to the next lookup instead of
                            // throwing.
                            value = (T)(object)ColorInfo.FromCssColor(cssValue);
                            return true;
                        }
                        catch (ArgumentException)
                        { }
                    }

                    if (targetType.IsEnum)
                    {
                        try
                        {
                            // Enum names match case-insensitively, so "Solid" and "solid" give the
                            // same member; an unknown name is caught and the lookup carries on.
                            value = (T)Enum.Parse(targetType, cssValue, true);
                            return true;
                        }
                        catch (ArgumentException)
                        { }
                    }
                }

                float floatValue;
                // The typeof check comes first so the bundle is only asked for a float when the
                // property is declared as float.
                if (typeof(T) == typeof(float) && overriddenProperties.TryGet(cssName, out floatValue))
                {
                    value = (T)(object)floatValue;
                    return true;
                }

                int intValue;
                if (typeof(T) == typeof(int) && overriddenProperties.TryGet(cssName, out intValue))
                {
                    value = (T)(object)intValue;
                    return true;
                }

                // Last resort for any other type: the stored object is used only when it already
                // has type T, with no conversion.
                object objectValue = overriddenProperties.GetObject(cssName);
                if (objectValue is T)
                {
                    value = (T)objectValue;
                    return true;
                }
            }

            // Reached when no candidate name gave a usable value, so the caller falls back to the
            // style sheet.
            value = default(T);
            return false;
        }

        internal override JsonBundle GetElementCssBundle()
        {
            return overriddenProperties;
        }

        /// <summary>
        /// Yields the exact property name first, then its general shorthand if there is one; names
        /// not listed give only themselves.
        /// </summary>
        private static IEnumerable<string> GetCssNameWithGeneralizations<T>(StyledPropertyName<T> propertyName)
        {
            string cssName = propertyName.Internals.Name;

            yield return cssName;

            // Only border widths and colours fall back; every other side-specific name, radii
            // included, has no general form here.
            switch (cssName)
            {
                case "border-left-width":
                case "border-top-width":
                case "border-right-width":
                case "border-bottom-width":
                    yield return "border-width";
                    break;
                case "border-left-color":
                case "border-top-color":
                case "border-right-color":
                case "border-bottom-color":
                    yield return "border-color";
                    break;
            }
        }
    }
}
