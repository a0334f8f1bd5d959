// The command line of the stand-in server (see StandInServer.cs): a stand-in, not the real server.
using System;
using System.IO;

namespace EltenoServer
{
	internal static class Program
	{
		/// <summary>
		/// EltenoServer.exe [--port 8099] [--user NAME] [--password PASSWORD]: serves on
		/// 127.0.0.1 until Enter is pressed or stdin closes.
		/// </summary>
		private static int Main(string[] args)
		{
			int port = 8099;
			string user = "analyst";
			string password = "analyst";
			string deployment = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port": port = int.Parse(args[i + 1]); break;
					case "--user": user = args[i + 1]; break;
					case "--password": password = args[i + 1]; break;
					// [--deployment FOLDER]: the client deployment's packages (StandInServer.Deployment.cs).
					case "--deployment": deployment = Path.GetFullPath(args[i + 1]); break;
					default:
						Console.Error.WriteLine("Usage: EltenoServer.exe [--port N] [--user NAME] [--password PASSWORD]");
						return 1;
				}
			}

			using (StandInServer server = new StandInServer(port, user, password))
			{
				server.DeploymentFolder = deployment;
				Console.WriteLine("EltenoServer stand-in on " + server.Address + " (user " + user + ")");
				Console.ReadLine();
			}

			return 0;
		}
	}
}
