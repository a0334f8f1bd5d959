using System;
using System.ComponentModel;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// This class is used to wrap an authentication token invocation result.
	/// </summary>
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class TokenResult
	{
		/// <summary>
		/// NonConsentedToken carries a token like Token; only overloads with a tokenNoConsent
		/// callback tell them apart.
		/// </summary>
		private enum ResultType
		{
			Token,
			NonConsentedToken,
			None,
			Error
		}

		private readonly ResultType resultType;

		private readonly AdapterToken token;
		private readonly DataAdapterMethodError error;


		private TokenResult(ResultType resultType, AdapterToken token, DataAdapterMethodError error)
		{
			this.resultType = resultType;
			this.token = token;
			this.error = error;
		}

		/// <summary>
		/// Creates a new instance with an authentication token result.
		/// </summary>
		/// <param name="token">the authentication token.</param>
		/// <param name="consented">true if the user (and Elteno platform) has consented to these authentication scopes - false if not.</param>
		/// <returns>the authentication token result instance.</returns>
		public static TokenResult Token(AdapterToken token, bool consented)
		{
			// A token result always carries a token; use None for the absence of one.
			Robustness.ValidateArgumentNotNull(nameof(token), token);

			if (consented)
			{
				return new TokenResult(ResultType.Token, token, null);
			}

			return new TokenResult(ResultType.NonConsentedToken, token, null);

		}

		/// <summary>
		/// Creates a new instance with no authentication token.
		/// </summary>
		/// <returns>the authentication token result instance.</returns>
		public static TokenResult None()
		{
			return new TokenResult(ResultType.None, null, null);
		}

		/// <summary>
		/// Creates a new instance with an error result.
		/// </summary>
		/// <param name="error">the error object.</param>
		/// <returns>the authentication token result instance.</returns>
		public static TokenResult Error(DataAdapterMethodError error)
		{
			Robustness.ValidateArgumentNotNull(nameof(error), error);
			return new TokenResult(ResultType.Error, null, error);
		}

		/// <summary>
		/// Unwraps this token result.
		/// </summary>
		/// <typeparam name="T">the type of the return value.</typeparam>
		/// <param name="token">the function that will get called if this is a token result.</param>
		/// <param name="none">the function that will get called if no authentication token was acquired.</param>
		/// <param name="error">the function that will get called if this is an error result.</param>
		/// <returns></returns>
		public T Unwrap<T>(Func<AdapterToken, T> token, Func<T> none, Func<DataAdapterMethodError, T> error)
		{
			// Non-consented tokens go to the same callback as consented ones in this overload.
			switch (resultType)
			{
				case ResultType.Token:
					return token.Invoke(this.token);
				case ResultType.NonConsentedToken:
					return token.Invoke(this.token);
				case ResultType.Error:
					return error.Invoke(this.error);
				// None, and any other result type, reaches this branch.
				default:
					return none.Invoke();
			}
		}

		/// <summary>
		/// Unwraps this token result.
		/// </summary>
		/// <typeparam name="T">the type of the return value.</typeparam>
		/// <param name="token">the function that will get called if this is a token result.</param>
		/// <param name="tokenNoConsent">the function that will get called if this is a non consented token result.</param>
		/// <param name="none">the function that will get called if no authentication token was acquired.</param>
		/// <param name="error">the function that will get called if this is an error result.</param>
		/// <returns></returns>
		public T Unwrap<T>(Func<AdapterToken, T> token, Func<AdapterToken, T> tokenNoConsent, Func<T> none, Func<DataAdapterMethodError, T> error)
		{
			switch (resultType)
			{
				case ResultType.Token:
					return token.Invoke(this.token);
				case ResultType.NonConsentedToken:
					return tokenNoConsent.Invoke(this.token);
				case ResultType.Error:
					return error.Invoke(this.error);
				default:
					return none.Invoke();
			}
		}

		/// <summary>
		/// Private and not called from within this class.
		/// </summary>
		private void Unwrap(System.Action<AdapterToken> token, System.Action none, System.Action<DataAdapterMethodError> error)
		{
			Unwrap<object>(
				t =>
				{
					token.Invoke(t);
					return null;
				},
				() =>
				{
					none.Invoke();
					return null;
				},
				e =>
				{
					error.Invoke(e);
					return null;
				});
		}

		/// <summary>
		/// Unwraps this token result.
		/// </summary>
		/// <typeparam name="T">the type of the return value.</typeparam>
		/// <param name="token">the function that will get called if this is a token result.</param>
		/// <param name="error">the function that will get called if this is an error result.</param>
		/// <returns></returns>
		public T Unwrap<T>(Func<AdapterToken, T> token, Func<DataAdapterMethodError, T> error)
		{
			switch (resultType)
			{
				case ResultType.Token:
					return token.Invoke(this.token);
				case ResultType.NonConsentedToken:
					return token.Invoke(this.token);
				case ResultType.Error:
					return error.Invoke(this.error);
				// Overloads without a none callback turn a None result into an internal token
				// error, so callers always receive a token or an error.
				default:
					return error.Invoke(DataAdapterMethodError.CreateTokenError(Resources.DataAdapterTokenError_InternalError));
			}
		}

		/// <summary>
		/// Unwraps this token result.
		/// </summary>
		/// <typeparam name="T">the type of the return value.</typeparam>
		/// <param name="token">the function that will get called if this is a token result.</param>
		/// <param name="tokenNoConsent">the function that will get called if this is a non consented token result.</param>
		/// <param name="error">the function that will get called if this is an error result.</param>
		/// <returns></returns>
		public T Unwrap<T>(Func<AdapterToken, T> token, Func<AdapterToken, T> tokenNoConsent, Func<DataAdapterMethodError, T> error)
		{
			switch (resultType)
			{
				case ResultType.Token:
					return token.Invoke(this.token);
				case ResultType.NonConsentedToken:
					return tokenNoConsent.Invoke(this.token);
				case ResultType.Error:
					return error.Invoke(this.error);
				default:
					return error.Invoke(DataAdapterMethodError.CreateTokenError(Resources.DataAdapterTokenError_InternalError));
			}
		}

		/// <summary>
		/// Unwraps this token result.
		/// </summary>
		/// <param name="token">the function that will get called if this is a token result.</param>
		/// <param name="tokenNoConsent">the function that will get called if this is a non consented token result.</param>
		/// <param name="error">the function that will get called if this is an error result.</param>
		public void Unwrap(Action<AdapterToken> token, Action<AdapterToken> tokenNoConsent, Action<DataAdapterMethodError> error)
		{
			// Adapts the action callbacks to the generic form; a None result therefore reaches the
			// error action as an internal token error.
			Unwrap<object>(
				t =>
				{
					token.Invoke(t);
					return null;
				},
				a =>
				{
					tokenNoConsent.Invoke(a);
					return null;
				},
				e =>
				{
					error.Invoke(e);
					return null;
				});
		}

		/// <summary>
		/// Unwraps this token result.
		/// </summary>
		/// <param name="token">the function that will get called if this is a token result.</param>
		/// <param name="tokenNoConsent">the function that will get called if this is a non consented token result.</param>
		/// <param name="none">the function that will get called if no authentication token was acquired.</param>
		/// <param name="error">the function that will get called if this is an error result.</param>
		public void Unwrap(Action<AdapterToken> token, Action<AdapterToken> tokenNoConsent, Action none, Action<DataAdapterMethodError> error)
		{
			// Returns null from each branch only to fit the generic Unwrap; the value is
			// discarded.
			Unwrap<object>(
				t =>
				{
					token.Invoke(t);
					return null;
				},
				a =>
				{
					tokenNoConsent.Invoke(a);
					return null;
				},
				() =>
				{
					none.Invoke();
					return null;
				},
				e =>
				{
					error.Invoke(e);
					return null;
				});
		}
	}
}
