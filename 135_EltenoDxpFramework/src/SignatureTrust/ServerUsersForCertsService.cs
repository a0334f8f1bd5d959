/*
 * Maps user certificates to the server users who own them. Each base64 certificate is parsed with
 * X509Certificate2 to get its serial number and issuer. All the identifiers go to the server in
 * one query, and each answer that names a principal is traced back to its input certificate
 * through a map. Answers for deleted principals are only logged, and answers with neither a
 * principal nor a deleted flag are skipped. A UserTrustException logs a warning and returns
 * whatever was collected before it. Create returns null when offline.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Security.Cryptography.X509Certificates;
using log4net;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    using static UserTrustService;
    
    internal sealed class ServerUsersForCertsService : ServerUsersForCertsServiceBase
    {
        private readonly UserTrustService userTrustService;
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof (ServerUsersForCertsService));

        private ServerUsersForCertsService()
        {
            userTrustService = new UserTrustService();
        }

        public override Dictionary<UserCertificate, UserInfo> GetUsersForCerts(Set<UserCertificate> userCertificates)
        {
            var certIdentifiers = new List<CertificateIdentifier>();
            var userCertMap = new Dictionary<CertificateIdentifier, UserCertificate>();
            
            foreach (var userCert in userCertificates)
            {
                // Parsing happens outside the try block, so a bad base64 string (FormatException)
                // or bad certificate data stops the whole call instead of being logged.
                using (var x509Cert =
                    new X509Certificate2(Convert.FromBase64String(userCert.Base64EncodedCertificate)))
                 {
                     // A certificate is identified to the server only by its serial number and
                     // issuer name, both taken from the parsed certificate.
                     var certIdentifier = new CertificateIdentifier()
                     {
                         CertificateSerialNumber = x509Cert.SerialNumber,
                         CertificateIssuer = x509Cert.Issuer
                     };
                     
                     certIdentifiers.Add(certIdentifier);
                     // Responses carry only the identifier, so this map is the way back to the
                     // caller's UserCertificate.
                     userCertMap.Add(certIdentifier, userCert);
                 }
            }
            
            var usersForCerts = new Dictionary<UserCertificate, UserInfo>();
            try
            {
                var certToUsers = userTrustService.GetUsersForCerts(certIdentifiers);
                foreach (var usersForCertsResponse in certToUsers)
                {
                    var principal = usersForCertsResponse.Principal;
                    if (principal != null)
                    {
                        var principalId = principal.Id;
                        var principalDisplayName = principal.DisplayName;
                        var principalCompositeName = principal.CompositeName;
                        var principalEmail = principal.Email;

                        var userDisplayInfo = new UserDisplayInfo(principalDisplayName, principalCompositeName,
                            principalEmail);
                        var userInfo = new UserInfo(principalId, userDisplayInfo);

                        // The indexer throws KeyNotFoundException if a response carries an
                        // identifier that does not match one of the sent ones.
                        var userCert = userCertMap[usersForCertsResponse.CertificateIdentifier];
                        usersForCerts.Add(userCert, userInfo);
                    }
                    else if (usersForCertsResponse.PrincipalDeleted)
                    {
                        // Deleted principals are left out of the result, so the caller sees them
                        // exactly like certificates with no known owner.
                        Logger.Info($"The user identified by {usersForCertsResponse.CertificateIdentifier.CertificateSerialNumber} and {usersForCertsResponse.CertificateIdentifier.CertificateIssuer} have been deleted from the Elteno System.");
                    }
                }
            }
            catch (UserTrustException exception)
            {
                // Only UserTrustException is caught; any other exception from the query
                // propagates.
                Logger.Warn("Failed to query the server for which users that owns signing certificates", exception); 
            }
            
            return usersForCerts;
        }

        public static ServerUsersForCertsService Create(ConnectivityService connectivityService)
        {
            if (!connectivityService.IsOnline)
            {
                return null;
            }

            return new ServerUsersForCertsService();
        }
    }
}
