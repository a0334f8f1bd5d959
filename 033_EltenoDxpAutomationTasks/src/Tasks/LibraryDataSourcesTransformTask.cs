/*
 * Rewrites the connection string and password of data sources stored in the library, driven by a
 * list of transformations keyed by data source paths relative to a library folder. The Add, Remove
 * and Get helpers find entries by comparing DataSource values with CompareTo. ExecuteCore first
 * looks up a certificate by subject and normalizes the folder. It then resolves and validates
 * every transformation into two dictionaries keyed by full library path; a lookup error in this
 * pass aborts the task. A second pass loads each resolved element, builds a copy with the new
 * values and saves it, counting successes, failures and skipped entries, and the task succeeds
 * when nothing failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Schema;
using System.Xml.Serialization;
using log4net;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Automation.Tasks.Tasks.Implementation;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
    /// <summary>
    /// Transforms the library data sources. Each data source transformation names a data source
    /// below the given library folder and replaces its connection string and/or its password.
    /// The password is given encrypted with an X509 public/private RSA key pair: the public key
    /// can be used to encrypt it, whereas the private key is required to decrypt it.
    /// </summary>
    [XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks")]
    [EltenoInternalAttribute]
    public sealed class LibraryDataSourcesTransformTask : TaskBase
    {
        /// <summary>
        /// Create a new LibraryDataSourcesTransformTask.
        /// </summary>
        public LibraryDataSourcesTransformTask()
            : base(Resources.LibraryDataSourcesTransformTitle, Resources.LibraryDataSourcesTransformDescription, false)
        {
        }

        /// <summary>
        /// Subject of the digital certificate used to decrypt, for example, passwords in job files.
        /// </summary>
        public string Cert { get; set; }

        /// <summary>
        /// Library folder containing the data source transformations specified in this task.
        /// </summary>
        public string LibraryFolder { get; set; }

        /// <summary>
        /// Get data source transformations.
        /// </summary>
        public List<DataSourceTransformation> DataSourceTransformations { get; set; }

        /// <summary>
        /// Add a data source transformation.
        /// </summary>
        /// <param name="t">The data source transformation to add.</param>
        internal void Add(DataSourceTransformation t)
        {
            // The list is created on the first Add; afterwards a transformation whose DataSource
            // compares equal to an existing one is rejected with ArgumentException, so Add itself
            // never introduces a second entry for the same source.
            if (DataSourceTransformations == null)
            {
                DataSourceTransformations = new List<DataSourceTransformation>();
                DataSourceTransformations.Add(t);
            }
            else
            {
                for (int i = 0; i < DataSourceTransformations.Count; i++)
                {
                    if (DataSourceTransformations[i].DataSource.CompareTo(t.DataSource) == 0)
                    {
                        throw new ArgumentException("A data source transformation with the given source already exists.");
                    }
                }
                DataSourceTransformations.Add(t);
            }
        }

        /// <summary>
        /// Remove a data source transformation.
        /// </summary>
        /// <param name="source">The source of the data source transformation to remove.</param>
        internal void RemoveTransformationWithSource(DataSourceTransformationSource source)
        {
            // A null list or no match is a no-op; only the first matching entry is removed.
            if (DataSourceTransformations == null) return;
            for (int i = 0; i < DataSourceTransformations.Count; i++)
            {
                if (DataSourceTransformations[i].DataSource.CompareTo(source) == 0)
                {
                    DataSourceTransformations.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Get a data source transformation.
        /// </summary>
        /// <param name="source">The path to the data source in the library.</param>
        /// <returns>The data source transformation determined by the given path, or null, if no such transformation exists.</returns>
        internal DataSourceTransformation GetTransformationWithSource(DataSourceTransformationSource source)
        {
            // A null list is treated like an empty one.
            if (DataSourceTransformations != null)
            {
                foreach (DataSourceTransformation t in DataSourceTransformations)
                {
                    if (t.DataSource.CompareTo(source) == 0) return t;
                }
            }
            return null;
        }

        /// <inheritdoc/>
        protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
        {
            ILog log = LogManager.GetLogger(typeof(ImportLibraryTask));

            InternalInformationModelManager mmgr = context.Application.GetService<InternalInformationModelManager>();

            // The certificate is chosen by an exact, case-sensitive comparison of its full subject
            // string with Cert; the first match ends the search.
            X509Certificate2 privKey = null;
            foreach (X509Certificate2 key in X509Utilities.ListCertificates(true, true, log))
            {
                if (key.Subject == Cert)
                {
                    privKey = key;
                    break;
                }
            }

            // A missing certificate only logs a warning; the task goes on.
            if (privKey == null)
            {
                log.Warn(Localization.Format(Resources.JobFileX509CertificateSubjectNotFound, Cert));
            }

            // Normalizes the folder to start and end with a separator: null or blank becomes "/",
            // "Sales" becomes "/Sales/", and "\Sales\" is left as is until backslashes are
            // replaced in the joined path.
            String libraryFolder = (LibraryFolder ?? String.Empty).Trim();
            if (libraryFolder.Length == 0)
            {
                libraryFolder = "/";
            }
            else
            {
                if (!libraryFolder.StartsWith("/", StringComparison.Ordinal) && !libraryFolder.StartsWith("\\", StringComparison.Ordinal)) libraryFolder = "/" + libraryFolder;
                if (!libraryFolder.EndsWith("/", StringComparison.Ordinal) && !libraryFolder.EndsWith("\\", StringComparison.Ordinal)) libraryFolder += "/";
            }

            // Both dictionaries are keyed by the normalized full path; ids holds the resolved
            // element id and transformations holds the target values for the same key.
            Dictionary<string, Guid> ids = new Dictionary<string, Guid>();
            Dictionary<string, DataSourceTransformationTarget> transformations = new Dictionary<string, DataSourceTransformationTarget>();

            int noOfSkippedTransformations = 0;
            foreach (DataSourceTransformation t in DataSourceTransformations)
            {
                // Incomplete entries are skipped and counted, whereas a blank path below aborts
                // the whole task.
                if (t == null || t.DataSource == null || t.Transformation == null)
                {
                    log.Warn(Resources.MissingDataSourceTransformation);
                    ++noOfSkippedTransformations;
                    continue;
                }

                log.DebugFormat("Check Data Source Transformation {0}.", t.DataSource.Path);

                string ds = t.DataSource.Path.Trim();
                if (ds.Length == 0)
                {
                    string msg = Resources.MissingDataSourceTransformation;
                    log.Error(msg);
                    return new TaskExecutionStatus(false, msg);
                }

                // One leading separator is dropped so joining with the folder does not double it:
                // folder "/Sales/" and path "\DB1" give "/Sales/DB1".
                if (ds.StartsWith("/", StringComparison.Ordinal)) ds = ds.Substring("/".Length);
                else if (ds.StartsWith("\\", StringComparison.Ordinal)) ds = ds.Substring("\\".Length);
                string path = libraryFolder + ds;
                // After this, "Sales\DB1" and "/Sales/DB1" under folder "/" both yield
                // "/Sales/DB1", which is the key the duplicate check below compares.
                path = path.ReplaceOrdinal("\\", "/");

                DataSourceTransformationTarget dt = t.Transformation;
                string cs = dt.ConnectionString;
                if (cs != null) cs = cs.Trim();

                Guid id;
                try
                {
                    // Any exception from the lookup ends the task at once, before any data source
                    // has been changed, because all updates happen in the second loop.
                    id = Common.GetIdForLibraryPath(context.Application, path, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataSource));
                }
                catch (Exception error)
                {
                    log.Error(Localization.Format(Resources.CannotFindLibraryDataSourceForTransformation, path), error);
                    return new TaskExecutionStatus(error);
                }

                if (id == Guid.Empty)
                {
                    string msg = Localization.Format(Resources.CannotFindLibraryDataSourceForTransformation, path);
                    log.Error(msg);
                    return new TaskExecutionStatus(false, msg);
                }

                // This check comes after the id lookup, so an entry with nothing to change still
                // needs a resolvable path; a null password and an empty connection string both
                // mean the stored value is kept.
                if (String.IsNullOrEmpty(cs) && dt.Password == null)
                {
                    log.Error(Localization.Format(Resources.EmptyDataSourceTransformation, path));
                    ++noOfSkippedTransformations;
                    continue;
                }

                // The first transformation for a path wins; later ones for the same normalized
                // path are skipped with a warning.
                if (ids.ContainsKey(path))
                {
                    log.Warn(Localization.Format(Resources.MultipeDataSourceTransformations, path));
                    ++noOfSkippedTransformations;
                    continue;
                }

                ids[path] = id;
                transformations[path] = dt;
            }

            int noOfSuccessfulTransformations = 0;
            int noOfFailedTransformations = 0;

            foreach (KeyValuePair<string, Guid> kv in ids)
            {
                try
                {
                    log.DebugFormat("Load Data Source Transformation {0}.", kv.Key);
                    Guid id = kv.Value;
                    // When the manager service is absent or the element is not a data source, de
                    // is null and the entry is counted as skipped, so UpdateElement below is never
                    // reached with a null manager.
                    InformationModelElement el = (mmgr == null) ? null : mmgr.LoadElement(id);
                    DataSourceInformationElement de = (el == null) ? null : el as DataSourceInformationElement;

                    if (de == null)
                    {
                        log.Warn(Localization.Format(Resources.CannotLoadTransformationDataSource, kv.Key));
                        ++noOfSkippedTransformations;
                        continue;
                    }

                    DataSourceTransformationTarget t = transformations[kv.Key];
                    String cs = t.ConnectionString;
                    String pwd = t.Password;
                    if (cs != null) cs = cs.Trim();
                    if (pwd != null) pwd = pwd.Trim();

                    // An empty or whitespace connection string keeps the stored URL; a null
                    // password keeps the stored one, while any other value is trimmed and
                    // decrypted, including one that trims to an empty string.
                    String cs_ = String.IsNullOrEmpty(cs) ? de.ConnectionUrl : cs;
                    String pwd_ = (pwd == null) ? de.Password : X509Utilities.Decrypt(pwd);

                    // A new element is built from the loaded one with every other field copied,
                    // and UpdateElement is given it in place of the original.
                    DataSourceInformationElement de_ = new DataSourceInformationElement(de.BatchSize,
                        cs_,
                        de.DataSourceAuthentication,
                        de.DataSourceType,
                        de.FetchSize,
                        de.SessionOpenCommands,
                        de.SessionCloseCommands,
                        de.InitializationCommands,
                        de.MaxConnections,
                        de.MinConnections,
                        pwd_,
                        de.PingCommand,
                        de.UserName,
                        de.IsWriteAllowed,
                        de.Id,
                        de.Name,
                        de.Description,
                        de.Properties,
                        de.ParentId,
                        de.CredentialsTimeout);

                    mmgr.UpdateElement(de_, true);
                    log.Info(Localization.Format(Resources.TransformedDataSource, kv.Key));
                    ++noOfSuccessfulTransformations;
                }
                catch (Exception error)
                {
                    // A failure here affects only this entry; the loop continues and earlier
                    // updates stay saved.
                    log.Error(Localization.Format(Resources.DataSourceTransformationFailed, kv.Key), error);
                    ++noOfFailedTransformations;
                }
            }

            string result = Localization.Format(Resources.DataSourceTransformationResult, noOfSuccessfulTransformations, noOfFailedTransformations, noOfSkippedTransformations);
            // Failures log as error; skipped entries or zero successes log as warning. For 2
            // successes, 0 failures and 1 skipped, the result logs a warning and the status still
            // reports success.
            if (noOfFailedTransformations > 0) log.Error(result);
            else if (noOfSkippedTransformations > 0 || noOfSuccessfulTransformations == 0) log.Warn(result);
            else log.Info(result);
            return new TaskExecutionStatus(noOfFailedTransformations == 0, result);
        }
    }
}
