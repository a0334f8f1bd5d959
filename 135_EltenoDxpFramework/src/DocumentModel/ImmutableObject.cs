/*
 * Keeps its own clone of a cloneable value and hands out a new clone on each CreateInstance call,
 * so the stored value is never returned directly; serialization writes and reads that single value
 * under one key.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel;

#pragma warning disable 0618 // Obsolete
/// <summary>
/// Class for pseudo-immutable objects.
/// </summary>
/// <typeparam name="T"></typeparam>
[Serializable]
[Immutable]
[FriendVisible(true)]
[PersistenceVersion(5, 0)]
internal sealed class ImmutableObject<T> : ISerializable where T : ICloneable {

  public ImmutableObject(T baseInstance) {
    Robustness.ValidateArgumentNotNull(nameof(baseInstance), baseInstance);
    // Cloning here keeps the stored value apart from the caller's object, as far as that type's
    // Clone copies it.
    this.baseInstance = (T)baseInstance.Clone();
  }

  public T CreateInstance() => (T)((ICloneable)this.baseInstance).Clone();

  private ImmutableObject(SerializationInfo info, StreamingContext context) {
    this.baseInstance = (T)info.GetValue("BaseInstance", typeof(T));
  }

  void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
    info.AddValue("BaseInstance", this.baseInstance, typeof(T));
  }

  readonly T baseInstance;
}
