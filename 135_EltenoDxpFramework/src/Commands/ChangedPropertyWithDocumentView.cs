/*
 * Pairs a changed property with the document view that was active and gives the pair value
 * equality, so two instances holding equal property and view compare equal and hash alike.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
    [DoNotUseOutsideAssembly]
    internal class ChangedPropertyWithDocumentView
    {
        private readonly DocumentView activeDocumentView;
        private readonly ChangedProperty changedProperty;

        public ChangedPropertyWithDocumentView(ChangedProperty changedProperty, DocumentView activeDocumentView)
        {
            this.changedProperty = changedProperty;
            this.activeDocumentView = activeDocumentView;
        }

        public DocumentView ActiveDocumentView { get { return activeDocumentView; } }
        public ChangedProperty ChangedProperty { get { return changedProperty; } }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Exact runtime type comparison, so an instance of a derived type never equals a base
            // instance even when the fields match.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ChangedPropertyWithDocumentView)obj);
        }

        public override int GetHashCode()
        {
            // Null fields contribute 0; for example, property hash 1 and view hash 2 give 1*397 +
            // 17*2 = 431.
            return (changedProperty != null ? changedProperty.GetHashCode() : 0) * 397 + 17 * (activeDocumentView != null ? activeDocumentView.GetHashCode() : 0);
        }

        protected bool Equals(ChangedPropertyWithDocumentView other)
        {
            // The static object.Equals counts two null fields as equal and one null as unequal
            // before calling the field's own Equals.
            return Equals(changedProperty, other.changedProperty) && Equals(activeDocumentView, other.activeDocumentView);
        }
    }
}
