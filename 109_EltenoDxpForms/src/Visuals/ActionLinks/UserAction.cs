using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.ActionLinks
{
	/// <summary>
	/// A named function that an action link can run on the document, listed under Functions
	/// when action links are edited and kept by name in a <see cref="RunUserActionDocumentOperation"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class UserAction
	{
		private static readonly UserAction[] AvailableUserActions =
		{
			new UserAction("ResetAllFilters", "Reset all filters", document =>
			{
				foreach (FilteringScheme scheme in document.FilteringSchemes)
				{
					scheme.ResetAllFilters();
				}
			})
		};

		private readonly Action<Document> execute;

		private UserAction(string name, string displayName, Action<Document> execute)
		{
			this.Name = name;
			this.DisplayName = displayName;
			this.execute = execute;
		}

		/// <summary>
		/// Gets the name the action is kept under.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets the name shown to the user.
		/// </summary>
		public string DisplayName { get; }

		/// <summary>
		/// Gets the functions that action links can run.
		/// </summary>
		public static IEnumerable<UserAction> GetAvailableUserActions()
		{
			return AvailableUserActions;
		}

		/// <summary>
		/// Gets the function of that name, or null when there is none.
		/// </summary>
		public static UserAction Get(string name)
		{
			return AvailableUserActions.FirstOrDefault(action => action.Name == name);
		}

		/// <summary>
		/// Runs the function on the document.
		/// </summary>
		public void Execute(Document document)
		{
			this.execute(document);
		}
	}
}
