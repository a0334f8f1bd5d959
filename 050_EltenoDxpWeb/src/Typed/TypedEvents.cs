using System;
using System.Runtime.CompilerServices;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.TypeScript;

namespace Elteno.Dxp.Web.Typed
{
	/// <summary>
	/// Events let you trigger a method call in the JavaScript code of a typed web view from C#. The events have to be
	/// registered in client-code Typed.register[Web|Document]WebViewWithEvents(). This base class handles client events with
	/// no event data.
	/// </summary>
	internal class TypedEvent
	{
		/// <summary>
		/// CallerMemberName supplies the declaring property name, which is camel cased to match the
		/// client handler, for example OnSelectionChanged becomes onSelectionChanged.
		/// </summary>
		public TypedEvent([CallerMemberName] string eventName = "")
		{
			// An explicit empty name is rejected.
			Robustness.ValidateArgumentNotNullOrEmptyString("eventName", eventName);
			EventName = TypeScriptMarshaller.CamelCase.GetMemberName(eventName);
		}

		public string EventName { get; }

		/// <summary>
		/// Triggers the event, triggering a call to the JavaScript handler of the same name, with no event data.
		/// </summary>
		public void Trigger(IEventfulWebView webView)
		{
			// No data is sent, so the client receives a serialized null.
			webView.TriggerEvent(EventName, null);
		}
	}

	/// <summary>
	/// Indicates that the type has typed event support.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	internal class TypedEventsAttribute : Attribute
	{
	}

	/// <summary>
	/// Events let you trigger a method call in the JavaScript code of a typed web view from C#. The events have to be
	/// registered in client-code Typed.register[Web|Document]ViewWithEvents(). This class handles client events with event data.
	/// </summary>
	internal class TypedEvent<T> : TypedEvent
	{
		/// <summary>
		/// The name is taken the same way as in the base class, from the declaring member.
		/// </summary>
		public TypedEvent([CallerMemberName] string eventName = "") : base(eventName)
		{
		}

		/// <summary>
		/// Triggers the event, triggering a call to the JavaScript handler of the same name, with the given data serialized as JSON.
		/// </summary>
		public void Trigger(IEventfulWebView webView, T data)
		{
			// The data is serialized as camel-cased JSON by the web view before it is sent.
			webView.TriggerEvent(EventName, data);
		}
	}
}
