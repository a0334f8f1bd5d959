using System;
using System.Collections.Generic;
using IO = System.IO;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Provides secrets to the library. This is a file system based caching service. The secrets are normally maintained
    /// by some other process, out of reach to Elteno.
    /// Instances that must be accessible from many threads should be created as singletons.
    /// </summary>
    internal sealed class AdapterSecretsService : IAdapterSecrets
    {
        static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(AdapterSecretsService));

        /// <summary>
        /// A cached secret value stamped with its load time in UTC; Created drives both the expiry
        /// check and the file-changed check.
        /// </summary>
        private sealed class Secret
        {
            public Secret(string value)
            {
                Created = DateTime.UtcNow;
                Value = value;
            }

            public DateTime Created { get; }
            public string Value { get; }
        }

        private readonly object secretsLock = new object();
        private readonly Dictionary<string, Secret> secrets;
        private readonly string directory;
        private readonly TimeSpan expiresIn;

        /// <summary>
        /// Creates an instance of this service based on the settings of the Elteno.Dxp.Data library.
        /// </summary>
        /// <returns>A <see cref="AdapterSecretsService"/>, or null if no secrets directory configuration was found.</returns>
        public static AdapterSecretsService Create()
        {
            var settings = Properties.Settings.Default;
            string directory = settings.AdapterSecretsDirectory;
            if (String.IsNullOrWhiteSpace(directory))
            {
                Logger.Debug("No configuration.");
                return null;
            }
            // A zero setting makes every cached secret immediately eligible for reload, though an
            // unchanged file still keeps the old value.
            int expiresInMinutes = settings.AdapterSecretsDirtyAgeMinutes;
            return new AdapterSecretsService(directory, expiresInMinutes);
        }

        /// <summary>
        /// Creates an instance with the specified directory and with cached secrets that may be reloaded after the
        /// specified time.
        /// </summary>
        /// <param name="directory">The directory containing secret information.</param>
        /// <param name="expiresInMinutes">The number of minutes after which a cached secret may be reloaded.</param>
        private AdapterSecretsService(string directory, int expiresInMinutes)
        {
            this.directory = directory;
            this.expiresIn = TimeSpan.FromMinutes(expiresInMinutes);
            Logger.DebugFormat("Directory: '{0}'. Expires in: '{1}' minutes.", directory, expiresInMinutes);

            secrets = new Dictionary<string, Secret>();
        }

        /// <summary>
        /// Gets the specified secret from the directory. A cached value is returned until it has expired and its file
        /// has changed.
        /// </summary>
        /// <param name="key">The secret to retrieve.</param>
        /// <returns>The secret, or null if its file doesn't exist or couldn't be read.</returns>
        public string GetSecret(string key)
        {
            Secret oldSecret, newSecret;

            lock (secretsLock)
            {
                // The lock only guards the dictionary; the file read happens outside it, so two
                // threads may load the same key and the last write wins.
                secrets.TryGetValue(key, out oldSecret);
            }

            bool changed = TryLoadSecret(oldSecret, key, out newSecret);
            if (changed)
            {
                oldSecret = newSecret;
                lock (secretsLock)
                {
                    secrets[key] = oldSecret;
                }
            }

            // A null value is cached too, so a missing file is retried only after
            // expiry.
            string result = oldSecret?.Value;
            Logger.DebugFormat(result == null ? "No secret '{0}'." : "Found secret '{0}'.", key);
            return result;
        }

        /// <summary>
        /// Gets the time after which a cached secret is subject to being reloaded, if its file has changed.
        /// </summary>
        TimeSpan? IAdapterSecrets.ExpiresIn => expiresIn;

        private bool TryLoadSecret(Secret secret, string key, out Secret newSecret)
        {
            Logger.DebugFormat("Loading secret '{0}'.", key);

            if (secret != null)
            {
                // Example: created at 10:00 with 15 minutes expiry, any call before 10:15 returns
                // the cached value without touching the disk.
                if (secret.Created + this.expiresIn > DateTime.UtcNow)
                {
                    Logger.DebugFormat("The existing secret isn't older than {0} minutes. Will not attempt to refresh.",
                                       this.expiresIn.TotalMinutes);
                    newSecret = null;
                    return false;
                }
            }

            string secretValue = null;
            try
            {
                var info = GetFileInfo(key);
                if (info.Exists)
                {
                    // After expiry the file is read again only if written after the cached value
                    // was created; an equal timestamp counts as unchanged.
                    if (secret != null && info.LastWriteTimeUtc <= secret.Created)
                    {
                        Logger.DebugFormat("Secret file '{0}' hasn't changed. Will not attempt to refresh.", info.FullName);
                        newSecret = null;
                        return false;
                    }

                    secretValue = IO.File.ReadAllText(info.FullName);
                    Logger.DebugFormat("Read secret from '{0}.", info.FullName);
                }
                else
                {
                    Logger.DebugFormat("No such file: '{0}'.", info.FullName);
                }
            }
            catch (IO.IOException e)
            {
                // Only IO errors are absorbed; any cached value is kept and the read is retried
                // on the next call.
                Logger.Error("Exception when attempting to read secret '" + key + "'.", e);
                newSecret = null;
                return false;
            }

            newSecret = new Secret(secretValue);
            return true;
        }

        private IO.FileInfo GetFileInfo(string key)
        {
            // The key is used directly as a file name inside the directory.
            return new IO.FileInfo(IO.Path.Combine(directory, key));
        }
    }
}
