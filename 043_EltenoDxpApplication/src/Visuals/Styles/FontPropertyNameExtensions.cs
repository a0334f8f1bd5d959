/*
 * Extension methods that let callers read and write font properties through a plain PropertyName.
 * Each method casts the name to FontPropertyName and delegates to it, and throws an argument
 * exception when the name is not a font property. The read overloads take a Box, a style node, or
 * a parent node together with an indexed node; the indexed node is looked up by the parent, and
 * its result goes to another overload. The cached variants resolve the FontInfo first and then
 * convert it with ToCachedFont.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using INode = Elteno.Dxp.Framework.Styles.ContainmentModel.INode;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Styles
{
    static class FontPropertyNameExtensions
    {
        public static Drawing.SfFont GetCachedFontValue(this DocumentNode documentNode, PropertyName propertyName, INode parentNode, IIndexedNode indexedNode)
        {
            // The value that indexedNode returns for parentNode replaces the parent and index
            // pair, and the call is resolved by the overload that matches its type.
            return documentNode.GetCachedFontValue(propertyName, indexedNode[parentNode]);
        }

        public static Drawing.SfFont GetCachedFontValue(this DocumentNode documentNode, PropertyName propertyName, Box box)
        {
            // The font is merged from the box and the node's local value before it is converted to
            // a cached font.
            return documentNode.GetFontInfo(propertyName, box).ToCachedFont();
        }

        public static Drawing.SfFont GetCachedFontValue(this DocumentNode documentNode, PropertyName propertyName, INode styleNode)
        {
            return documentNode.GetFontInfo(propertyName, styleNode).ToCachedFont();
        }

        public static FontInfo GetFontInfo(this DocumentNode documentNode, PropertyName propertyName, INode parentNode, IIndexedNode indexedNode)
        {
            return documentNode.GetFontInfo(propertyName, indexedNode[parentNode]);
        }

        public static FontInfo GetFontInfo(this DocumentNode documentNode, PropertyName propertyName, Box box)
        {
            // The as-cast yields null for any property name that is not a font property, so
            // control reaches the throw below.
            var fontPropertyName = propertyName as FontPropertyName;
            if (fontPropertyName != null)
            {
                return fontPropertyName.GetFontInfo(documentNode, box);
            }
            // The message is built from the property name's string form.
            throw ExceptionHelper.Argument(String.Format("{0} is not a FontPropertyName", propertyName));
        }

        public static FontInfo GetFontInfo(this DocumentNode documentNode, PropertyName propertyName, INode styleNode)
        {
            var fontPropertyName = propertyName as FontPropertyName;
            if (fontPropertyName != null)
            {
                return fontPropertyName.GetFontInfo(documentNode, styleNode);
            }
            throw ExceptionHelper.Argument(String.Format("{0} is not a FontPropertyName", propertyName));
        }

        public static void SetFont(this DocumentNode documentNode, PropertyName propertyName, FontInfo fontInfo)
        {
            var fontPropertyName = propertyName as FontPropertyName;
            if (fontPropertyName != null)
            {
                // Stores the given FontInfo as it is; passing null clears the local value, just as
                // ClearFontPropertiesInSubtree does.
                documentNode.SetNullableProperty(fontPropertyName, fontInfo);
                return;
            }
            throw ExceptionHelper.Argument(String.Format("{0} is not a FontPropertyName", propertyName));
        }

        public static void SetFontValue(this DocumentNode documentNode, PropertyName propertyName, Drawing.SfFont font)
        {
            var fontPropertyName = propertyName as FontPropertyName;
            if (fontPropertyName != null)
            {
                // The FontPropertyName overload wraps the font in a new FontInfo before storing
                // it.
                fontPropertyName.SetFontValue(documentNode, font);
                return;
            }
            throw ExceptionHelper.Argument(String.Format("{0} is not a FontPropertyName", propertyName));
        }
    }
}
