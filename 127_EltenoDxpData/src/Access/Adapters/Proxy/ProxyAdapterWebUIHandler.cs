/*
 * Serves an adapter type's web UI by forwarding each request (script, style sheet, callback,
 * building an adapter or its parameters) to a DataAccessClient, keyed by the type id. Every
 * override goes through WithFallback: when the client throws a DataAdapterException, the error is
 * logged and, if a fallback handler was given, the same request is replayed on it; otherwise the
 * exception is rethrown. Only fallback calls receive the cancellation token.
 */
namespace Elteno.Dxp.Data.Access.Adapters.Proxy
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using System.Threading;

	using log4net;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;

	/// <summary>
	/// A WebUIHandler that uses a <see cref="DataAccessClient"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ProxyAdapterWebUIHandler : WebUIHandler<DataAdapter>
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ProxyAdapterWebUIHandler));
		private readonly DataAccessClient client;
		private readonly string typeId;
		private readonly string aliasName;
		/// <summary>
		/// May be null; then client failures propagate to the caller.
		/// </summary>
		private readonly WebUIHandler<DataAdapter> fallbackHandler;

		/// <summary>
		/// Initializes a new instance of the <see cref="ProxyAdapterWebUIHandler"/> class
		/// with the specified adapter.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="typeId">The type of the adapter.</param>
		/// <param name="aliasName">The alias name of the adapter.</param>
		public ProxyAdapterWebUIHandler(DataAccessClient client, string typeId, string aliasName, WebUIHandler<DataAdapter> fallbackHandler)
		{
			this.client = client;
			this.typeId = typeId;
			this.aliasName = aliasName;
			this.fallbackHandler = fallbackHandler;
		}

		/// <inheritdoc />
		protected override string GetScriptCore(CancellationToken token)
		{
			return this.WithFallback(() => this.client.GetScript(this.typeId), f => f.GetScript(token));
		}

		/// <inheritdoc />
		protected override string GetStyleSheetCore(CancellationToken token)
		{
			return this.WithFallback(() => this.client.GetStyleSheet(this.typeId), f => f.GetStyleSheet(token));
		}

		/// <inheritdoc />
		protected override object ExecuteCallbackCore(IReadOnlyDictionary<string, string> parameters, CancellationToken token)
		{
			return this.WithFallback(() => this.client.Callback(parameters, this.typeId), f => f.ExecuteCallback(parameters, token));
		}

		/// <inheritdoc />
		protected override DataAdapter BuildCore(IReadOnlyDictionary<string, string> parameters, CancellationToken token)
		{
			// Only the client path uses the alias name; the fallback builds from the parameters
			// alone.
			return this.WithFallback(() => this.client.CreateDataAdapter(parameters, this.typeId, this.aliasName), f => f.Build(parameters, token));
		}

		/// <inheritdoc />
		protected override IReadOnlyDictionary<string, string> BuildParametersCore(DataAdapter instance, CancellationToken cancellationToken)
		{
			return this.WithFallback(() => this.client.BuildAdapterParameters(instance, this.typeId), f => f.BuildParameters(instance, cancellationToken));
		}

		/// <summary>
		/// The compiler fills methodName with the calling override's name, for example "BuildCore",
		/// which is used only in the error log.
		/// </summary>
		private T WithFallback<T>(Func<T> method, Func<WebUIHandler<DataAdapter>, T> fallbackMethod, [CallerMemberName] string methodName = null)
		{
			Robustness.ValidateArgumentNotNull(nameof(methodName), methodName);

			// Only DataAdapterException triggers the fallback; any other exception escapes at once
			// without being logged.
			try
			{
				return method();
			}
			catch (DataAdapterException ex)
			{
				if (Log.IsErrorEnabled)
				{
					Log.Error(Localization.FormatInvariant("An error occured during '{0}'.", methodName), ex);
				}

				if (this.fallbackHandler != null)
				{
					Log.Debug("Using fallback handler instead.");
					// A failure inside the fallback is not caught here and reaches the caller.
					return fallbackMethod(this.fallbackHandler);
				}
				else
				{
					Log.Debug("No fallback available.");
					// A bare throw keeps the original stack trace.
					throw;
				}
			}
		}
	}
}
