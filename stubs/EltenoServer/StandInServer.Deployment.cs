// The client deployment of the stand-in server (see StandInServer.cs): a stand-in, not the real
// server. It serves the deployment area "Production" from a folder of deployment packages (the zip
// files that 080's Package.Save writes, whatever their names): "manifest.xml" lists the client
// module of each package (the id, name, version, client, platform and framework its Metadata.xml
// holds) with the path of its contents archive, and that path answers the archive itself (the
// package's "Contents/<CabinetName>" entry), which the client downloads and hands to the setup
// launcher. The setup launcher and its .config, which the client downloads beside the modules, come
// from the stand-in's own folder, where the build puts them.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Xml;

namespace EltenoServer
{
	public sealed partial class StandInServer
	{
		private const string DeploymentAreaPath = "/elteno/deployment/Production/";

		/// <summary>The folder of the deployment packages; null when the stand-in serves none.</summary>
		public string DeploymentFolder { get; set; }

		/// <summary>
		/// Answers a request for a file of the deployment area; false when the request is not for
		/// one (or no deployment folder is set).
		/// </summary>
		private bool AnswerDeployment(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			if (DeploymentFolder == null || !path.StartsWith(DeploymentAreaPath, StringComparison.Ordinal))
				return false;
			if (!Authorized(context))
				return true;

			string file = Uri.UnescapeDataString(path.Substring(DeploymentAreaPath.Length));
			if (file == "manifest.xml")
			{
				Send(context, 200, "text/xml; charset=utf-8", DeploymentManifest());
				return true;
			}

			byte[] content = null;
			foreach (string package in Directory.GetFiles(DeploymentFolder))
			{
				content = content ?? ReadPackage(package, (metadata, archive) =>
					metadata.GetAttribute("CabinetName") == file ? ReadEntry(archive, "Contents/" + file) : null);
			}
			if (content == null && (file == "Elteno.Dxp.SetupLauncher.exe" || file == "Elteno.Dxp.SetupLauncher.exe.config"))
			{
				string launcher = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
				content = File.Exists(launcher) ? File.ReadAllBytes(launcher) : null;
			}

			if (content == null)
			{
				Send(context, 404, "text/plain", "Not found");
				return true;
			}
			context.Response.StatusCode = 200;
			context.Response.ContentType = "application/octet-stream";
			context.Response.ContentLength64 = content.Length;
			context.Response.OutputStream.Write(content, 0, content.Length);
			context.Response.Close();
			return true;
		}

		/// <summary>
		/// The area's manifest: one module element a package that holds a client module, its path
		/// the name of the package's contents archive.
		/// </summary>
		private string DeploymentManifest()
		{
			var text = new StringBuilder("<manifest><modules>");
			foreach (string package in Directory.GetFiles(DeploymentFolder))
			{
				text.Append(ReadPackage(package, (metadata, archive) =>
				{
					if (!(metadata.SelectSingleNode("ClientModule") is XmlElement module))
						return null;
					var entry = new StringBuilder("<module>");
					foreach (string name in new[] { "id", "name", "version", "intendedClient", "intendedPlatform", "targetFramework", "languagePackCulture" })
					{
						if (module.SelectSingleNode(name) is XmlElement value)
							entry.Append(value.OuterXml);
					}
					return entry.Append("<path>").Append(System.Security.SecurityElement.Escape(metadata.GetAttribute("CabinetName"))).Append("</path></module>").ToString();
				}));
			}
			return text.Append("</modules><forceUpdate>false</forceUpdate></manifest>").ToString();
		}

		/// <summary>
		/// Opens a package and hands its Metadata.xml root element and the package to
		/// <paramref name="read"/>; null when the file is no package.
		/// </summary>
		private static T ReadPackage<T>(string file, Func<XmlElement, ZipArchive, T> read) where T : class
		{
			try
			{
				using (var archive = new ZipArchive(File.OpenRead(file)))
				{
					byte[] metadata = ReadEntry(archive, "Metadata.xml");
					if (metadata == null)
						return null;
					var document = new XmlDocument();
					using (var stream = new MemoryStream(metadata))
						document.Load(stream);
					return read(document.DocumentElement, archive);
				}
			}
			catch (InvalidDataException)
			{
				return null;
			}
		}

		/// <summary>The bytes of an entry (its path with either separator), or null.</summary>
		private static byte[] ReadEntry(ZipArchive archive, string name)
		{
			foreach (ZipArchiveEntry entry in archive.Entries)
			{
				if (entry.FullName.Replace('\\', '/') != name)
					continue;
				using (Stream stream = entry.Open())
				using (var copy = new MemoryStream())
				{
					stream.CopyTo(copy);
					return copy.ToArray();
				}
			}
			return null;
		}
	}
}
