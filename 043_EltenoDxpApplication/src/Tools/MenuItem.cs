/*
 * Base for menu entries with fixed text, tooltip, image and priority. Entries sort by ascending
 * priority, then by ordinal text; subclasses refine this by overriding CompareToCore.
 */
using System;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Tools {
	internal class MenuItem : IComparable<MenuItem> {
        private readonly String text;
        private readonly String toolTipText;
        private readonly SfImage image;
        private readonly UInt16 priority;
            
        public SfImage Image
            => this.image;

        public String ToolTipText
            => this.toolTipText;

        public String Text
            => this.text;

        public UInt16 Priority
            => this.priority;

        protected MenuItem(String text, String toolTipText, SfImage image, UInt16 priority) {
            this.text = text;
            this.toolTipText = toolTipText;
            this.image = image;
            this.priority = priority;
        }

        /// <summary>
        /// Copy constructor used by subclass clone constructors; it copies the four fields as they
        /// are.
        /// </summary>
        protected MenuItem(MenuItem clone) {
            this.text = clone.text;
            this.toolTipText = clone.toolTipText;
            this.image = clone.image;
            this.priority = clone.priority;
        }

        /// <summary>
        /// Routed through the virtual CompareToCore so a subclass can refine ordering behind the
        /// same IComparable entry point.
        /// </summary>
        public Int32 CompareTo(MenuItem other)
            => this.CompareToCore(other);

        protected virtual Int32 CompareToCore(MenuItem other) {
            if (this.Equals(other)) {
                return 0;
            }
            if (null == other) {
                return -1;
            }
            // Lower priority sorts first: 10 against 20 gives a negative result.
            var result = this.priority.CompareTo(other.priority);
            if (0 != result) {
                return result;
            }

            if (null != this.text) {
                result = String.Compare(this.text, other.text, StringComparison.Ordinal);
                if (0 != result) {
                    return result;
                }
            }
            if (null != other.text) {
                result = String.Compare(other.text, this.text, StringComparison.Ordinal);
                if (0 != result) {
                    return result;
                }
            }

            return this.GetHashCode().CompareTo(this.GetHashCode());
        }
	}
}
