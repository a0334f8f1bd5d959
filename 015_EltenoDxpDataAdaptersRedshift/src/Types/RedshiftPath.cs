using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data.Adapters.Redshift.Types
{
    /// <summary>
    /// A path taken through a nested (<see cref="Struct"/> or <see cref="Array"/>) data type.
    /// </summary>
    [DataContract]
    public class RedshiftPath
    {
        /// <summary>
        /// A path is a linked list from the leaf up to the root. Only the root may be a Table. A
        /// Table with a parent throws.
        /// </summary>
        public RedshiftPath(string identifier, IdentifierType type, RedshiftPath parent = null)
        {
            Identifier = identifier;
            if (type == IdentifierType.Table && parent != null)
            {
                throw new ArgumentException($"Only the first identifier can represent the base table in a {nameof(RedshiftPath)}");
            }
            Parent = parent;
            Type = type;
        }

        /// <summary>
        /// The parent path, or <c>null</c> for the first identifier.
        /// </summary>
        [DataMember]
        public RedshiftPath Parent { get; }

        /// <summary>
        /// The identifier itself (an attribute or array).
        /// </summary>
        [DataMember]
        public string Identifier { get; }

        /// <summary>
        /// The type of the identifier, e.g. attribute, array or table.
        /// </summary>
        [DataMember]
        public IdentifierType Type { get; }

        /// <summary>
        /// The closest array or table <see cref="RedshiftPath"/> including this one, or <c>null</c> if there is none.
        /// </summary>
        public RedshiftPath ClosestTableAncestorInclusive => IsTableOrArray ? this : Parent?.ClosestTableAncestorInclusive;

        /// <summary>
        /// The closest array or table <see cref="RedshiftPath"/> excluding this one, or <c>null</c> if there is none.
        /// </summary>
        public RedshiftPath ClosestTableAncestorExclusive => Parent?.ClosestTableAncestorInclusive;

        /// <summary>
        /// The post array identifiers as a sequence.
        /// </summary>
        public IEnumerable<string> PostTableIdentifiersInclusive =>
            !IsTableOrArray ? (Parent?.PostTableIdentifiersInclusive ?? Array.Empty<string>()).Concat(new[] { Identifier }) : Array.Empty<string>();

        /// <summary>
        /// The post array identifiers as a sequence.
        /// </summary>
        public IEnumerable<string> PostTableIdentifiersExclusive => (Parent?.PostTableIdentifiersInclusive ?? Array.Empty<string>()).Concat(new[] { Identifier });

        /// <summary>
        /// The identifiers part of the underlying identifiers.
        /// </summary>
        public IEnumerable<string> Identifiers =>
            Parent != null ? Parent.Identifiers.Concat(new[] { Identifier }) : new[] { Identifier };

        /// <summary>
        /// The concatenated identifiers as a string, this is mainly useful when
        /// aliasing an underlying array identifiers.
        /// </summary>
        public string Alias => string.Join("#", Identifiers);

        /// <summary>
        /// Provides all <see cref="Array"/> <see cref="RedshiftPath">paths</see> that make up this <see cref="RedshiftPath"/>.
        /// </summary>
        public IEnumerable<RedshiftPath> ArrayPaths =>
            Parent != null ? 
                IsTableOrArray ? Parent.ArrayPaths.Concat(new[] { this }) 
                : Parent.ArrayPaths
                : Array.Empty<RedshiftPath>();

        /// <summary>
        /// Provides path with the ality instead of <see cref="Identifier">underlying identifiers</see> up until the first <see cref="Array"/> or the full path for <see cref="Struct">structs</see>.
        /// </summary>
        public IEnumerable<string> PathWithAliasExclusive 
        {
            get
            {
                var firstArrayAlias = ClosestTableAncestorExclusive?.Alias;
                // When there is no array or table ancestor, only the plain identifiers are used.
                // Otherwise the ancestor's '#'-joined alias comes first, e.g. alias "t#a" then
                // "x".
                return string.IsNullOrEmpty(firstArrayAlias) ? PostTableIdentifiersExclusive : (new[] { firstArrayAlias }).Concat(PostTableIdentifiersExclusive);
            }
        }

        /// <summary>
        /// Provides path with the ality instead of <see cref="Identifier">underlying identifiers</see> including the <see cref="Identifier">current identifier</see>.
        /// </summary>
        public IEnumerable<string> PathWithAliasInclusive
        {
            get
            {
                var firstArrayAlias = ClosestTableAncestorInclusive?.Alias;
                return string.IsNullOrEmpty(firstArrayAlias) ? PostTableIdentifiersInclusive : (new[] { firstArrayAlias }).Concat(PostTableIdentifiersInclusive);
            }
        }

        /// <summary>
        /// Provides a full SQL identifier string of a <see cref="Array"/> or <see cref="Struct"/> <see cref="RedshiftPath"/>.
        /// </summary>
        public string FullyQualifiedString => Parent != null ? Parent.FullyQualifiedString + "." + IdentifierWithArrayIndicators : IdentifierWithArrayIndicators;

        #region Private Members

        private bool IsTable => Type == IdentifierType.Table;

        private bool IsArray => Type == IdentifierType.Array;

        private bool IsTableOrArray => IsTable || IsArray;

        /// <summary>
        /// Only Array identifiers get brackets. Tables and attributes are written bare, e.g.
        /// t.[arr].x.
        /// </summary>
        private string IdentifierWithArrayIndicators => Type != IdentifierType.Table && IsTableOrArray ? '[' + Identifier + ']' : Identifier;

        #endregion Private Members

        #region Public Methods

        /// <summary>
        /// Creates a path from a set of identifiers and identifier types.
        /// </summary>
        /// <remarks>
        /// Example identifiers would be (<see cref="IdentifierType.Table"/>, "Table"), (<see cref="IdentifierType.Attribute"/>, "Address"), (<see cref="IdentifierType.Array"/>, "Phones").
        /// </remarks>
        /// <param name="identifiers">The identifiers.</param>
        /// <returns>The finished path.</returns>
        public static RedshiftPath CreatePath(params (IdentifierType, string)[] identifiers)
        {
            RedshiftPath result = null;
            foreach (var (type, identifier) in identifiers)
            {
                var newPath = new RedshiftPath(identifier, type, result);
                // This check never fires, because the constructor already throws for a Table with
                // a parent.
                if (newPath.IsTable && result != null)
                {
                    throw new ArgumentException("Only the first identifier can be a base table.");
                }

                result = newPath;
            }

            return result;
        }

        /// <summary>
        /// Creates a new <see cref="RedshiftPath"/> with the given base identifier above its root.
        /// </summary>
        /// <param name="baseIdentifier">The base identifier.</param>
        /// <returns>The new path.</returns>
        public RedshiftPath WithBaseIdentifier(RedshiftPath baseIdentifier)
        {
            // Rebuilds the whole chain with the given path attached as the parent of the old root,
            // so the column's own identifier stays and the original path is not modified.
            return Parent != null ? new RedshiftPath(Identifier, Type, Parent.WithBaseIdentifier(baseIdentifier)) : new RedshiftPath(Identifier, Type, baseIdentifier);
        }

        /// <summary>
        /// Checks if both paths are exactly the same.
        /// </summary>
        /// <param name="otherPath">The path to compare with.</param>
        /// <returns>If both paths are the same.</returns>
        public bool IsSameAs(RedshiftPath otherPath)
        {
            // Compares identifier and kind at every level, walking up through the parents. Paths
            // of different depth never match.
            return Identifier == otherPath.Identifier && IsTableOrArray.Equals(otherPath.IsTableOrArray) && IsTable.Equals(otherPath.IsTable) &&
                   (Parent != null || otherPath.Parent != null ? (Parent != null && otherPath.Parent != null && Parent.IsSameAs(otherPath.Parent)) : Parent == null && otherPath.Parent == null);
        }

        #endregion Public Methods
    }
}
