using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Access.Libraries {

	/// <summary>Custom options to pass to <see cref="AdapterTemplate.CreateDataSource"/>.</summary>
	[DataAccessApi]
	public sealed class NewConnectionOptions {

		/// <summary>Default options.</summary>
		public static readonly NewConnectionOptions Default = Create();

		/// <summary>Initializes a new instance of <see cref="Builder"/>.</summary>
		public static Builder Create() {
			return new Builder();
		}

		/// <summary>Builds <see cref="NewConnectionOptions"/> instances.</summary>
		[DataAccessApi]
		public sealed class Builder {
			/// <summary>
			/// The empty default lets Build call ToList without a null check.
			/// </summary>
			private IEnumerable<string> autoAddViews = Array.Empty<string>();
			private AdapterCredentialsValue transientCredentials;

			/// <summary>Sets the views to auto-add when configuring <see cref="AdapterTemplate.CreateDataSource"/>. Specifically used when providing a dynamic data library. Default value is an empty collection.</summary>
			/// <param name="names">The names of the views to auto-add.</param>
			public Builder AutoAddViews(IEnumerable<string> names) {
				Robustness.ValidateArgumentNotNull(nameof(names), names);
				// The sequence is stored lazily and enumerated only in Build, so changes before
				// Build are seen.
				autoAddViews = names;
				return this;
			}

			/// <summary>Sets the transient credentials.</summary>
			/// <param name="credentials">The transient credentials.</param>
			public Builder TransientCredentials(AdapterCredentialsValue credentials) {
				transientCredentials = credentials;
				return this;
			}

			/// <summary>Builds a <see cref="NewConnectionOptions"/> instance using the current properties.</summary>
			public NewConnectionOptions Build() {
				return new NewConnectionOptions(autoAddViews, transientCredentials);
			}

			[DataAccessApi]
			public static implicit operator NewConnectionOptions(Builder b) {
				return b.Build();
			}
		}

		internal NewConnectionOptions(IEnumerable<string> autoAddViews, AdapterCredentialsValue transientCredentials) {
			// A copy is taken, so the options do not change when the caller's sequence does.
			AutoAddViews = autoAddViews.ToList();
			TransientCredentials = transientCredentials;
		}

		/// <summary>Gets the views to auto-add when configuring <see cref="AdapterTemplate.CreateDataSource"/>. Specifically used when providing a dynamic data library.</summary>
		public IReadOnlyList<string> AutoAddViews { get; }

		/// <summary>Gets the transient credentials.</summary>
		public AdapterCredentialsValue TransientCredentials { get; }
	}
}
