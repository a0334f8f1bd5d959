using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.TypeScript;
using Newtonsoft.Json.Linq;

namespace Elteno.Dxp.Web.Typed
{
	/// <summary>
	/// A class that services the
	/// method modifyState(method: string, args: { object of [key]: value }) -> Promise{null}
	/// method readState(method: string, args: { object of [key]: value }) -> Promise{null}
	/// on the TypeScript side. It calls the TypeScript provided initialization function of the web view and passes it
	/// the serialized initialization argument. The service methods of the web view are marked by either the
	/// Modify or the Read attribute.
	/// In addition, the service may have a set of parameters for the methods whose names, when camel cased, match
	/// the names of keys in the args bag. In addition, these parameters can be of any primitive value, or
	/// a Nullable\<VALUE\>.
	/// 
	/// This class also supports cancellation of operations.
	/// </summary>
	sealed partial class TypedWebViewHandler
	{
		private readonly IReadOnlyDictionary<string, InvocationHandler> invocationHandlers;
		private readonly IReadOnlyDictionary<string, Func<MethodInfo, string, object>> internalHandlers;
		/// <summary>
		/// Not readonly because Initialize replaces it; the Cancel handler reads the field, so it
		/// always uses the current manager.
		/// </summary>
		private OperationManager operations;
		private readonly string qualifiedScriptTypeName;
		private readonly ITypedWebView<object> webViewImpl;
		private readonly bool includeErrorDetails;

		public TypedWebViewHandler(IServiceProvider serviceProvider, ITypedWebView<object> webViewImpl)
		{
			var webAnalysis = serviceProvider.GetService<IWebAnalysis>();
			// Without a web analysis service, detailed errors are included by default.
			includeErrorDetails = webAnalysis == null || webAnalysis.Configuration.IncludeDetailedErrorInformation;
			this.webViewImpl = webViewImpl;

			var scriptType = this.webViewImpl.GetType();
			// Lookup ignores case, so a camel-cased client name matches a Pascal-cased method; two
			// methods differing only in case make ToDictionary throw.
			invocationHandlers = InvocationHandler.Enumerate(scriptType).ToDictionary(h => h.Name, StringComparer.OrdinalIgnoreCase);

			qualifiedScriptTypeName = TypedWebViewScriptGenerator.GetQualifiedClassName(scriptType);

			operations = new OperationManager();
			internalHandlers = new Dictionary<string, Func<MethodInfo, string, object>>(StringComparer.OrdinalIgnoreCase)
			{
				["Cancel"] = (info, _) => operations.Cancel(info.OperationKey)
			};
		}

		public void Initialize(StringBuilder scriptBuilder)
		{
			operations = new OperationManager();
			if (webViewImpl.InitializationFunction is { } jsInitializationFunction)
			{
				_ = scriptBuilder.Append(jsInitializationFunction).Append('(').Append(TypeScriptMarshaller.CamelCase.SerializeObject(webViewImpl.InitializationArg)).Append(')').Append(';');
			}
		}

		public string InvokeModify(string method, string args)
		{
			(var resultInJson, var operationKey) = PerformInvocation(method, args, InvocationType.Modify);

			return $"Elteno.{qualifiedScriptTypeName}.modifyFinished({JsonSerializer.Serialize(operationKey)}, {resultInJson});";
		}

		public IReadResult InvokeReadOnBackgroundThread(string method, string args)
		{
			return new JsonReadResult(PerformInvocation(method, args, InvocationType.Read).resultInJson);
		}

