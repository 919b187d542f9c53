// Replaces the QLicense library (served by no registry): machine UID and signed licence parsing.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace QLicense
{
    public static class LicenseHandler
    {
        /// <summary>
        /// A stable id of this machine and the application: a hash of the machine name, the
        /// processor count, the OS platform and appName, as groups of hex digits.
        /// </summary>
        public static string GenerateUID(string appName)
        {
            string semilla = Environment.MachineName + "|" + Environment.ProcessorCount + "|" + Environment.OSVersion.Platform + "|" + appName;
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(semilla));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < 10; i++)
                {
                    if (i > 0 && i % 2 == 0) sb.Append('-');
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Decodes the Base64 licence XML, checks its XML signature against the certificate's
        /// public key, deserialises it into licenseObjType and lets DoExtraValidation decide.
        /// </summary>
        public static LicenseEntity ParseLicenseFromBASE64String(Type licenseObjType, string licenseString, byte[] certPubKeyData, out LicenseStatus licStatus, out string validationMsg)
        {
            validationMsg = string.Empty;
            licStatus = LicenseStatus.UNDEFINED;
            if (string.IsNullOrWhiteSpace(licenseString))
            {
                licStatus = LicenseStatus.CRACKED;
                return null;
            }

            try
            {
                XmlDocument xmlDoc = new XmlDocument { PreserveWhitespace = true };
                xmlDoc.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(licenseString.Trim())));

                X509Certificate2 cert = new X509Certificate2(certPubKeyData);
                if (!VerifyXml(xmlDoc, cert.PublicKey.Key as RSA))
                {
                    licStatus = LicenseStatus.INVALID;
                    validationMsg = "The licence signature does not verify.";
                    return null;
                }

                XmlNode firma = xmlDoc.GetElementsByTagName("Signature")[0];
                firma.ParentNode.RemoveChild(firma);
                LicenseEntity licencia;
                using (StringReader lector = new StringReader(xmlDoc.OuterXml))
                {
                    licencia = (LicenseEntity)new XmlSerializer(licenseObjType, new XmlRootAttribute("License")).Deserialize(lector);
                }
                licStatus = licencia.DoExtraValidation(out validationMsg);
                return licencia;
            }
            catch (Exception ex)
            {
                licStatus = LicenseStatus.INVALID;
                validationMsg = ex.Message;
                return null;
            }
        }

        private static bool VerifyXml(XmlDocument doc, RSA key)
        {
            XmlNodeList nodos = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (key == null || nodos.Count != 1) return false;
            SignedXml signedXml = new SignedXml(doc);
            signedXml.LoadXml((XmlElement)nodos[0]);
            return signedXml.CheckSignature(key);
        }
    }
}
