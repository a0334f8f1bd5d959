/*
 * Maps user signing certificates to the server principals that own them. Each base64 certificate
 * is parsed for its serial number and issuer, which form the identifier sent to the server in a
 * single request. A dictionary from identifier back to the original certificate lets each response
 * be matched to its input. Create returns null when offline, so callers must handle a missing
 * service, and a UserTrustException from the server is logged and yields an empty result instead
 * of propagating.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal.Utilities.Collections;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Elteno.Dxp.Framework.ModTrust
{
	internal sealed class ModsTrustServerUsersForCertsService : ModsTrustServerUsersForCertsServiceBase
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ModsTrustServerUsersForCertsService));

		private readonly UserTrustService userTrustService;

		private ModsTrustServerUsersForCertsService(Elteno.Dxp.Services.ServerInformation server)
		{
			this.userTrustService = new UserTrustService(server);
		}

		/// <inheritdoc cref="ScriptTrust.UserTrustService.GetUsersForCerts(IEnumerable{UserTrustService.CertificateIdentifier})"/>
		public override Dictionary<ModsTrustUserCertificate, ModsTrustPrincipalInfo> GetUsersForCerts(Set<ModsTrustUserCertificate> userCertificates)
		{
			var certificateIdentifiers = new List<UserTrustService.CertificateIdentifier>();
			// Responses carry only the identifier, so this map is how each one is traced back to
			// the input certificate.
			var certificateIdntifierToUserCertificate = new Dictionary<UserTrustService.CertificateIdentifier, ModsTrustUserCertificate>();
			foreach (ModsTrustUserCertificate scriptCertificate in userCertificates)
			{
				// Decoding and parsing happen outside the try block, so a string that is not valid
				// base64 throws here rather than being logged. The wrapper is disposed once the
				// serial number and issuer strings have been read.
				using (var certificate = new ModsTrustDisposableX509Certificate2(Convert.FromBase64String(scriptCertificate.Base64EncodedCertificate)))
				{
					X509Certificate2 x509Certificate = certificate.Certificate;

					var certificateIdentifier = new UserTrustService.CertificateIdentifier {
						CertificateSerialNumber = x509Certificate.SerialNumber,
						CertificateIssuer = x509Certificate.Issuer
					};

					certificateIdentifiers.Add(certificateIdentifier);
					certificateIdntifierToUserCertificate.Add(certificateIdentifier, scriptCertificate);
				}
			}
			var certificateToPrincipal = new Dictionary<ModsTrustUserCertificate, ModsTrustPrincipalInfo>();
			try
			{
				// The request is sent even when the input set is empty.
				List<UserTrustService.UsersForCertsResponse> result = userTrustService.GetUsersForCerts(certificateIdentifiers);
				foreach (UserTrustService.UsersForCertsResponse usersForCertsResponse in result)
				{
					UserTrustService.TrustPrincipal principal = usersForCertsResponse.Principal;
					// Responses without a principal add no entry, so the result can hold fewer
					// keys than the input; a deleted principal is only logged.
					if (principal != null)
					{
						string id = principal.Id;
						string displayName = principal.DisplayName;
						string compositeName = principal.CompositeName;
						string email = principal.Email;

						var displayInfo = new ModsTrustPrincipalDisplayInfo(
							DisplayName: displayName,
							CompositeName: compositeName,
							Email: email
							);

						var principalInfo =  new ModsTrustPrincipalInfo(Id: id, DisplayInfo: displayInfo);
						// An identifier that was not in the map would throw KeyNotFoundException
						// here, which the catch below does not handle.
						ModsTrustUserCertificate certificate = certificateIdntifierToUserCertificate[usersForCertsResponse.CertificateIdentifier];
						// Add throws if two responses resolve to the same certificate.
						certificateToPrincipal.Add(certificate, principalInfo);
					}
					else if (usersForCertsResponse.PrincipalDeleted)
					{
						Logger.Info($"The user identified by {usersForCertsResponse.CertificateIdentifier.CertificateSerialNumber} and {usersForCertsResponse.CertificateIdentifier.CertificateIssuer} have been deleted from the Elteno System.");
					}
				}
			}
			catch (UserTrustService.UserTrustException e)
			{
				// Only UserTrustException is caught; any other exception propagates to the caller.
				Logger.Warn("Failed to query the server for which users that owns signing certificates", e);
			}
			return certificateToPrincipal;
		}

		public static ModsTrustServerUsersForCertsService Create(ConnectivityService connectivityService)
		{
			if (!connectivityService.IsOnline)
			{
				return null;
			}
			return new ModsTrustServerUsersForCertsService(connectivityService.Server);
		}
	}
}