		(string resultInJson, string operationKey) PerformInvocation(string method, string args, InvocationType invocationType)
		{
			// the method name is the call object, so it can be a serialized object
			var methodInfo = JsonSerializer.Deserialize<MethodInfo>(method);
			// Internal calls such as Cancel skip the operation manager, so a cancel is never
			// queued behind the operation it targets.
			if (methodInfo.IsInternal)
			{
				return (resultInJson: HandleInternalInvocation(methodInfo, args), operationKey: methodInfo.OperationKey);
			}

			// Naming a Read method in a modify call, or the reverse, fails the same way as an
			// unknown name.
			Robustness.Validate(invocationHandlers.TryGetValue(methodInfo.Name, out var serviceMethod) && serviceMethod.Type == invocationType, string.Format("Unsupported {0} method: '{1}'.", invocationType, methodInfo.Name));

			ResultWrapper resultObject = null;
			try
			{
				// Operation is used to keep track of otherwise opaque handlers. If a generation is given, Start becomes blocking, such that only
				// one operation -be it regular .NET methods or event handlers- can be carried out for any given key. Start also takes care of starting
				// the operations in the right order, so we're not doing anything that targets an old generation after a new one.
				// Conversely, if a generation cannot be given, the Start method just stores it in an ephemeral collection, such that it can be attempted
				// cancelled. In either case, the variable 'cancellationToken' will be linked to the request of the one with the same key, so calling Cancel
				// on the operations class with just the key, will call Cancel on that generation's cancellation token. Closely related to how operations are
				// cancelled, we also want to create a cancellation delegate progress, which links the current operation with the progress that we may provide
				// together with a cancellation token.
				using (var operation = operations.Start(methodInfo.OperationKey, methodInfo.Generation))
				{
					var cancellationToken = operation.CancellationToken;

					if (invocationType == InvocationType.Read)
					{
						// create a new cancellation delegate progress that reports cancellation as soon as the token we've obtained from the
						// operation is cancelled. This mediates cancellation of the operation to the methods we invoke and lets us report the progress
						// simultaneously.
						ProgressService.CurrentProgress = new CancellationDelegateProgress("TypedWebViewReadProgress", "TypedWebViewReadProgress", () => cancellationToken.IsCancellationRequested, ProgressService.CurrentProgress, false);
					}
					try
					{
						var result = new ResultWrapper(serviceMethod.Invoke(webViewImpl, args, operation.CancellationToken));
						resultObject = result;
					}
					catch (Exception e)
					{
						// A transformed exception replaces the original; otherwise the original
						// exception continues.
						throw webViewImpl.TransformException(e) ?? e;
					}
				}
			}
			catch (TypedWebViewException e)
			{
				// Becomes an error result for the client instead of a failed call; details follow
				// the configuration setting.
				resultObject = new ResultWrapper(new Error(e.ShortLocalizedMessage, e.GetDetails(includeErrorDetails)));
			}
			catch (Exception e) when (e is OperationCanceledException || e is CanceledException)
			{
				// Cancellation, including a refused old generation, is reported as a result with
				// Cancelled set, not as an error.
				resultObject = new ResultWrapper(null) { Cancelled = true };
			}

			// Other exceptions propagate to the caller; only success, user errors and cancellation
			// are serialized.
			return (resultInJson: TypeScriptMarshaller.CamelCase.SerializeObject(resultObject), operationKey: methodInfo.OperationKey);
		}

		private string HandleInternalInvocation(MethodInfo methodInfo, string args)
		{
			// An unknown internal name throws KeyNotFoundException.
			var result = internalHandlers[methodInfo.Name].Invoke(methodInfo, args);
			return TypeScriptMarshaller.CamelCase.SerializeObject(result);
		}

		/// <summary>
		/// Takes in a fully qualified service method name from TypeScript serialized as Json data; in addition, it has optional
		/// additional arguments from TypeScript.
		/// </summary>
		sealed class MethodInfo
		{
			/// <summary>
			/// Created by JSON deserialization of the method string sent by the client.
			/// </summary>
			[UsedImplicitly]
			public MethodInfo(string name, string operationKey, int? generation, bool isInternal)
			{
				Robustness.ValidateArgumentNotNull(nameof(name), name);
				Name = name;
				OperationKey = operationKey;
				Generation = generation;
				IsInternal = isInternal;
			}

			public string Name { get; }
			public string OperationKey { get; }
			public int? Generation { get; }
			public bool IsInternal { get; }
		}

		sealed class ResultWrapper
		{
			public ResultWrapper(object data)
			{
				Data = data;
			}

			public ResultWrapper(Error error)
			{
				Error = error;
			}

			[UsedImplicitly]
			public object Data { get; }

			[UsedImplicitly]
			public Error Error { get; }

			/// <summary>
			/// Null unless cancelled, so only cancelled results carry a true flag.
			/// </summary>
			[UsedImplicitly]
			public bool? Cancelled { get; set; }
		}

		sealed class Error
		{
			public Error(string shortMessage, string details)
			{
				ShortMessage = shortMessage;
				Details = details;
			}

			[UsedImplicitly]
			public string ShortMessage { get; }

			[UsedImplicitly]
			public string Details { get; }
		}
	}
}
