using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Elteno.Dxp.Services;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using BcX509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// Checks the revocation status of a certificate with the OCSP responders named in its
	/// Authority Information Access extension. A failed or negative check is thrown as
	/// <see cref="OcspValidationException"/>.
	/// </summary>
	internal static class X509OcspValidator
	{
		private const string AuthorityInfoAccessOid = "1.3.6.1.5.5.7.1.1";
		private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

		/// <summary>
		/// Asks the certificate's OCSP responders, in order, for its status as issued by
		/// <paramref name="issuer"/>. Returns when a responder answers Good, or Unknown while
		/// <paramref name="trustUnknownResults"/> is set; <paramref name="ocspChecked"/> tells
		/// whether a responder answered at all (false only when the certificate names none and
		/// <paramref name="requireOcsp"/> is not set).
		/// </summary>
		/// <exception cref="OcspValidationException">The certificate is revoked (with
		/// <see cref="X509ChainStatusFlags.Revoked"/> and the revocation time), its status is
		/// unknown, no responder gave a valid answer, or none is named while one is required.</exception>
		internal static void ValidateStatus(X509Certificate2 certificate, X509Certificate2 issuer, bool requireOcsp, bool trustUnknownResults, out bool ocspChecked)
		{
			ocspChecked = false;
			var urls = GetOcspUrls(certificate);
			if (urls.Count == 0)
			{
				if (requireOcsp)
					throw new OcspValidationException("The certificate " + certificate.Subject + " names no OCSP responder.", X509ChainStatusFlags.RevocationStatusUnknown);
				return;
			}

			var parser = new X509CertificateParser();
			BcX509Certificate bcCertificate = parser.ReadCertificate(certificate.RawData);
			BcX509Certificate bcIssuer = parser.ReadCertificate(issuer.RawData);
			var certificateId = new CertificateID(CertificateID.DigestSha1, bcIssuer, bcCertificate.SerialNumber);
			var generator = new OcspReqGenerator();
			generator.AddRequest(certificateId);
			byte[] request = generator.Generate().GetEncoded();

			Exception lastError = null;
			foreach (var url in urls)
			{
				BasicOcspResp response;
				try
				{
					response = Send(url, request);
				}
				catch (Exception e) when (e is WebException || e is IOException || e is OcspException || e is InvalidCastException)
				{
					lastError = e;
					continue;
				}
				if (response == null || !IsSignedBy(response, bcIssuer))
				{
					lastError = new OcspValidationException("The OCSP response from " + url + " is not valid.");
					continue;
				}

				foreach (SingleResp single in response.Responses)
				{
					if (!single.GetCertID().Equals(certificateId))
						continue;

					ocspChecked = true;
					object status = single.GetCertStatus();
					if (status == CertificateStatus.Good)
						return;
					if (status is RevokedStatus revoked)
						throw new OcspValidationException("The certificate " + certificate.Subject + " has been revoked.", X509ChainStatusFlags.Revoked, revoked.RevocationTime);
					if (trustUnknownResults)
						return;
					throw new OcspValidationException("The OCSP responder " + url + " does not know the certificate " + certificate.Subject + ".", X509ChainStatusFlags.RevocationStatusUnknown);
				}
				lastError = new OcspValidationException("The OCSP response from " + url + " does not cover the certificate.");
			}

			throw new OcspValidationException("No OCSP responder gave a valid answer for the certificate " + certificate.Subject + ".", X509ChainStatusFlags.RevocationStatusUnknown, lastError);
		}

		/// <summary>
		/// The OCSP responder URLs of the certificate's Authority Information Access extension;
		/// empty when it has none.
		/// </summary>
		internal static List<string> GetOcspUrls(X509Certificate2 certificate)
		{
			var urls = new List<string>();
			var extension = certificate.Extensions[AuthorityInfoAccessOid];
			if (extension == null)
				return urls;

			var access = AuthorityInformationAccess.GetInstance(Asn1Object.FromByteArray(extension.RawData));
			foreach (AccessDescription description in access.GetAccessDescriptions())
			{
				if (description.AccessMethod.Equals(AccessDescription.IdADOcsp) && description.AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
					urls.Add(((IAsn1String)description.AccessLocation.Name).GetString());
			}
			return urls;
		}

		private static BasicOcspResp Send(string url, byte[] request)
		{
			var webRequest = (HttpWebRequest)WebRequest.Create(url);
			webRequest.Method = "POST";
			webRequest.ContentType = "application/ocsp-request";
			webRequest.Accept = "application/ocsp-response";
			webRequest.Timeout = (int)RequestTimeout.TotalMilliseconds;
			webRequest.ContentLength = request.Length;
			using (var requestStream = webRequest.GetRequestStream())
			{
				requestStream.Write(request, 0, request.Length);
			}
			using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
			using (var responseStream = webResponse.GetResponseStream())
			{
				var response = new OcspResp(responseStream);
				if (response.Status != OcspRespStatus.Successful)
					return null;
				return (BasicOcspResp)response.GetResponseObject();
			}
		}

		/// <summary>
		/// The response must be signed by the issuer itself, or by a responder certificate it
		/// carries that the issuer signed.
		/// </summary>
		private static bool IsSignedBy(BasicOcspResp response, BcX509Certificate issuer)
		{
			if (response.Verify(issuer.GetPublicKey()))
				return true;

			foreach (BcX509Certificate responder in response.GetCerts())
			{
				try
				{
					responder.Verify(issuer.GetPublicKey());
					responder.CheckValidity();
				}
				catch (Exception e) when (e is Org.BouncyCastle.Security.GeneralSecurityException || e is Org.BouncyCastle.Security.Certificates.CertificateException || e is Org.BouncyCastle.Security.InvalidKeyException)
				{
					continue;
				}
				if (response.Verify(responder.GetPublicKey()))
					return true;
			}
			return false;
		}
	}
}
