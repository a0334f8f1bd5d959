using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <see cref="SerializationContext"/>
    /// <see cref="DeserializationContext"/>
    internal static class StreamingContextExtensions
    {
        #region Public methods

        /// <summary>
        /// Returns <see langword="false"/> if the given <paramref name="context"/> is a persisting serialization of a fragment.
        /// Otherwise <see langword="true"/> is returned if the context contains a <see cref="DeserializationContext"/> with
        /// <see cref="DeserializationContext.KeepDocumentNodeIDsForClone"/> set.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static bool AreDocumentNodeIDsDeserialized(this StreamingContext context, SerializationInfo info)
        {
            // Persisted fragments never carry node IDs, even when the deserialization context asks
            // for them to be kept.
            if (IsPersistenceFragmentSerialization(context))
            {
                return false;
            }

            var deserializationContext = context.Context as DeserializationContext;
            return deserializationContext != null && deserializationContext.KeepDocumentNodeIDsForClone;
        }

        /// <summary>
        /// Returns the persisted version for the given type in the given serialization info.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="info"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static PersistenceVersionAttribute GetPersistedVersion(this StreamingContext context, SerializationInfo info, Type type)
        {
            return ((DeserializationContext)context.Context).GetPersistedVersion(info, type);
        }

        /// <summary>
        /// Returns the persisted version for the given fullname of the type in the given serialization info.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="info"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static PersistenceVersionAttribute GetPersistedVersion(this StreamingContext context, SerializationInfo info, string type)
        {
            return ((DeserializationContext)context.Context).GetPersistedVersion(info, type);
        }

        /// <summary>
        /// Returns the persistence version that should be used for the current serialization process.
        /// <para>
        /// The compatibility version of the serialization context is used if specified, otherwise the current version.
        /// An exception is thrown if called when deserializing.
        /// </para>
        /// </summary>
        public static PersistenceVersionAttribute GetPersistingVersion(this StreamingContext context)
        {
            // Serialization-only: this throws if the context holds a DeserializationContext.
            if (context.Context as DeserializationContext != null)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to get persisting version when deserializing.");
            }

            var serializationContext = context.Context as SerializationContext;

            // A context with no SerializationContext, such as a plain or null one, falls back to
            // the current version instead of throwing.
            return serializationContext == null ? PersistenceVersionAttribute.Current : serializationContext.CompatibilityVersion ?? PersistenceVersionAttribute.Current;
        }

        /// <summary>
        /// Returns <see langword="true"/> if this is either a clone serialization or a snapshot serialization.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsCloneOrSnapshotSerialization(this StreamingContext context)
        {
            // Snapshot goes with the Other state and Clone with the Clone state; the same
            // persistence state under any other StreamingContext state does not count.
            switch (context.State)
            {
                case StreamingContextStates.Other:
                    return context.GetPersistenceContextState() == PersistenceContextState.Snapshot;

                case StreamingContextStates.Clone:
                    return context.GetPersistenceContextState() == PersistenceContextState.Clone;
            }

            return false;
        }

        /// <summary>
        /// Returns <see langword="true"/> if this is a clone serialization.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsCloneSerialization(this StreamingContext context)
        {
            return context.State == StreamingContextStates.Clone && context.GetPersistenceContextState() == PersistenceContextState.Clone;
        }

        /// <summary>
        /// Returns <see langword="true"/> if this is a fragment serialization for persistence or cloning.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsFragmentOrPersistenceSerialization(this StreamingContext context)
        {
            switch (context.State)
            {
                // Every Persistence-state context counts, whatever its persistence state, while a
                // Clone-state context counts only for a fragment.
                case StreamingContextStates.Persistence:
                    return true;

                case StreamingContextStates.Clone:
                    return context.GetPersistenceContextState() == PersistenceContextState.Fragment;
            }

            return false;
        }

        /// <summary>
        /// Returns <see langword="true"/> if this is a clone serialization for a fragment.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsFragmentSerialization(this StreamingContext context)
        {
            return context.State == StreamingContextStates.Clone && context.GetPersistenceContextState() == PersistenceContextState.Fragment;
        }

        /// <summary>
        /// Returns <see langword="true"/> if this is a persisting serialization of a fragment.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsPersistenceFragmentSerialization(this StreamingContext context)
        {
            return context.State == StreamingContextStates.Persistence && context.GetPersistenceContextState() == PersistenceContextState.Fragment;
        }

        /// <summary>
        /// Is serialization for persistence, cloning or fragment.
        /// </summary>
        public static bool IsPersistenceOrCloneOrFragmentSerialization(this StreamingContext context)
        {
            switch (context.State)
            {
                case StreamingContextStates.Persistence:
                    return true;

                case StreamingContextStates.Clone:
                    // A Clone-state context with a Snapshot or UndoRedo persistence state returns
                    // false here.
                    return context.GetPersistenceContextState() == PersistenceContextState.Fragment || context.GetPersistenceContextState() == PersistenceContextState.Clone;
            }

            return false;
        }

        /// <summary>
        /// Returns <see langword="true"/> if this is a serialization for persistence or cloning.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsPersistenceOrCloneSerialization(this StreamingContext context)
        {
            switch (context.State)
            {
                case StreamingContextStates.Persistence:
                    return true;

                case StreamingContextStates.Clone:
                    return context.GetPersistenceContextState() == PersistenceContextState.Clone;
            }

            return false;
        }

        /// <summary>
        /// Returns <see langword="true"/> if this is a persisting serialization.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsPersistenceSerialization(this StreamingContext context)
        {
            return context.State == StreamingContextStates.Persistence ? true : false;
        }

        /// <summary>
        /// Returns <see langword="true"/> if this is a snapshot serialization.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsSnapshotSerialization(this StreamingContext context)
        {
            return context.State == StreamingContextStates.Other && context.GetPersistenceContextState() == PersistenceContextState.Snapshot;
        }

        /// <summary>
        /// Returns <see langword="true"/> if this is a serialization for undo/redo.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsUndoRedoSerialization(this StreamingContext context)
        {
            return context.State == StreamingContextStates.Other && context.GetPersistenceContextState() == PersistenceContextState.UndoRedo;
        }

        /// <summary>
        /// Returns <see langword="true"/> if the given <paramref name="context"/> contains a <see cref="DeserializationContext"/> and
        /// <see cref="DeserializationContext.KeepDocumentNodeIDsForClone"/> is <see langword="true"/>.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool KeepDocumentNodeIDsForClone(this StreamingContext context)
        {
            var deserializationContext = context.Context as DeserializationContext;
            return deserializationContext != null && deserializationContext.KeepDocumentNodeIDsForClone;
        }

        /// <summary>
        /// Tries to get the persisted version for the given type in the given serialization info.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="info"></param>
        /// <param name="type"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool TryGetPersistedVersion(this StreamingContext context, SerializationInfo info, Type type, out PersistenceVersionAttribute version)
        {
            // A missing DeserializationContext or an unknown version both give false rather than
            // throwing, unlike GetPersistedVersion.
            version = null;
            var deserializationContext = context.Context as DeserializationContext;

            if (deserializationContext != null)
            {
                version = deserializationContext.GetPersistedVersion(info, type);
            }

            return version != null;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Throws if Context is not a PersistenceContextBase, so the public predicates that reach
        /// this call need a context built by this persistence layer.
        /// </summary>
        private static PersistenceContextState GetPersistenceContextState(this StreamingContext context)
        {
            return ((PersistenceContextBase)context.Context).State;
        }
        #endregion
    }
}
