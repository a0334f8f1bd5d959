using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	using SignerDisplayNameTemplatesGetter = System.Func<string[]>;
	
	/// <summary>
	/// Builds a signer display name from the first usable template. Templates are read once,
	/// lazily, on the first Format call.
	/// </summary>
	internal sealed class SignerDisplayNameFormatter
	{
		private static class Variables
		{
			public const string CompositeName = "$compositename";
			public const string DisplayName = "$displayname";
			public const string Email = "$email";
		}
		
		private readonly Lazy<string[]> templates;

		public SignerDisplayNameFormatter(SignerDisplayNameTemplatesGetter templateGetter)
		{
			// Lazy delays reading the preferences until a name is first needed, and caches the
			// result for the lifetime of this formatter.
			this.templates = new Lazy<string[]>(templateGetter);
		}
		
		public SignerDisplayNameFormatter()
			: this(() => new string[0])
		{
		}
		
		public SignerDisplayNameFormatter(IModsTrustPreferences preferences)
			: this(() => preferences.SignerDisplayNameTemplates)
		{
		}

		public SignerDisplayInfo Format(UserDisplayInfo principalDisplayInfo)
		{
			string formattedName = Format(this.templates.Value, principalDisplayInfo.CompositeName, principalDisplayInfo.DisplayName, principalDisplayInfo.Email);
			return new SignerDisplayInfo(formattedName, formattedName);
		}

		/// <summary>
		/// Empty templates are skipped. A template is skipped when it uses $displayname or $email
		/// and that value is empty, so no blank is substituted. With no usable template the result
		/// is "displayName (compositeName)", or just compositeName.
		/// </summary>
		internal static string Format(IEnumerable<string> displayNameTemplates, string compositeName, string displayName, string email)
		{
			// compositeName is the one value that is always required, because it is the final
			// fallback.
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(compositeName), compositeName);

			foreach (string template in displayNameTemplates.Where(t => !string.IsNullOrEmpty(t)))
			{
				if (template.Contains(Variables.DisplayName) && string.IsNullOrEmpty(displayName)) continue;
				if (template.Contains(Variables.Email) && string.IsNullOrEmpty(email)) continue;

				var variables = new[]
				{
					Tuple.Create(Variables.DisplayName, displayName),
					Tuple.Create(Variables.CompositeName, compositeName),
					Tuple.Create(Variables.Email, email),
				};
				
				return Replace(template, variables, 0);
			}

			if (!string.IsNullOrEmpty(displayName))
			{
				return displayName + " (" + compositeName + ")";
			}
			else
			{
				return compositeName;
			}
		}

		private static string Replace(string template, Tuple<string, string>[] variableNamesAndValues, int variableIndex)
		{
			// Splits on each variable in turn and recurses into the pieces, so a substituted value
			// is never scanned again for later variables. The order is display name, then
			// composite name, then email. Example: "$displayname <$email>" with "Ann" and "a@x"
			// gives "Ann <a@x>".
			Tuple<string, string> variableNameAndValue = variableNamesAndValues[variableIndex];

			var parts = template.Split(new[] { variableNameAndValue.Item1 }, StringSplitOptions.None);

			if (++variableIndex < variableNamesAndValues.Length)
			{
				parts = parts.Select(part => Replace(part, variableNamesAndValues, variableIndex)).ToArray();
			}

			// A null value joins as empty. Only $compositename can be reached with a value that is
			// not guaranteed non-empty, and that value is required.
			return string.Join(variableNameAndValue.Item2, parts);
		}
	}
}
