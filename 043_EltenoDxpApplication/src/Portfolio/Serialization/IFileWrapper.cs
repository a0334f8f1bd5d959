/*
 * Wraps a file and its lock file: existence checks, UTC last write time, read and write access to
 * both, lock file deletion, and a write-success call.
 */
using System.IO;

namespace Elteno.Dxp.Application.Portfolio.Serialization
{
    using System;

    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    interface IFileWrapper
    {
        string Description { get; }

        bool Exists { get; }

        bool GetLockFileExists();

        DateTime LastWriteTimeUtc { get; }

        TextReader OpenLockFileForReading();

        Stream OpenLockFileForWriting();

        Stream OpenRead();

        Stream OpenWrite();

        void TryDeleteLockFile();

        void WriteSucceeded();
    }
}
