using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using log4net;

namespace Elteno.Dxp.Data.Adapters.Internals
{
    /// <summary>
    /// Core class to deal with getting the contents of embedded resource files.
    /// </summary>
    internal static class EmbeddedResourceReader
    {
        /// <summary>
        /// The <see cref="ILog"/> used for logging in this class.
        /// </summary>
        static readonly ILog Logger = LogManager.GetLogger(typeof(EmbeddedResourceReader));

        /// <summary>
        /// Gets the contents of the embedded file specified by <paramref name="resourceName"/>.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <typeparam name="T">A type instance that is located in the same a the assembly the resource is in.</typeparam>
        /// <returns>
        /// A list of the lines in the file; an empty list if the file content was not found.
        /// </returns>
        public static IReadOnlyList<string> ReadLines<T>(string resourceName)
        {
            // The resource is looked up in the assembly and namespace of T.
            return ReadLines(typeof(T), resourceName);
        }

        /// <summary>
        /// Gets the contents of the embedded file specified by <paramref name="resourceName"/>.
        /// </summary>
        /// <param name="type">A type instance that is located in the same a the assembly the resource is in.</param>
        /// <param name="resourceName">The name of the resource.</param>
        /// <returns>
        /// A list of the lines in the file; an empty list if the file content was not found.
        /// </returns>
        public static IReadOnlyList<string> ReadLines(Type type, string resourceName)
        {
            Stream resource = null;
            List<string> lines = new List<string>();
            // Only the type name is used, and only in log messages.
            string name = type.Name;

            try
            {
                // The manifest name is built as the type's namespace, a dot, then resourceName, so
                // the file must be embedded under that namespace.
                resource = type.Assembly.GetManifestResourceStream(type.Namespace + "." + resourceName);

                // A missing resource is logged rather than thrown, and the caller gets an empty
                // list.
                if (resource != null)
                {
                    // Disposing the reader also disposes the underlying stream.
                    using (StreamReader sr = new StreamReader(resource))
                    {
                        string line;

                        while ((line = sr.ReadLine()) != null)
                        {
                            lines.Add(line);
                        }
                    }

                    // The count is logged only after the reader has been closed.
                    Logger.DebugFormat("Read {0} lines for '{1}'", lines.Count, name);
                }
                else
                {
                    Logger.ErrorFormat("Unable to access file '{0}' for '{1}'.", resourceName, name);
                }
            }
            catch (Exception ex)
            {
                // close resource if it exists
                resource?.Close();

                // Any read failure is swallowed after logging; lines already read before the
                // failure are still returned.
                if (Logger.IsErrorEnabled)
                {
                    string message = Localization.FormatInvariant("Unable to access file '{0}' for '{1}'.", resourceName, name);
                    Logger.Error(message, ex);
                }
            }

            // Never null; callers cannot tell a missing or failed resource from an empty file.
            return lines;
        }

        /// <summary>
        /// Reads the content of an embedded resource as a string.
        /// </summary>
        /// <param name="assembly">Assembly.</param>
        /// <param name="resourceName">Resource name.</param>
        /// <returns>
        /// Content of embedded resource as a string.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// An embedded resource with the name <paramref name="resourceName"/> could not be found
        /// </exception>
        public static string ReadResource(Assembly assembly, string resourceName)
        {
            // Unlike ReadLines, a missing resource here throws instead of returning an empty
            // result.
            using (Stream stream = assembly.GetManifestResourceStream(resourceName) ??
                                   throw new ArgumentException(
                                       string.Format(CultureInfo.InvariantCulture, "An embedded resource with the name '{0}' could not be found",
                                           resourceName)))
            using (StreamReader streamReader = new StreamReader(stream))
                return streamReader.ReadToEnd();
        }

        /// <summary>
        /// Reads the content of an embedded resource as a string.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="resourceName">Resource name.</param>
        /// <returns>
        /// Content of embedded resource as a string.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// An embedded resource with the name <paramref name="resourceName"/> could not be found
        /// </exception>
        public static string ReadResource(Type type, string resourceName)
        {
            // The same namespace-prefixed naming rule as ReadLines applies.
            return ReadResource(type.Assembly, type.Namespace + "." + resourceName);
        }
    }
}
