using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Xunit;
using Soap = Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// The File menu's analysis information item, which shows the open library analysis's details
	/// in a popup.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class AnalysisInformationMenuItemTests
	{
		private sealed class FileInfo : IAnalysisFileInfo
		{
			public Guid FileId => LibraryEntry.Id;
			public string FileName => "Sales";
			public LibraryEntry LibraryEntry { get; set; }
			public DateTime Modified => new DateTime(2024, 5, 1);
			public string ModifiedBy => "Tester";
			public string Path => "/Reports/Sales";
			public DateTime LastUpdateTime => Modified;
		}

		/// <summary>The web session, answering only for its file info and its configuration (no user names).</summary>
		private sealed class Session : RealProxy
		{
			private readonly IAnalysisFileInfo fileInfo;

			public Session(IAnalysisFileInfo fileInfo) : base(typeof(IWebAnalysis)) { this.fileInfo = fileInfo; }

			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				object result = call.MethodName == "get_AnalysisFileInfo" ? fileInfo
					: call.MethodName == "get_Configuration" ? new Configuration().GetTransparentProxy()
					: (object)false;
				return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
			}
		}

		private sealed class Configuration : RealProxy
		{
			public Configuration() : base(typeof(IWebConfig)) { }

			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				return new ReturnMessage(false, null, 0, call.LogicalCallContext, call);
			}
		}

		/// <summary>
		/// An analysis opened from the library while the client is not connected: no library link can
		/// be made, and the popup still opens with the analysis's name and path, its URLs left empty.
		/// </summary>
		[Fact]
		public void TheInformationPopupOpensWhenNoLibraryLinkCanBeMade()
		{
			var item = new Soap.LibraryItem
			{
				id = Guid.NewGuid().ToString(),
				parentId = Guid.NewGuid().ToString(),
				title = "Sales",
				path = "/Reports/Sales",
				type = new Soap.ItemType { id = Guid.NewGuid().ToString(), label = "dxp", labelPrefix = "elteno", displayName = "Analysis" },
				fieldsSet = new[] { Soap.Fields.Path }
			};
			var session = (IWebAnalysis)new Session(new FileInfo { LibraryEntry = new LibraryEntry(item) }).GetTransparentProxy();
			string script = null;

			// A serverless application, as the client runs offline.
			AnalysisHost.Run(application => new AnalysisInformationDropDownMenuItem(session, s => script = s).ToMenuItemHandler().Execute());

			Assert.StartsWith("Elteno.InfoPopup.show(", script);
			Assert.Contains("/Reports", script);
		}
	}
}
