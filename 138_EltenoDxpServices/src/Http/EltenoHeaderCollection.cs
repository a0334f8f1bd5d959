using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using log4net;

namespace Elteno.Dxp.Services.Http
{
	/// <summary>
	/// Header names compare case-insensitively, so "content-type" and "Content-Type" find the same
	/// entry.
	/// </summary>
	internal class EltenoHeaderCollection : Dictionary<string, IEnumerable<string>>
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(EltenoHeaderCollection));

		private static readonly ConcurrentDictionary<HttpRequestHeader, string> RequestHeaderTranslationCache = new ConcurrentDictionary<HttpRequestHeader, string>();

		private static readonly ConcurrentDictionary<HttpResponseHeader, string> ResponseHeaderTranslationCache = new ConcurrentDictionary<HttpResponseHeader, string>();

		public EltenoHeaderCollection(WebHeaderCollection headers) : base(headers.Count, StringComparer.OrdinalIgnoreCase)
		{
			foreach (string key in headers.Keys)
			{
				this[key] = headers.GetValues(key);
			}
		}

		/// <summary>
		/// Several values of one header are joined with commas, e.g. "a" and "b" give "a,b"; a
		/// missing header gives null.
		/// </summary>
		public string this[HttpResponseHeader header] => GetValueIfExistOrNull(header);

		public string GetValueIfExistOrNull(string headerName)
		{
			return !TryGetValue(headerName, out var values) ? null : ToHeaderValueString(values);
		}

		public string GetValueIfExistOrNull(HttpResponseHeader header)
		{
			return GetValueIfExistOrNull(ToHeaderName(header));
		}

		public IEnumerable<string> GetValuesIfExistOrNull(string headerName)
		{
			return !TryGetValue(headerName, out var values) ? null : values;
		}

		public IEnumerable<string> GetValuesIfExistOrNull(HttpResponseHeader header)
		{
			return GetValuesIfExistOrNull(ToHeaderName(header));
		}

		public override string ToString()
		{
			return ToString("  ");
		}

		public string ToString(string separator)
		{
			return string.Join(
				separator,
				this.Select(pair => pair.Key + ":" + ToHeaderValueString(pair.Value)));
		}

		public string ToString(string separator, Func<string, bool> whereFunc)
		{
			return string.Join(separator,
					this.Where(h => whereFunc(h.Key))
						.Select(
							pair => pair.Key + ":" + ToHeaderValueString(pair.Value)));
		}

		/// <summary>
		/// Null values give an empty string, so a header present with no values prints as "Name:".
		/// </summary>
		public static string ToHeaderValueString(IEnumerable<string> headerValues)
		{
			return headerValues != null ? string.Join(",", headerValues) : "";
		}

		/// <summary>
		///     If multiple authentication schemes applies for AuthenticationSchemes they are ordered by selection
		///     preference: Basic, Negotiate and Ntlm as reported by
		///     https://msdn.microsoft.com/en-us/library/system.net.authenticationschemes(v=vs.110).aspx
		/// </summary>
		/// <param name="headerValues">the values for a WWW-Authenticate header</param>
		/// <param name="authenticationSchemes">may be</param>
		public static bool TryGetAuthenticationScheme(IEnumerable<string> headerValues,
			out AuthenticationSchemes authenticationSchemes, out string parameter)
		{
			// The first value line with Basic, Negotiate or Ntlm wins; unparsable or other schemes
			// are skipped.
			authenticationSchemes = AuthenticationSchemes.None;
			parameter = null;
			if (headerValues == null)
			{
				return false;
			}
			foreach (var value in headerValues)
			{
				if (AuthenticationHeaderValue.TryParse(value, out var authenticationHeader))
				{
					if ("Basic".Equals(authenticationHeader.Scheme, StringComparison.OrdinalIgnoreCase))
					{
						authenticationSchemes = AuthenticationSchemes.Basic;
					}
					else if ("Negotiate".Equals(authenticationHeader.Scheme, StringComparison.OrdinalIgnoreCase))
					{
						authenticationSchemes = AuthenticationSchemes.Negotiate;
					}
					else if ("Ntlm".Equals(authenticationHeader.Scheme, StringComparison.OrdinalIgnoreCase))
					{
						authenticationSchemes = AuthenticationSchemes.Ntlm;
					}
					else
					{
						continue; // go for maybe supported scheme in another value line
					}
					parameter = authenticationHeader.Parameter;
					break;
				}
			}
			return authenticationSchemes != AuthenticationSchemes.None;
		}

		/// <summary>
		/// Get hash values of the response content, based on possible Digest and Content-MD5 headers.
		/// </summary>
		/// <param name="contentHashes">To be filled with found hash values, varying from 0 to 4 in a normal case, empty if there are no matches.</param>
		/// <returns>True if significant hash values, false if no hash values are to be found.</returns>
		public bool TryGetResponseContentHashes(out Dictionary<string, byte[]> contentHashes)
		{
			contentHashes = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
			var digests = GetValuesIfExistOrNull("Digest");
			if (digests != null)
			{
				foreach (var digest in digests)
				{
					// Splits on commas and spaces, so "SHA-256=abc, MD5=def" gives two parts. The
					// split at the first "=" only keeps Base64 padding inside the value.
					foreach (var hashPart in digest.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
					{
						var keyValue = hashPart.Split(new[] { '=' }, 2);
						if (keyValue.Length != 2)
						{
							Log.Debug($"Failed to parse Digest header value '{hashPart}'");
							continue;
						}
						try
						{
							// A repeated algorithm overwrites the earlier value.
							contentHashes[keyValue[0]] = Convert.FromBase64String(keyValue[1]); // key would be for example SHA-256
						}
						catch (FormatException e)
						{
							Log.Debug($"Failed to parse Digest header value '{hashPart}'", e);
						}
					}
				}
			}
			var md5Hash = GetValueIfExistOrNull("Content-MD5");
			if (!string.IsNullOrEmpty(md5Hash))
			{
				try
				{
					// Content-MD5 overwrites any MD5 digest taken from the Digest header.
					contentHashes["MD5"] = Convert.FromBase64String(md5Hash);
					return true;
				}
				catch (FormatException e)
				{
					Log.Debug($"Failed to parse Content-MD5 header value '{md5Hash}'", e);
				}
			}
			// Reached when there is no usable Content-MD5; true only if some Digest entry was
			// decoded.
			return contentHashes.Count > 0;
		}

		public static string ToHeaderName(HttpRequestHeader requestHeader)
		{
			// The cache keeps the temporary WebHeaderCollection from being built more than once
			// per enum value; GetOrAdd may still run the translation twice under concurrency,
			// giving the same result.
			return RequestHeaderTranslationCache.GetOrAdd(requestHeader, TranslateEnum);

			string TranslateEnum(HttpRequestHeader header)
			{
				// no transform defined for some headers in .NET, Expect and Referer to name a few, so needs a work-around from enum to string
				var webHeaderCollection = new WebHeaderCollection();
				// Setting one value on an empty collection makes that header's name the only key.
				webHeaderCollection.Set(header, string.Empty);
				return webHeaderCollection.AllKeys[0];
			}
		}

		public static string ToHeaderName(HttpResponseHeader responseHeader)
		{
			return ResponseHeaderTranslationCache.GetOrAdd(responseHeader, TranslateEnum);

			string TranslateEnum(HttpResponseHeader header)
			{
				// no transform defined for accept-ranges, content-range and p3p in .NET, so needs a work-around from enum
				// to string
				var webHeaderCollection = new WebHeaderCollection();
				webHeaderCollection.Set(header, string.Empty);
				return webHeaderCollection.AllKeys[0];
			}
		}

		/// <summary>
		///     Prepared for serialization as "The Wise Benevolent Dictator" have decided it should be.
		/// </summary>
		/// <remarks>https://social.msdn.microsoft.com/Forums/silverlight/en-US/35d1445b-f1d2-439b-816d-b7e57f151195/243</remarks>
		protected EltenoHeaderCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
