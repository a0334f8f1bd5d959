/*
 * Disposable bridge between a document node model and a custom web view. It reads from a snapshot
 * node and modifies the model, both by method name and argument string. It also serves HTTP
 * content from a snapshot node, exposes a style node, and is told when an update is required.
 */
using System;
using System.Net.Http;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;

namespace Elteno.Dxp.Application.Extension
{
	internal interface ICustomViewFacade<TModel> : IDisposable
			where TModel : DocumentNode
	{
		Framework.Styles.ContainmentModel.INode StyleNode { get; }
		HttpContent GetResource(string args, TModel snapshotNode);
		CustomView<TModel> GetImplWebView();
		string Read(string method, string args, TModel snapshotNode);

		void Modify(string method, string args, TModel model);

		void OnUpdateRequired();
	}
}
