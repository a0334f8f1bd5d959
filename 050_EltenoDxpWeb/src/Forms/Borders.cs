/*
 * Builds CSS border declarations from up to four separately configured sides and applies them
 * either to a server-side tag control's style or as a client-side jQuery css call. Each side is
 * created on first access with a callback that sets Dirty whenever its width or color actually
 * changes. Apply and ApplyToClientSide both draw from GetCss, which collapses to a single border
 * shorthand when all four sides exist and match.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.HtmlControls;
using Elteno.Dxp.Web.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace Elteno.Dxp.Web.Forms
{
    [DoNotUseOutsideAssembly]
    internal sealed class Borders
    {
        /// <summary>
        /// A side stays null until its property is read, and the null checks in CausesOffset,
        /// IsModified, AllSame and GetCss use that to tell untouched sides apart.
        /// </summary>
        private Border bottom;
        private Border left;
        private Border right;
        private Border top;

        public Border Bottom
        {
            get
            {
                return this.bottom ?? (this.bottom = new Border(this.SetDirty));
            }
        }

        /// <summary>
        /// True as soon as the left or top side has been created, whatever its width, so merely
        /// reading Left or Top makes this true.
        /// </summary>
        public bool CausesOffset
        {
            get
            {
                return ((this.left != null) || (this.top != null));
            }
        }

        /// <summary>
        /// SetDirty sets this to true when any side changes, and nothing in this class clears it.
        /// </summary>
        public bool Dirty { get; set; }


        /// <summary>
        /// Reflects creation rather than content, so reading any side property makes this true even
        /// if that side keeps width 0.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return ((((this.left != null) || (this.top != null)) || (this.right != null)) || (this.bottom != null));
            }
        }

        public Border Left
        {
            get
            {
                return this.left ?? (this.left = new Border(this.SetDirty));
            }
        }

        public Border Right
        {
            get
            {
                return this.right ?? (this.right = new Border(this.SetDirty));
            }
        }

        public Border Top
        {
            get
            {
                return this.top ?? (this.top = new Border(this.SetDirty));
            }
        }


        public void Apply(HtmlTagControl control)
        {
            // Writes through the string indexer, so an existing entry with the same CSS name is
            // overwritten and other entries are left in place.
            foreach (KeyValuePair<string, string> pair in this.GetCss())
            {
                control.Style[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Example: with only Left set to width 2, controlId "chart" gives a css call on '#chart'
        /// with a single 'border-left' entry holding GetCssValue's text. With no side wider than 0,
        /// the object literal is empty.
        /// </summary>
        public ScriptChange ApplyToClientSide(string controlId)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("$('#{0}').css(", controlId);
            builder.Append('{');
            bool isFirst = true;
            foreach (KeyValuePair<string, string> pair in this.GetCss())
            {
                if (!isFirst)
                {
                    builder.Append(',');
                }
                else
                {
                    isFirst = false;
                }
                builder.AppendFormat("'{0}':'{1}'", pair.Key, pair.Value);
            }
            builder.Append("});");
            return new ScriptChange(builder.ToString());
        }

        /// <summary>
        /// Creates all four sides, so afterwards AllSame holds. A width above 0 then yields one
        /// border shorthand, and width 0 yields no declarations at all.
        /// </summary>
        public void SetAll(int width, Color color)
        {
            this.Left.Width = width;
            this.Left.Color = color;
            this.Top.Width = width;
            this.Top.Color = color;
            this.Right.Width = width;
            this.Right.Color = color;
            this.Bottom.Width = width;
            this.Bottom.Color = color;
        }

        /// <summary>
        /// True only when all four sides exist and share width and color; a missing side makes it
        /// false even if the others match.
        /// </summary>
        private bool AllSame()
        {
            if (((this.left != null) && (this.top != null)) && ((this.right != null) && (this.bottom != null)))
            {
                if (((this.left.Width != this.top.Width) || (this.left.Width != this.right.Width)) ||
                    (this.left.Width != this.bottom.Width))
                {
                    return false;
                }
                if (((this.left.Color != this.top.Color) || (this.left.Color != this.right.Color)) ||
                    (this.left.Color != this.bottom.Color))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        private IEnumerable<KeyValuePair<string, string>> GetCss()
        {
            // The shorthand also needs a width above 0. Four matching sides of width 0 fall to the
            // else branch, where every side is skipped, so nothing is emitted.
            if (this.AllSame() && (this.left.Width > 0))
            {
                yield return new KeyValuePair<string, string>("border", this.left.GetCssValue());
            }
            else
            {
                // Sides are yielded in left, top, right, bottom order, and a side that exists with
                // width 0 gives no entry.
                if ((this.left != null) && (this.left.Width > 0))
                {
                    yield return new KeyValuePair<string, string>("border-left", this.left.GetCssValue());
                }
                if ((this.top != null) && (this.top.Width > 0))
                {
                    yield return new KeyValuePair<string, string>("border-top", this.top.GetCssValue());
                }
                if ((this.right != null) && (this.right.Width > 0))
                {
                    yield return new KeyValuePair<string, string>("border-right", this.right.GetCssValue());
                }
                if ((this.bottom != null) && (this.bottom.Width > 0))
                {
                    yield return new KeyValuePair<string, string>("border-bottom", this.bottom.GetCssValue());
                }
            }
        }

        private void SetDirty()
        {
            this.Dirty = true;
        }

        public sealed class Border
        {
            /// <summary>
            /// The owner's callback, invoked only when the new value differs and before that value
            /// is stored.
            /// </summary>
            private readonly Action setDirty;
            private int width;
            /// <summary>
            /// Starts transparent, so a side that is given only a width renders a transparent
            /// border.
            /// </summary>
            private Color color = Color.Transparent;

            public Border(Action setDirty)
            {
                this.setDirty = setDirty;
            }

            public Color Color
            {
                get
                {
                    return this.color;
                }
                set
                {
                    if (this.color != value)
                    {
                        this.setDirty();
                    }
                    this.color = value;
                }
            }

            public int Width
            {
                get
                {
                    return this.width;
                }
                set
                {
                    // Negative widths throw before any state changes, so neither Dirty nor the
                    // stored width is touched.
                    Robustness.ValidateArgumentNotNegative("value", value);
                    if (this.width != value)
                    {
                        this.setDirty();
                    }
                    this.width = value;
                }
            }


            public string GetCssValue()
            {
                // Formats with the invariant culture: width 3 gives "3px solid " followed by the
                // JavaScript color string.
                return Localization.FormatInvariant("{0}px solid {1}", new object[] { this.Width, Elteno.Dxp.Web.Utilities.ColorTranslator.ConvertToJavaScriptColor(this.Color) });
            }
        }
    }
}
