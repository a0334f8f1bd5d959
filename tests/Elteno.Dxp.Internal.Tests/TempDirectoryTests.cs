using System;
using System.IO;
using System.Reflection;
using Elteno.Dxp.Internal.Utilities;
using Xunit;

namespace Elteno.Dxp.Internal.Tests
{
	public class TempDirectoryTests
	{
		[Fact]
		public void WithoutATempFolderSettingAServiceInstanceGetsItsFolderUnderTheSystemTempPath()
		{
			// The temporary directory and the service instance are kept once found; the test
			// finds them afresh and puts the process's own back afterwards.
			FieldInfo directoryField = typeof(ProductConstants).GetField("tempDirectory", BindingFlags.NonPublic | BindingFlags.Static);
			FieldInfo instanceField = typeof(ProductConstants).GetField("staticServiceInstanceId", BindingFlags.NonPublic | BindingFlags.Static);
			object savedDirectory = directoryField.GetValue(null);
			object savedInstance = instanceField.GetValue(null);
			string directory = null;
			try
			{
				directoryField.SetValue(null, null);
				string instance = ProductConstants.SetShortServiceInstanceId(Guid.NewGuid().ToString());

				directory = ProductConstants.TempDirectory;

				Assert.Equal(ProductConstants.GetTempDirectoryFromProductConstants(instance), directory);
			}
			finally
			{
				directoryField.SetValue(null, savedDirectory);
				instanceField.SetValue(null, savedInstance);
				if (directory != null && Directory.Exists(directory))
				{
					Directory.Delete(directory, true);
				}
			}
		}
	}
}
