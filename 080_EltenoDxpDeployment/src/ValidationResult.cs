namespace Elteno.Dxp.Deployment
{
	using Elteno.Dxp.Internal.Utilities;

	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Text;
	using Elteno.Dxp.Framework.ModuleHandling;

	[SuppressMessage("Microsoft.Design", "CA1012", Justification = "The constructor does not create any object.")]
	internal class ValidationResult
	{
		/// <summary>
		/// Hard issues are stored as text lines; hasIssues tracks them because an issue string
		/// could be empty.
		/// </summary>
		private readonly StringBuilder issues;

		private bool hasIssues;

		private IntendedClient clientWithIssues;

		/// <summary>
		/// Potential missing-reference issues keyed by the referencing assembly; each entry holds
		/// the referenced assembly name and message.
		/// </summary>
		private readonly Dictionary<string, List<IssueAndAssembly>> potentialIssues;

		public ValidationResult()
		{
			this.issues = new StringBuilder();

			this.potentialIssues = new Dictionary<string, List<IssueAndAssembly>>();
		}

		/// <summary>
		/// Gets a value indicating if there are validation issues that must be resolved before the package can be deployed.
		/// </summary>
		public virtual bool HasIssues
		{
			get { return hasIssues; }
		}

		/// <summary>
		/// Gets a value indicating if there are validation issues that should be resolved before the package can be deployed.
		/// </summary>
		public virtual bool HasPotentialIssues
		{
			get { return potentialIssues.Count > 0; }
		}

		/// <summary>
		/// Gets all the issues that must be resolved before the package can be deployed.
		/// </summary>
		public string Issues
		{
			get
			{
				return issues.ToString();
			}
		}

		/// <summary>
		/// Gets all the issues that should be resolved before the package can be deployed.
		/// </summary>
		public string PotentialIssues
		{
			get
			{
				StringBuilder result = new StringBuilder();
				foreach (var assemblyReferenceIssues in potentialIssues)
				{
					foreach (var issue in assemblyReferenceIssues.Value)
					{
						result.AppendLine(issue.Issue);
					}
				}
				return result.ToString();
			}
		}

		/// <summary>
		/// Gets or sets the client that has issues.
		/// </summary>
		public IntendedClient ClientWithIssues 
		{
			get { return clientWithIssues; }
			set { clientWithIssues = value; }
		}

		internal virtual void ReportIssue(string issue, params object[] args)
		{
			issues.AppendLine(Localization.FormatInvariant(issue, args));
			hasIssues = true;
		}

		internal void ReportPotentialMissingReferenceIssue(string assembly, string referencedAssembly, string issue)
		{
			var value = new IssueAndAssembly();
			value.AssemblyName = referencedAssembly;
			value.Issue = issue;
			// Duplicate reports for the same pair are kept, each adding its own entry.
			if (this.potentialIssues.TryGetValue(assembly, out var values))
			{
				values.Add(value);
			}
			else
			{
				values = new List<IssueAndAssembly>();
				values.Add(value);
				this.potentialIssues.Add(assembly, values);
			}
		}

		/// <summary>
		/// Each explicit reference cancels one matching potential issue, matched by referenced
		/// assembly name ignoring case; every remaining issue is promoted to a hard issue.
		/// </summary>
		internal void ResolvePotentialIssues(Dictionary<string, List<string>> explicitReferences)
		{
			foreach(var explicitAssemblyReferences in explicitReferences)
			{
				if (this.potentialIssues.TryGetValue(explicitAssemblyReferences.Key, out var values))
				{
					foreach (var explicitReference in explicitAssemblyReferences.Value)
					{
						for (int i = values.Count - 1; i >= 0; i--)
						{
							if (string.Compare(values[i].AssemblyName, explicitReference, System.StringComparison.OrdinalIgnoreCase) == 0)
							{
								values.RemoveAt(i);
								break;
							}
						}
					}
				}
			}

			// Keys are collected first because a dictionary cannot be changed while it is
			// enumerated.
			var emptyIssues = new List<string>();
 
			foreach (var assemblyReferenceIssues in this.potentialIssues)
			{
				emptyIssues.Add(assemblyReferenceIssues.Key);
				if (assemblyReferenceIssues.Value.Count > 0)
				{
					foreach (var issue in assemblyReferenceIssues.Value)
					{
						this.issues.AppendLine(issue.Issue);
					}
				}
			}
			foreach (var assemblyName in emptyIssues)
			{
				var vs = this.potentialIssues[assemblyName];
				if (vs.Count == 0)
				{
					this.potentialIssues.Remove(assemblyName);
				}
			}

			// Recomputed from the text, so hard issues reported earlier keep this true.
			this.hasIssues = this.issues.Length > 0;
		}


		/// <summary>
		/// A struct, so the list holds copies; editing an element retrieved from the list does not
		/// change the stored value.
		/// </summary>
		private struct IssueAndAssembly
		{
			public string Issue;
			public string AssemblyName;
		}

	}
}
