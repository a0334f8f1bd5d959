using System;
using System.Net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Services.Http
{
	/// <summary>Easier to use dto for base options objects on http needs.</summary>
	[EltenoInternal(Justification = "Internal API to connectors.")]
	public class RequestOptions
	{
		/// <summary>Duration we allow selecting delay before the request aborts.</summary>
		public TimeSpan? Timeout { internal get; set; }

		/// <summary>Optional: CancellationToken that can be used to interrupt the HTTP request.</summary>
		public System.Threading.CancellationToken? CancellationToken { internal get; set; }

		/// <summary>Override automatic decompression that is default on, see <see cref="HttpSettings.RequestAutomaticDecompression"/>.</summary>
		public DecompressionMethods? AutomaticDecompression { internal get; set; }

		/// <summary>
		/// A missing, zero or negative timeout falls back to the global setting. Above about 24.8
		/// days the cast to int overflows.
		/// </summary>
		internal int TimeoutMs => this?.Timeout != null && this.Timeout.Value.TotalMilliseconds>0
			? (int)this.Timeout.Value.TotalMilliseconds
			: HttpSettings.TimeoutMs;

		/// <summary>HTTP method used to do requests.</summary>
		public RequestMethod Method { internal get; set; }

		/// <summary>
		/// Patch has no case here and throws, though MethodString supports it.
		/// </summary>
		internal System.Net.Http.HttpMethod HttpMethod
		{
			get
			{
				switch (this.Method)
				{
					case RequestMethod.Get:
						return System.Net.Http.HttpMethod.Get;
					case RequestMethod.Put:
						return System.Net.Http.HttpMethod.Put;
					case RequestMethod.Post:
						return System.Net.Http.HttpMethod.Post;
					case RequestMethod.Delete:
						return System.Net.Http.HttpMethod.Delete;
					case RequestMethod.Head:
						return System.Net.Http.HttpMethod.Head;
					case RequestMethod.Options:
						return System.Net.Http.HttpMethod.Options;
					case RequestMethod.Trace:
						return System.Net.Http.HttpMethod.Trace;
					default:
						throw new EnumNotImplementedException<RequestMethod>(this.Method);
				}
			}
		}

		/// <summary>
		/// Returns the method name as a string, covering Patch as well.
		/// </summary>
		internal string MethodString
		{
			get
			{
				switch (this.Method)
				{
					case RequestMethod.Get:
						return System.Net.Http.HttpMethod.Get.Method;
					case RequestMethod.Put:
						return System.Net.Http.HttpMethod.Put.Method;
					case RequestMethod.Post:
						return System.Net.Http.HttpMethod.Post.Method;
					case RequestMethod.Delete:
						return System.Net.Http.HttpMethod.Delete.Method;
					case RequestMethod.Head:
						return System.Net.Http.HttpMethod.Head.Method;
					case RequestMethod.Options:
						return System.Net.Http.HttpMethod.Options.Method;
					case RequestMethod.Trace:
						return System.Net.Http.HttpMethod.Trace.Method;
					case RequestMethod.Patch:
						return "PATCH";
					default:
						throw new EnumNotImplementedException<RequestMethod>(this.Method);
				}
			}
		}

		/// <summary>Convenient creation with option method to 'Get'.</summary>
		public static RequestOptions Get()
		{
			return new RequestOptions {Method = RequestMethod.Get};
		}

		/// <summary>Convenient creation with option method to 'Post'.</summary>
		public static RequestOptions Post()
		{
			return new RequestOptions {Method = RequestMethod.Post};
		}

		/// <summary>
		/// Parsing ignores case, so "post" gives Post. Numeric strings also parse, even ones
		/// matching no defined member.
		/// </summary>
		internal static RequestMethod ToRequestMethod(string method)
		{
			if(!Enum.TryParse(method, true, out RequestMethod requestMethod))
			{
				throw new InvalidOperationException("HTTP request method '" + method + "' is not a valid.");
			}
			return requestMethod;
		}
	}
}
