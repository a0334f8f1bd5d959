using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    /// Wrapper class for type identifier.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoTypeIdentifierWrapper : IEltenoTypeIdentifier
    {
        /// <summary>
        /// Gets or sets TypeIdentifier object which will be used for EltenoTypeIdentifierWrapper object.
        /// </summary>
        private readonly TypeIdentifier typeIdentifier;

        /// <summary>
        /// Initializes a new instance of the <see cref="EltenoTypeIdentifierWrapper"/> class.
        /// </summary>
        /// <param name="typeIdentifier">TypeIdentifier object that will be used for wrapper object.</param>
        public EltenoTypeIdentifierWrapper(TypeIdentifier typeIdentifier)
        {
            this.typeIdentifier = typeIdentifier;
        }

        /// <summary>
        /// Gets type identifier description.
        /// </summary>
        public string Description
        {
            get { return this.typeIdentifier.Description; }
        }

        /// <summary>
        /// Gets type identifier display name.
        /// </summary>
        public string DisplayName
        {
            get { return this.typeIdentifier.DisplayName; }
        }

        /// <summary>
        /// Gets type identifier name.
        /// </summary>
        public string Name
        {
            get { return this.typeIdentifier.Name; }
        }

        /// <summary>
        /// Gets currently selected type identifier of a filter or visual object wrapper.
        /// </summary>
        public object TypeIdentifier
        {
            // The raw TypeIdentifier is exposed as object so that callers of the interface do not
            // depend on its type.
            get { return this.typeIdentifier; }
        }

        /// <summary>
        /// Equality operator for the current <typeparamref name="IEltenoTypeIdentifier"/> object.
        /// </summary>
        /// <param name="id1">First id.</param>
        /// <param name="id2">Second id.</param>
        /// <returns>True if the current <typeparamref name="EltenoTypeIdentifierWrapper"/> object is equals the other <typeparamref name="EltenoTypeIdentifierWrapper"/> object, otherwise false.</returns>
        public static bool operator ==(EltenoTypeIdentifierWrapper id1, EltenoTypeIdentifierWrapper id2)
        {
            // Two wrappers are equal when their Name values match, even if they wrap different
            // identifier instances.
            if (!ReferenceEquals(id1, null) && !ReferenceEquals(id2, null))
            {
                return id1.Name == id2.Name;
            }
            else
            {
                // When one side is null, the result is true only if both are null.
                return ReferenceEquals(id1, null) && ReferenceEquals(id2, null);
            }
        }

        /// <summary>
        /// Inequality operator for the current <typeparamref name="IEltenoTypeIdentifier"/> object.
        /// </summary>
        /// <param name="id1">First id.</param>
        /// <param name="id2">Second id.</param>
        /// <returns>True if the current <typeparamref name="EltenoTypeIdentifierWrapper"/> object is not equals the other <typeparamref name="EltenoTypeIdentifierWrapper"/> object, otherwise false.</returns>
        public static bool operator !=(EltenoTypeIdentifierWrapper id1, EltenoTypeIdentifierWrapper id2)
        {
            return !(id1 == id2);
        }

        /// <summary>
        /// ToString method.
        /// </summary>
        /// <returns>Object string.</returns>
        public override string ToString()
        {
            return this.typeIdentifier.ToString();
        }

        /// <summary>
        /// The default hash function.
        /// </summary>
        /// <returns>Generated hashcode.</returns>
        public override int GetHashCode()
        {
            // The hash comes from the wrapped identifier, while == compares only Name. Keep the
            // two consistent before using these wrappers as dictionary keys.
            return this.typeIdentifier.GetHashCode();
        }

        /// <summary>
        /// Compares if two IEltenoTypeIdentifiers are equal.
        /// </summary>
        /// <param name="other">IEltenoTypeIdentifier to compare to.</param>
        /// <returns>True if they are equal.</returns>
        public bool Equals(IEltenoTypeIdentifier other)
        {
            // Equals(IEltenoTypeIdentifier) returns false for any implementation other than
            // EltenoTypeIdentifierWrapper, because the as cast gives null.
            return this.EqualsInternal(other);
        }

        /// <summary>
        /// Determines whether the specified <paramref name="obj"/> object is equal to the current <paramref name="obj"/>.
        /// </summary>
        /// <param name="obj">The object to compare with the current.</param>
        /// <returns>True if the specified object is equal to the current object; otherwise false.</returns>
        public override bool Equals(object obj)
        {
            // A non-wrapper object becomes null, so the comparison is false unless this instance
            // is null, which cannot happen here.
            return this == obj as EltenoTypeIdentifierWrapper;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>True if the specified object is equal to the current object; otherwise false.</returns>
        private bool EqualsInternal(object obj)
        {
            return this == obj as EltenoTypeIdentifierWrapper;
        }
    }
}
