using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Persistence {
  /// <summary>
  /// Exception thrown when there is an issue with the reading/writing of a Dxp file.
  /// </summary>
  sealed class DxpFileFormatException : Exception {
    internal enum FailureType {
      FileCorrupt,
      FileCorruptMissingRequiredEntry,
      IncompatibleVersion,
      IncompatibleDevelopmentVersion,
    }

    FailureType type;
    String data;

    // This overload should be used to convert exceptions that are is not ISerializable.
    public DxpFileFormatException(FailureType type, Exception innerException) : base(innerException.Message, innerException) {
      this.type = type;
    }

    internal DxpFileFormatException(FailureType type, String data) {
      this.type = type;
      this.data = data;
    }

    internal DxpFileFormatException(FailureType type, String data, Exception innerException) : this(type, innerException) {
      this.data = data;
    }

    public FailureType Type {
      get { return type; }
    }

    /// <summary>
    /// data means the missing entry name only for FileCorruptMissingRequiredEntry, and the file
    /// version only for the two version failures; otherwise the getters return null.
    /// </summary>
    public String MissingEntry {
      get {
        if (FailureType.FileCorruptMissingRequiredEntry == type) {
          return data;
        }
        return null;
      }
    }

    public String FileVersion {
      get {
        switch (type) {
          case FailureType.IncompatibleDevelopmentVersion:
          case FailureType.IncompatibleVersion:
            return data;
        }
        return null;
      }
    }
  }
}
