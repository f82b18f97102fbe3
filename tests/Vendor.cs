namespace Brireren.GOT.Tests
{
    using System.IO;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;
    using System.Xml;

    /// <summary>
    /// Plays the vendor: holds a key pair and signs licence files with it
    /// </summary>
    public class Vendor
    {
        private readonly RSACryptoServiceProvider key = new RSACryptoServiceProvider(2048);

        public string PublicKey { get { return key.ToXmlString(false); } }

        /// <summary>
        /// Writes a signed License document with the given child elements to path (a new temp file when null)
        /// </summary>
        public string Sign(string path = null, params string[] nameValues)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<License/>");
            for (int i = 0; i < nameValues.Length; i += 2)
                doc.DocumentElement.AppendChild(doc.CreateElement(nameValues[i])).InnerText = nameValues[i + 1];

            var signedXml = new SignedXml(doc) { SigningKey = key };
            var reference = new Reference { Uri = "" };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));

            path = path ?? Path.GetTempFileName();
            doc.Save(path);
            return path;
        }
    }
}
