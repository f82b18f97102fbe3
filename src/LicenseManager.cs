namespace Brireren.GOT
{
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;
    using System.IO;
    using System.Security.Policy;
    using System.Reflection;

    /// <summary>
    /// License manager class for third party software
    /// </summary>
    /// <remarks>Add as few internal dependencies as possible</remarks>
    public class LicenseManager
    {
        private Status status;
        private DateTime expires;
        private Dictionary<string, string> properties;


        /// <summary>
        /// RSA public key in XML format used to verify the license
        /// </summary>
        public string PublicKey { get; set; }

        /// <summary>
        /// Alternate location for the license file.
        /// </summary>
        public string PathToLicenseFile { get; set; }

        /// <summary>
        /// Status of the license e.g. Valid, Expired
        /// </summary>
        public Status Status { get { return status; } }

        /// <summary>
        /// Custom dictionary available as part of the license
        /// </summary>
        public Dictionary<string, string> Properties { get { return properties; } }

        /// <summary>
        /// Date the license expired
        /// </summary>
        public DateTime? Expires
        {
            get
            {
                // Properties is null until Inititalize runs, so this getter throws before then.
                if (Properties.ContainsKey("Expires")) return expires;
                return null;
            }
        }

        /// <summary>
        /// Days until license expired
        /// </summary>
        public int? DaysUntilExpires
        {
            get
            {
                // TimeSpan.Days truncates toward zero: 36 hours left gives 1, and 12 hours past
                // expiry gives 0.
                if (Properties.ContainsKey("Expires")) return (expires - DateTime.Now).Days;
                return null;
            }
        }

        /// <summary>
        /// Limit on a number of pages
        /// </summary>
        public int? PageLimit { get; private set; }


        /// <summary>
        /// Instance constructor
        /// </summary>
        public LicenseManager()
        {
        }


        /// <summary>
        /// Initialize the instance of the license manager from a file
        /// </summary> 
        public Status Inititalize()
        {
            // Recreated on every call so a second call does not hit duplicate keys.
            properties = new Dictionary<string, string>();
            if (PathToLicenseFile == null)
            {
                // CodeBase is a file URI, and unescaping turns %20 back into spaces before the
                // folder is taken.
                var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                PathToLicenseFile = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
                PathToLicenseFile += "\\license.xml";
            }


            if (File.Exists(PathToLicenseFile))
            {
                var doc = new XmlDocument();
                doc.Load(PathToLicenseFile);

                // Fields are read before the signature is checked, so Properties is filled even
                // for an invalid licence. A repeated element name throws from Dictionary.Add, and
                // a missing License root throws NullReferenceException.
                foreach (XmlNode node in doc.SelectSingleNode("/License"))
                {
                    if (node.LocalName == "Signature") continue;
                    properties.Add(node.LocalName, node.InnerText);
                }

                var key = new RSACryptoServiceProvider();
                key.FromXmlString(PublicKey);

                if (VerifyXml(doc, key))
                {
                    status = Status.LicenseValid;
                    if (properties.ContainsKey("Expires"))
                    {
                        // Parsed with the current culture. A value it cannot read throws
                        // FormatException.
                        expires = DateTime.Parse(properties["Expires"]);
                        // Expiry has one day of grace: an Expires value at midnight keeps the
                        // licence valid until midnight of the next day.
                        if (expires.AddDays(1) < DateTime.Now)
                        {
                            status = Status.LicenseExpired;
                        }
                    }
                }
                else
                {
                    status = Status.LicenseInvalid;
                }
            }
            else
            {
                status = Status.NoLicense;
            }

            // An expired licence keeps its own PageLimit. A valid licence without one gets 0, and
            // anything else, including an expired licence without one, gets 2. int.Parse throws on
            // a non-numeric value.
            if ((status == Status.LicenseValid || status == Status.LicenseExpired) && Properties.ContainsKey("PageLimit"))
                PageLimit = int.Parse(properties["PageLimit"]);
            else if(status == Status.LicenseValid)
                PageLimit = 0;
            else
                PageLimit = 2;

            return status;
        }


        /// <summary>
        /// Verify a signed XmlDocument
        /// https://docs.microsoft.com/en-us/previous-versions/visualstudio/visual-studio-2008/ms229745(v=vs.90)?redirectedfrom=MSDN
        /// </summary>
        private bool VerifyXml(XmlDocument xmlDoc, RSA key)
        {
            // Check arguments.
            if (xmlDoc == null) throw new ArgumentException("xmlDoc");
            if (key == null) throw new ArgumentException("key");

            // Create a new SignedXml object.
            SignedXml signedXml = new SignedXml(xmlDoc);

            // Find the "Signature" node and create a new
            // XmlNodeList object.
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");

            // Throw an exception if no signature was found.
            if (nodeList.Count <= 0)
            {
                // A missing or repeated Signature throws instead of returning false, so
                // Inititalize passes the exception on rather than reporting LicenseInvalid.
                throw new CryptographicException("Verification failed: No Signature was found in the document.");
            }

            // Only one signature is supported for
            // the entire XmlDocument.  Throw an exception 
            // if more than one signature was found.
            if (nodeList.Count >= 2)
            {
                throw new CryptographicException("Verification failed: More that one signature was found for the document.");
            }

            // Load the first <signature> node.  
            signedXml.LoadXml((XmlElement)nodeList[0]);

            // Check the signature and return the result.
            return signedXml.CheckSignature(key);
        }
    }
}
