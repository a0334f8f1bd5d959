using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Internal;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [Serializable]
    [PersistenceVersion(11, 10)]
    internal abstract partial class LazyUndoableValueBase : PersistentObject
    {
        #region Constructors.

        protected LazyUndoableValueBase()
        {
        }
        protected LazyUndoableValueBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion

        #region Serialization methods.
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion

        #region Undo methods.

        // Called by the undo system. Return an undo runner object that calls Undo or Redo on this object.
        internal override IUndoRunner OnBeginUndoInfoConstruction(UndoInfo undoInfo)
        {
            return null;
        }

        // Called by the undo system. Second and third const arguments are OldVersion and NewVersion => no change.
        internal override void OnEndUndoInfoConstruction(UndoInfo undoInfo, int oldVersionTag, int newVersionTag)
        {
        }

        #endregion

        internal abstract LazyUndoableValueContainerBase ValueContainer { get; }
    }
}
