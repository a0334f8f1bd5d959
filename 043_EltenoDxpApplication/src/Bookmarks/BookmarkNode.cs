using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Bookmarks
{
    /// <summary>
    /// Defines the base class for all elements that can be 
    /// part of a bookmark tree structure.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal abstract class BookmarkNode : DocumentNode
    {
        #region Property names

        /// <summary>
        /// Defines the property names for <see cref="BookmarkNode"/>.
        /// </summary>
        public abstract new class PropertyNames : DocumentNode.PropertyNames
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="PropertyNames"/> class.
            /// </summary>
            protected PropertyNames()
                : base()
            {
            }
            #endregion Constructors


            /// <summary>
            /// These names are the keys used in serialized data, so changing them breaks reading
            /// saved documents.
            /// </summary>
            public static PropertyName Expanded = CreatePropertyName("Expanded");
            public static PropertyName DisplayName = CreatePropertyName("DisplayName");
            public static PropertyName IsBroken = CreatePropertyName("IsBroken");

        }
        #endregion Property names

        #region Data members
        /// <summary>
        /// Undoable UI state recording whether the node is expanded in the tree. It starts
        /// collapsed and is persisted with the document.
        /// </summary>
        private readonly UndoableProperty<bool> expanded;
        #endregion Data members

        #region Properties

        internal bool Expanded
        {
            get
            {
                return expanded.Value;
            }
            set
            {
                 expanded.Value = value;
            }
        }



        /// <summary>
        /// Gets or sets the display name of this <see cref="BookmarkNode"/>.
        /// </summary>
        public abstract String DisplayName
        {
            get;
            set;
        }

		/// <summary>
		/// Gets a value indicating whether this <see cref="BookmarkNode" /> is broken.
		/// </summary>
		/// <value>
		/// True if the node is broken; false otherwise. 
		/// Use the <seealso cref="DisplayName" /> property to specify why the node is broken.
		/// </value>
		public abstract bool IsBroken
        {
            get;
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkNode"/> class.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal BookmarkNode()
        {
            base.CreateProperty(PropertyNames.Expanded, out expanded, false);

        }
        #endregion Constructors

        #region Serialization Members

        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkNode"/> class.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        internal BookmarkNode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Derived classes read their own properties after this base constructor has run, so
            // the base data comes first in both directions.
            base.DeserializeProperty(info, context, PropertyNames.Expanded, out expanded);
        }

        /// <summary>
        /// Returns the serialization data for this <see cref="BookmarkNode"/>.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        override protected void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Written in the same base-first order that the deserializing constructor reads.
            base.SerializeProperty(info, context, expanded);
        }
        #endregion Serialization Members
    }
}
