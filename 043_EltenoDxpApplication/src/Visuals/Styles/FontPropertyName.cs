/*
 * A styled, inherited FontInfo property name that also carries a font category. Static helpers
 * collect the font property names registered for a node's runtime type, test whether any of them
 * hold a local value on one node or anywhere in a non-frozen subtree, and clear those values.
 * GetFontInfo works out the effective font: it starts from the style box's font and merges the
 * node's own value over it.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Styles
{
    sealed class FontPropertyName : StyledPropertyName<FontInfo>
    {
        readonly FontCategory fontCategory;

        internal FontPropertyName(string name, FontCategory fontCategory) :
            base(name, default(FontInfo), inherited: true, unit: null)
        {
            this.fontCategory = fontCategory;
        }

        public FontCategory FontCategory => this.fontCategory;

        public static IEnumerable<FontPropertyName> GetFontPropertyNames(Framework.DocumentModel.DocumentNode node)
        {
            // Only property names registered for the node's actual runtime type are considered,
            // and the non-font ones are dropped.
            return
                DocumentNode.GetPropertyNamesForType(node.GetType())
                    .Where(pn => pn is FontPropertyName)
                    .Cast<FontPropertyName>();
        }

        public static bool HasSetFontProperties(Framework.DocumentModel.DocumentNode node)
        {

            // A property counts as set only when the node holds a local nullable value; otherwise
            // the font comes from the style.
            return GetFontPropertyNames(node).Any(pn => node.GetNullableProperty(pn).HasValue);
        }

        public static bool SubtreeHasSetFontProperties(Framework.DocumentModel.DocumentNode root)
        {
            bool hasSetFontProperties = false;
            // Every non-frozen node is visited without stopping early, and the |= keeps the result
            // true once any node has a local font.
            root.ForEachNonFrozenNodeInSubTree<Framework.DocumentModel.DocumentNode>(node =>
            {
                hasSetFontProperties |= HasSetFontProperties(node);
            });
            return hasSetFontProperties;
        }

        public static void ClearFontPropertiesInSubtree(Framework.DocumentModel.DocumentNode root)
        {
            root.ForEachNonFrozenNodeInSubTree<Framework.DocumentModel.DocumentNode>(node =>
            {
                foreach (FontPropertyName propertyName in GetFontPropertyNames(node))
                {
                    // Storing null removes the local value, so the font falls back to the style
                    // and inheritance.
                    node.SetNullableProperty(propertyName, null);
                }
            });
        }

        public FontInfo GetFontInfo(Framework.DocumentModel.DocumentNode node, Framework.Styles.ContainmentModel.INode styleNode)
        {
            Box style = Box.CreatePath(styleNode, node);
            // Builds the style path from styleNode down to the node and locks it before handing it
            // to the Box overload.
            style.Lock();
            return GetFontInfo(node, style);
        }

        public FontInfo GetFontInfo(Framework.DocumentModel.DocumentNode node, Box box)
        {
            FontInfo styleFont = box.GetFontInfo();
            FontInfo? nodeFont = node.GetNullableProperty(this);
            // The local font is merged only when it is present and not IsNull; a node without its
            // own font returns the box font unchanged.
            if (nodeFont != null && nodeFont.HasValue == true && nodeFont.Value.IsNull == false)
            {
                styleFont = styleFont.Merge(nodeFont);
            }

            return styleFont;
        }

        public void SetFontValue(Framework.DocumentModel.DocumentNode node, Drawing.SfFont value)
        {
            // Wraps the font in a FontInfo and stores it as the node's local value.
            node.SetNullableProperty(this, new FontInfo(value));
        }
    }
}
