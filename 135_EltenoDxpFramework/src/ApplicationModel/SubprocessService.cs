using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// The sub processes of one session: whether they can be run, through the application-wide
	/// <see cref="SubprocessServiceGlobal"/>.
	/// </summary>
	internal class SubprocessService
	{
		private readonly SubprocessServiceGlobal subprocessServiceGlobal;

		/// <summary>
		/// Creates the service of a session on top of the application-wide one.
		/// </summary>
		public SubprocessService(SubprocessServiceGlobal subprocessServiceGlobal)
		{
			Robustness.ValidateArgumentNotNull("subprocessServiceGlobal", subprocessServiceGlobal);
			this.subprocessServiceGlobal = subprocessServiceGlobal;
		}

		/// <summary>
		/// True when sub processes can be run; the first read sets them up (and may take a while).
		/// </summary>
		public bool Available
		{
			get { return this.subprocessServiceGlobal.Available; }
		}

		/// <summary>
		/// Starts a sub process of the host's bitness that runs <paramref name="type"/>, constructed
		/// with <paramref name="arguments"/>.
		/// </summary>
		/// <param name="type">The type the sub process creates.</param>
		/// <param name="arguments">The arguments given to <paramref name="type"/>.</param>
		/// <param name="redirectOutput">True to collect the standard output and error of the sub process.</param>
		/// <param name="errorText">Why the sub process could not be started.</param>
		/// <returns>The started sub process, which the caller disposes; null when it could not be started.</returns>
		public Subprocess StartSubprocess(Type type, IEnumerable<string> arguments, bool redirectOutput, out string errorText)
		{
			return this.subprocessServiceGlobal.StartSubprocess(type, null, arguments, false, redirectOutput, out errorText);
		}

		/// <summary>
		/// As <see cref="StartSubprocess(Type, IEnumerable{string}, bool, out string)"/>, with the
		/// path where the sub process finds its assemblies and whether that path is canonical.
		/// </summary>
		public Subprocess StartSubprocess(Type type, Tuple<string, bool> subprocessAssemblies, IEnumerable<string> arguments, bool redirectOutput, out string errorText)
		{
			return this.subprocessServiceGlobal.StartSubprocess(type, subprocessAssemblies, arguments, false, redirectOutput, out errorText);
		}

		/// <summary>
		/// Starts a 32 bit sub process that runs <paramref name="type"/>, constructed with
		/// <paramref name="arguments"/>.
		/// </summary>
		/// <returns>The started sub process, which the caller disposes; null when it could not be started.</returns>
		public Subprocess StartSubprocess32(Type type, IEnumerable<string> arguments, out string errorText)
		{
			return this.subprocessServiceGlobal.StartSubprocess(type, null, arguments, true, false, out errorText);
		}

		/// <summary>
		/// As <see cref="StartSubprocess32(Type, IEnumerable{string}, out string)"/>, with the path
		/// where the sub process finds its assemblies and whether that path is canonical.
		/// </summary>
		public Subprocess StartSubprocess32(Type type, Tuple<string, bool> subprocessAssemblies, IEnumerable<string> arguments, out string errorText)
		{
			return this.subprocessServiceGlobal.StartSubprocess(type, subprocessAssemblies, arguments, true, false, out errorText);
		}
	}
}
