using System;
using System.IO;
using Elteno.Dxp.Framework.Login;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Loading the saved logins when there are none yet and a default server file is read.
	/// </summary>
	public class LoginInfoCollectionLoadTests
	{
		[Fact]
		public void ABlankDefaultServerFileGivesNoLogins()
		{
			string folder = Path.Combine(Path.GetTempPath(), "LoginInfoCollectionLoadTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string currentDirectory = Environment.CurrentDirectory;
			try
			{
				File.WriteAllText(Path.Combine(folder, "DefaultServer.data"), Environment.NewLine);
				Environment.CurrentDirectory = folder;

				LoginInfoCollection logins = LoginInfoCollection.Load(folder);

				Assert.Equal(0, logins.Count);
			}
			finally
			{
				Environment.CurrentDirectory = currentDirectory;
				Directory.Delete(folder, true);
			}
		}
	}
}
