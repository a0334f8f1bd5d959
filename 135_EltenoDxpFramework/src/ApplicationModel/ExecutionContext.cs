/*
 * Collects error messages logged during an operation's execution and hands out snapshots of them.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	internal class ExecutionContext
	{
		private List<String> errors;

		public ExecutionContext()
		{
			errors = new List<String>();
		}

		public void LogErrorMessage(String errorMesssage)
		{
			errors.Add(errorMesssage);
		}

		public List<String> GetErrors()
		{
			// Returns a copy, so callers cannot alter the collected errors.
			return new List<String>(errors);
		}
	}
}
