/*
 * Keeps state of type T in an XML file shared through a named mutex. Subclasses supply parsing,
 * serialization, an empty state and a logger. Update reads the file, lets the caller mutate the
 * state and writes it back, all inside one mutex operation, and GetState reads inside the mutex. A
 * missing or unreadable file yields the empty state, and read and write failures are logged, not
 * thrown, so callers never see I/O or XML errors.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// Implements a offline cache for mods trust settings. The offline cache is stored in a persistence file.
    /// </summary>
    internal abstract class OfflineCache<T>
        where T : class
    {
        protected OfflineCache(OfflineCacheFileBase cacheFile)
        {
            this.cacheFile = cacheFile;
        }

        protected abstract T ReadStateCore(XmlDocument xmlDocument);
        protected abstract void WriteStateCore(T state, XmlWriter xmlWriter);
        protected abstract T CreateEmpty();


        /// <summary>
        /// Loads the document through SafeXmlHelper before handing it to the subclass, so
        /// ReadStateCore works on an already-parsed XmlDocument.
        /// </summary>
        private T ReadState(Stream stream)
        {
            XmlDocument xmlDocument = SafeXmlHelper.LoadXmlDocument(stream);
            return ReadStateCore(xmlDocument);
        }

        private void WriteState(T state, Stream stream)
        {
            // With CloseOutput left at its default of false, disposing the XmlWriter leaves the
            // stream open, so the cache file that opened the stream also closes it.
            var settings = new XmlWriterSettings()
            {
                Encoding = Encoding.UTF8,
                Indent = true,
            };

            using (XmlWriter textWriter = XmlWriter.Create(stream, settings))
            {
                textWriter.WriteStartDocument();
                WriteStateCore(state, textWriter);
                textWriter.WriteEndDocument();
                textWriter.Flush();
            }
        }

        /// <summary>
        /// A missing file is treated as an empty state, not an error. A parse failure is logged and
        /// also yields an empty state, so the next Update overwrites a corrupt file with fresh
        /// content.
        /// </summary>
        private T ReadFromFile()
        {
            if (!this.cacheFile.FileExists())
            {
                return this.CreateEmpty();
            }

            try
            {
                return this.cacheFile.ReadState(this.ReadState);
            }
            catch(Exception exception)
            {
                this.GetLog().Error("Failed to read trust offline cache '" + this.cacheFile.FilePath + "'.", exception);
            }

            return CreateEmpty();
        }

        /// <summary>
        /// Failures are logged and swallowed, so Update returns normally even when nothing was
        /// persisted.
        /// </summary>
        private void WriteToFile(T state)
        {
            try
            {
                this.cacheFile.WriteState(state, this.WriteState);
            }
            catch (Exception exception)
            {
                this.GetLog().Error("Failed to write trust offline cache '" + this.cacheFile.FilePath + "'.", exception);
            }
        }

        /// <summary>
        /// Keeping the read, the mutation and the write inside one mutex operation means updaters
        /// that use the same mutex name cannot overwrite each other's changes with stale state.
        /// </summary>
        protected void Update(Action<T> action)
        {
            cacheFile.DoMutexOperation(() =>
            {
                T state = ReadFromFile();
                action(state);
                this.WriteToFile(state);
            });
        }

        protected T GetState()
        {
            // The null! placeholder is replaced only when DoMutexOperation runs the delegate;
            // otherwise GetState returns null despite the non-nullable T.
            T result = null!;
            cacheFile.DoMutexOperation(() =>
            {
                result = ReadFromFile();
            });
            return result;
        }

        protected abstract ILog GetLog();

        private readonly OfflineCacheFileBase cacheFile;
    }
}
