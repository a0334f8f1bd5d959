using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

using log4net;

namespace Elteno.Dxp.Automation.Tasks.Tasks.Implementation
{
    /// <summary>
    /// X509 Certificate utilities.
    /// Encrypt, decrypt with a specified X509Certificate.
    /// List installed X509Certificates.
    /// </summary>
    internal sealed class X509Utilities
    {
        //
        // Methods
        //

        /// <summary>
        /// List the installed certificates in the store StoreLocation.CurrentUser
        /// and/or the store StoreLocation.LocalMachine.
        /// </summary>
        /// <param name="listUserStore">Whether to list the certificates of the current user.</param>
        /// <param name="listMachineStore">Whether to list the certificates of the local machine.</param>
        /// <param name="logger">An optional logger to write diagnostic information to.</param>
        /// <returns>A list of X509Certificates.</returns>
        /// <remarks>
        /// This method is somewhat forgiving and will not throw exceptions.
        /// It will return what it can.
        /// </remarks>
        internal static ICollection<X509Certificate2> ListCertificates(bool listUserStore, bool listMachineStore, ILog logger)
        {
            X509Certificate2Collection personalCertificates;
            X509Certificate2Collection localMachineCertificates;
            // The count covers only the stores that were read, and it is used to size the result
            // list.
            int certCount;
            if (listUserStore)
            {
                try
                {
                    using (X509Store store = new X509Store(StoreLocation.CurrentUser))
                    {
                        store.Open(OpenFlags.ReadOnly);
                        // The collection is taken while the store is open; the certificate objects
                        // remain usable after the store is disposed.
                        personalCertificates = store.Certificates;
                        certCount = personalCertificates.Count;
                    }
                }
                catch (System.Exception ex)
                {
                    if (logger is object)
                    {
                        logger.Error("Unable to read the X.509 user store", ex);
                    }
                    certCount = 0;
                    personalCertificates = new X509Certificate2Collection();
                }
            }
            else
            {
                personalCertificates = new X509Certificate2Collection();
                certCount = 0;
            }

            if (listMachineStore)
            {
                try
                {
                    using (X509Store store = new X509Store(StoreLocation.LocalMachine))
                    {
                        store.Open(OpenFlags.ReadOnly);
                        localMachineCertificates = store.Certificates;
                        certCount += localMachineCertificates.Count;
                    }
                }
                catch (System.Exception ex)
                {
                    if (logger is object)
                    {
                        logger.Error("Unable to read the X.509 machine store", ex);
                    }
                    localMachineCertificates = new X509Certificate2Collection();
                }
            }
            else
            {
                localMachineCertificates = new X509Certificate2Collection();
            }

            List<X509Certificate2> certs = new List<X509Certificate2>(certCount);

            // Certificates from the user store come first, followed by those from the machine
            // store; duplicates are not removed.
            if (listUserStore)
            {
                foreach (X509Certificate2 cert in personalCertificates)
                {
                    certs.Add(cert);
                }
            }

            if (listMachineStore)
            {
                foreach (X509Certificate2 cert in localMachineCertificates)
                {
                    certs.Add(cert);
                }
            }

            return certs;
        }

        //
        // Encrypt and decrypt
        //

        /// <summary>
        /// Encrypt plainText to Xml with a public key from a X509Certificate.
        /// </summary>
        internal static string Encrypt(string plainText, X509Certificate2 cert)
        {
            //
            // Create an XML element with the text we want to encrypt
            // 
            XmlDocument doc = new XmlDocument();
            // XmlResolver is set to null so that no external resources are resolved while the
            // document is built.
            doc.XmlResolver = null; // SECURITY XML: Do not use XmlDocument in its default state.
            XmlElement elementToEncrypt = doc.CreateElement("e------h");
            XmlText documentText = doc.CreateTextNode(plainText);
            elementToEncrypt.AppendChild(documentText);

            //
            // Encrypt the element with the public key for the x509 certificate
            // 
            EncryptedXml eXml = new EncryptedXml();
            // A fresh session key encrypts the content, and that key is wrapped with the
            // certificate's public key inside the result.
            EncryptedData edElement = eXml.Encrypt(elementToEncrypt, cert);

            //
            // Replace the element with its encrypted form.
            // 
            EncryptedXml.ReplaceElement(elementToEncrypt, edElement, true);

            // Only the inner EncryptedData markup is returned. Decrypt wraps it in an element of
            // the same name again.
            return elementToEncrypt.InnerXml;
        }

        /// <summary>
        /// Decrypt cypher XML to plain text with a public/private keypair.
        /// </summary>        
        internal static string Decrypt(string encryptedData)
        {
            //
            // Create an XML element that will be for us to decrypt
            // 
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null; // SECURITY XML: Do not use XmlDocument in its default state.
            XmlElement elementToDecrypt = doc.CreateElement("e------h");
            // Setting InnerXml parses the input, so input that is not well-formed throws an
            // XmlException here, before any decryption.
            elementToDecrypt.InnerXml = encryptedData;
            doc.AppendChild(elementToDecrypt);

            //
            // Decrypt the xmlDoc
            // 
            EncryptedXml exml = new EncryptedXml(doc);
            // DecryptDocument searches the certificate stores for the key and throws
            // CryptographicException when none matches. SetDataAdapterCredentials catches this
            // exception.
            exml.DecryptDocument();

            // After decryption the element holds only the original text node, so InnerText is the
            // plain text.
            return elementToDecrypt.InnerText;
        }
    }
}
