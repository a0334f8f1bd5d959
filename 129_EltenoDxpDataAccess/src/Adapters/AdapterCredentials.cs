/*
 * Defines credentials that only subclasses inside this assembly can extend, a context that pairs
 * an authentication method, adapter type and server name, and extension methods that branch on the
 * concrete credentials type. Handle builds a HandleVisitor holding one callback per credentials
 * kind and passes it to Accept. The credentials then call back the matching Visit overload, which
 * runs that callback and stores its result.
 */
using System;
using System.ComponentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Access.Adapters {

	/// <summary>Represents Elteno authentication credentials.</summary>
	/// <remarks>This class can only be inherited within this library.</remarks>
	[DataAccessApi]
	[ImmutableObject(true)]
	public abstract class AdapterCredentials {

		private protected AdapterCredentials() {
		}

		/// <summary>
		/// Accepts an <see cref="IAdapterCredentialsVisitor"/> visitor, which implements different behaviors depending on the type of accepted object.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		internal abstract void Accept(IAdapterCredentialsVisitor visitor);
	}

	internal sealed class AdapterCredentialsContext {
		public AdapterCredentialsContext(DataAdapterAuthenticationMethod authenticationMethod, DataAdapterTypeIdentifier typeId, String serverName) {
			AuthenticationMethod = authenticationMethod;
			TypeId = typeId;
			ServerName = serverName;
		}

		public DataAdapterAuthenticationMethod AuthenticationMethod { get; }

		public DataAdapterTypeIdentifier TypeId { get; }
		public string ServerName { get; }

		/// <summary>
		/// AuthenticationMethod is left out of the text, so two contexts that differ only in method
		/// print the same.
		/// </summary>
		public override string ToString() {
			return $"TypeId: '{TypeId}', Server name: '{ServerName}'";
		}
	}

	internal static class AdapterCredentialsExtensions {
		/// <summary>
		/// Result is default(T) until a Visit overload runs a non-null callback, so a skipped
		/// callback leaves it at default(T).
		/// </summary>
		private sealed class HandleVisitor<T> : IAdapterCredentialsVisitor {
			private readonly Func<BasicAdapterCredentials, T> basic;
			private readonly Func<AdapterToken, T> token;

			public HandleVisitor(Func<BasicAdapterCredentials, T> basic, Func<AdapterToken, T> token) {
				this.basic = basic;
				this.token = token;
			}

			public T Result { get; private set; }

			public void Visit(BasicAdapterCredentials credentials) {
				if (basic != null) {
					Result = basic(credentials);
				}
			}

			public void Visit(AdapterToken token) {
				if (this.token != null) {
					Result = this.token(token);
				}
			}
		}

		/// <summary>
		/// Each action is wrapped in a function that returns null, so the same
		/// HandleVisitor&lt;object&gt; serves both overloads. A null action is skipped through
		/// ?.Invoke.
		/// </summary>
		public static void Handle(this AdapterCredentials credentials, [InstantHandle] Action<BasicAdapterCredentials> basic, [InstantHandle] Action<AdapterToken> token) {
			var visitor = new HandleVisitor<object>(x => {
				basic?.Invoke(x);
				return null;
			}, x => {
				token?.Invoke(x);
				return null;
			});
			credentials.Accept(visitor);
		}

		/// <summary>
		/// A null callback for the visited kind returns default(T). For example, passing a null
		/// token callback with T = int and an AdapterToken returns 0.
		/// </summary>
		public static T Handle<T>(this AdapterCredentials credentials, [InstantHandle] Func<BasicAdapterCredentials, T> basic, [InstantHandle] Func<AdapterToken, T> token) {
			var visitor = new HandleVisitor<T>(basic, token);
			credentials.Accept(visitor);
			return visitor.Result;
		}
	}
}
