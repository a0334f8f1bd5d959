using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.SubProcess
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			// The first five arguments are fixed: module name, class name, UI culture, the folder
			// of the assembly bindings file and the count of search-folder pairs; the pairs and
			// the two session ids follow, so a count of zero still needs two trailing arguments.
			const int numberOfOffsetArgs = 7;
			string progFolder = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).LocalPath;
			try 
			{                
				if(args.Length<numberOfOffsetArgs) 
					throw new ArgumentException("Too few arguments.");
				var assemblyName = args[0];
				var className = args[1];
				var culture = args[2];
				Thread.CurrentThread.CurrentUICulture = CultureFactory.CreateCulture(culture);
				var bindingsFolder = args[3];
				// A negative or oversized count is not checked here; with count 2 the pairs sit at
				// indexes 5..8, the session ids at 9 and 10, and module arguments start at index 11.
				var codeBasesLength = int.Parse(args[4]);
				var probingPaths = new List<Tuple<string, bool>>();
				// Each search folder takes two arguments, a path and a bool, so with count 3 this
				// reads indexes 5, 7 and 9 as paths and 6, 8 and 10 as flags.
				for (int i = numberOfOffsetArgs-2; i < numberOfOffsetArgs-2+2*codeBasesLength; i+=2)
				{
					var path = args[i];
					var temporaryPath = bool.Parse(args[i+1]);
					probingPaths.Add(new Tuple<string, bool>(path, temporaryPath));
				}

				var assemblyResolver = new AssemblyResolver(AssemblyResolver.MatchingStrategy.AssemblyBindingOrClosestHigherVersion);
				assemblyResolver.ErrorLogFile = Path.Combine(progFolder, "Subprocess-exception-log.txt");

				foreach (var probingPath in probingPaths)
				{
					assemblyResolver.AddProbingPath(probingPath.Item1, probingPath.Item2);
				}

				// Register assembly bindings
				var bindingFile = Path.Combine(bindingsFolder, "AssemblyBindings.txt");
				if (File.Exists(bindingFile))
				{
					IEnumerable<AssemblyBinding> bindings = AssemblyBinding.ReadAssemblyBindingsFromFile(bindingFile);
					assemblyResolver.AddAssemblyBindings(bindings);
				}
				// Probing paths and bindings are registered before resolving starts, so the first
				// load below already sees them.
				assemblyResolver.StartResolving();
				
				var temp = new List<string>();
				// Everything after the folder pairs and the session ids is passed to the module
				// constructor as one string array, and may be empty.
				for (int i = numberOfOffsetArgs+2*codeBasesLength; i < args.Length; i++)
				{
					temp.Add(args[i]);
				}

				Assembly ass = assemblyResolver.AssemblyFromNameLoader(new AssemblyName(assemblyName));
				// The constructor must take a single string[]; className is matched
				// case-sensitively.
				var module = ass.CreateInstance(className, false, BindingFlags.CreateInstance, null, new object[] { temp.ToArray() }, null, null);

				if (module != null)
				{
					var meth = module.GetType().GetMethod("Execute");
					if (meth != null)
					{
						try
						{
							// Execute receives one object[] holding the probing list and the
							// resolver, so its signature must take exactly one parameter.
							meth.Invoke(module, new object[] { new object[] {probingPaths,assemblyResolver }});
						}
						catch (Exception ex)
						{
							WriteToErrorLog(progFolder, args, ex.ToString());
							return -1;
							
						}
					}
				}
				else
				{
					WriteToErrorLog(progFolder, args, "Failed to create the instance.");
					return -1;
				}
			} 
			catch (Exception exp) 
			{
				// Any failure during setup, loading or creation is logged with the full argument
				// list and yields exit code -1.
				WriteToErrorLog(progFolder, args, exp.ToString());
				return -1;
			}

			return 0;
		}

		/// <summary>
		/// Appends to the same log file name the resolver uses; a failure to write is swallowed so
		/// logging never masks the exit code.
		/// </summary>
		private static void WriteToErrorLog(string folder, string[] args, string message)
		{
			try {
				using (StreamWriter sw = File.AppendText(Path.Combine(folder, "Subprocess-exception-log.txt"))) {
					sw.WriteLine("Exception with the following arguments:");
					foreach (var arg in args)
						sw.WriteLine(arg);
					sw.Write(message);
					sw.Flush();
				}
			} catch (Exception) { }
		}
	}
}
