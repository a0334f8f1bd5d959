using log4net;
using Elteno.Dxp.Framework.Security;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using System;
using System.Collections.Generic;
using System.Security.Principal;
namespace Elteno.Dxp.Framework.ApplicationModel;
/// <summary>
/// The credentials service handles a registry of credential objects.
/// </summary>
/// <remarks>
/// <para>
/// The credentials service must be thread-safe.
/// </para>
/// </remarks>
[ApiVersion("2.2.0")]
public class CredentialsService : IDisposableServiceForPublicServices
{
    private readonly IPrincipal principal;
    /// <summary>
    /// The map is guarded by locking on itself. Every read and write, including disposal, must stay
    /// inside that lock for the service to stay thread-safe.
    /// </summary>
    private readonly Dictionary<object, object> credentialsMap = new Dictionary<object, object>();
    [DoNotUseOutsideAssembly]
    internal CredentialsService()
    {
        // The user is fixed when the service is created. Every public get, set, has or remove call
        // is later checked against it, so the service is tied to one user for its whole life.
        this.principal = EltenoPrincipal.CurrentIPrincipal;
        if (principal == null)
        {
            throw new InvalidOperationException("No principal set.");
        }
    }
    /// <summary>
    /// Checks if credentials are registered for the specified key.
    /// </summary>
    /// <param name="key">the key</param>
    /// <returns><c>true</c> if credentials are registered for the specified key; otherwise false</returns>
    [ApiVersion("2.2.0")]
    public bool HasCredentials(object key)
    {
        Robustness.ValidateArgumentNotNull(nameof(key), key);
        ValidatePrincipal();
        lock (credentialsMap)
        {
            return credentialsMap.ContainsKey(key);
        }
    }
    /// <summary>
    /// Gets the credentials for the specified key.
    /// </summary>
    /// <typeparam name="TCredentials">the type of the credentials</typeparam>
    /// <param name="key">the key</param>
    /// <param name="credentials">will be set to the credentials if <see cref="CredentialsService.HasCredentials"/> for the specified key returns <c>true</c></param>
    /// <returns><c>true</c> if credentials are registered for the specified key; otherwise false</returns>
    /// <exception cref="ArgumentException">if the stored credentials are of another type than the specified type</exception>
    [ApiVersion("2.2.0")]
    public bool TryGetCredentials<TCredentials>(object key, out TCredentials? credentials) where TCredentials : class
    {
        Robustness.ValidateArgumentNotNull(nameof(key), key);
        ValidatePrincipal();
        lock (credentialsMap)
        {
            if (credentialsMap.TryGetValue(key, out object? credentialsObject))
            {
                if (credentialsObject is TCredentials typedCredentials)
                {
                    credentials = typedCredentials;
                    return true;
                }
                else
                {
                    // A wrong type throws instead of returning false, so false only ever means the
                    // key is absent.
                    throw new ArgumentException("The key contains credentials of the wrong type.");
                }
            }
        }
        // This runs only when the key is missing; the out value is then null.
        credentials = default(TCredentials?);
        return false;
    }
    /// <summary>
    /// Stores credentials for the specified key.
    /// </summary>
    /// <typeparam name="TCredentials">the type of the credentials</typeparam>
    /// <param name="key">the key</param>
    /// <param name="credentials">the credentials</param>
    /// <exception cref="ArgumentException">if credentials are already set for the key and the provided credentials parameter is of another type than what was already stored</exception>
    [ApiVersion("2.2.0")]
    public void SetCredentials<TCredentials>(object key, TCredentials credentials) where TCredentials : class
    {
        Robustness.ValidateArgumentNotNull(nameof(key), key);
        Robustness.ValidateArgumentNotNull(nameof(credentials), credentials);
        ValidatePrincipal();
        lock (credentialsMap)
        {
            if (credentialsMap.TryGetValue(key, out object? credentialsObject))
            {
                // The first value stored fixes the type for the key. A replacement is accepted
                // only if the stored object is already a TCredentials. For example, a derived
                // value can be overwritten through its base type, but not the other way round.
                if (!(credentialsObject is TCredentials))
                {
                    throw new ArgumentException("The key contains credentials of the wrong type.");
                }
            }
            credentialsMap[key] = credentials;
        }
    }
    /// <summary>
    /// Removes the credentials stored for the specified key.
    /// </summary>
    /// <param name="key">the key</param>
    [ApiVersion("2.2.0")]
    public void RemoveCredentials(object key)
    {
        Robustness.ValidateArgumentNotNull(nameof(key), key);
        ValidatePrincipal();
        lock (credentialsMap)
        {
            credentialsMap.Remove(key);
        }
    }
    void IDisposable.Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    internal CredentialsPromptModel<TKey, TCredentials> CreatePromptModel<TKey, TCredentials>(TKey credentialsKey, CredentialsValidator<TCredentials>? validator) where TCredentials : class
    {
        Robustness.ValidateArgumentNotNull(nameof(credentialsKey), credentialsKey);
        return new CredentialsPromptModel<TKey, TCredentials>(this, credentialsKey, validator);
    }
    /// <summary>
    /// Releases resources used by the caller.
    /// </summary>
    /// <param name="disposing"> If true, will release managed resources. Will always release unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            lock (credentialsMap)
            {
                // Only values that implement IDisposable are disposed; the rest are dropped.
                // Holding the lock stops other threads from adding entries mid-clear.
                foreach (object storedCredentials in credentialsMap.Values)
                {
                    (storedCredentials as IDisposable)?.Dispose();
                }
                credentialsMap.Clear();
            }
        }
    }
    private void ValidatePrincipal()
    {
        // Principals are compared with Equals, not by reference. On a mismatch, both users are
        // logged before the throw, so a failed call leaves a record of who was expected and who
        // called.
        if (!principal.Equals(EltenoPrincipal.CurrentIPrincipal))
        {
            var log = LogManager.GetLogger(typeof(CredentialsService));
            log.Error("The call is made by the wrong user, thread principal not the same as elteno principal: ");
            log.Error("   Elteno Principal: " + EltenoPrincipal.GetPrincipalInfo(principal));
            log.Error("   Thread User: " + EltenoPrincipal.GetPrincipalInfo(EltenoPrincipal.CurrentIPrincipal));
            throw new InvalidOperationException("Wrong user.");
        }
    }
}
