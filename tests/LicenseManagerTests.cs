/*
 * Checks LicenseManager against licence files signed by a Vendor key pair. Each test signs a
 * licence, runs Check, and asserts on Status, Properties, Expires or PageLimit. The shared static
 * vendor supplies the trusted public key, so a file signed by a new Vendor stands in as a foreign
 * signer.
 */
namespace Brireren.GOT.Tests
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using Xunit;

    public class LicenseManagerTests
    {
        private static readonly Vendor vendor = new Vendor();

        /// <summary>
        /// Gives a date relative to today as yyyy-MM-dd, the text form written into Expires
        /// elements; Day(-1) is yesterday.
        /// </summary>
        private static string Day(int fromToday) => DateTime.Today.AddDays(fromToday).ToString("yyyy-MM-dd");

        /// <summary>
        /// A null path leaves PathToLicenseFile unset, so the manager falls back to its default
        /// location.
        /// </summary>
        private static LicenseManager Check(string path)
        {
            var manager = new LicenseManager { PublicKey = vendor.PublicKey, PathToLicenseFile = path };
            manager.Inititalize();
            return manager;
        }

        [Fact]
        public void SignedLicenceIsValidAndTamperedOrForeignOneIsInvalid()
        {
            var path = vendor.Sign(null, "Customer", "Acme", "PageLimit", "10");
            Assert.Equal(Status.LicenseValid, Check(path).Status);

            // Edits the signed text without re-signing, so verification must fail and PageLimit
            // drops to the fallback of 2.
            File.WriteAllText(path, File.ReadAllText(path).Replace(">10<", ">1000<"));
            var tampered = Check(path);
            Assert.Equal(Status.LicenseInvalid, tampered.Status);
            Assert.Equal(2, tampered.PageLimit);

            // Signed with a different key pair, so checking against the shared vendor's key fails.
            var foreign = Check(new Vendor().Sign(null, "Customer", "Acme"));
            Assert.Equal(Status.LicenseInvalid, foreign.Status);
            Assert.Equal(2, foreign.PageLimit);
        }

        [Fact]
        public void PropertiesHoldTheLicenceTerms()
        {
            var manager = Check(vendor.Sign(null, "Customer", "Acme", "PageLimit", "25"));
            // The Signature element is not among the keys, and the order follows the document.
            Assert.Equal(new[] { "Customer", "PageLimit" }, manager.Properties.Keys);
            Assert.Equal("Acme", manager.Properties["Customer"]);
            Assert.Equal(25, manager.PageLimit);
        }

        [Fact]
        public void ExpiresComesFromTheLicence()
        {
            var manager = Check(vendor.Sign(null, "Expires", Day(10)));
            Assert.Equal(DateTime.Today.AddDays(10), manager.Expires);
            // Accepts 9 or 10 to allow for the time of day affecting the count.
            Assert.InRange(manager.DaysUntilExpires.Value, 9, 10);

            var unlimited = Check(vendor.Sign(null, "Customer", "Acme"));
            Assert.Null(unlimited.Expires);
            Assert.Null(unlimited.DaysUntilExpires);
        }

        [Fact]
        public void MissingFileGivesNoLicense()
        {
            var manager = Check(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"));
            Assert.Equal(Status.NoLicense, manager.Status);
            Assert.Equal(2, manager.PageLimit);
        }

        [Fact]
        public void DefaultLocationIsBesideTheLibrary()
        {
            // Finally deletes the file so that a license.xml left in the base directory cannot
            // change other tests' results.
            var path = vendor.Sign(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.xml"), "Customer", "Acme");
            try
            {
                Assert.Equal(Status.LicenseValid, Check(null).Status);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ExpiryHasOneDayOfGrace()
        {
            // Expiring today is still valid and only yesterday counts as expired, giving one day
            // of grace.
            Assert.Equal(Status.LicenseValid, Check(vendor.Sign(null, "Expires", Day(0))).Status);
            Assert.Equal(Status.LicenseExpired, Check(vendor.Sign(null, "Expires", Day(-1))).Status);
        }

        [Fact]
        public void PageLimitRules()
        {
            // A valid licence without PageLimit gives 0, an expired one keeps its stated 7, and an
            // expired one without it gives 2.
            Assert.Equal(0, Check(vendor.Sign(null, "Customer", "Acme")).PageLimit);
            Assert.Equal(7, Check(vendor.Sign(null, "Expires", Day(-1), "PageLimit", "7")).PageLimit);
            Assert.Equal(2, Check(vendor.Sign(null, "Expires", Day(-1))).PageLimit);
        }

        [Fact]
        public void SecondInititalizeReadsTheLicenceAgain()
        {
            var manager = Check(vendor.Sign(null, "Customer", "Acme"));
            // Inititalize returns the status and re-reads the file without duplicating Properties.
            Assert.Equal(Status.LicenseValid, manager.Inititalize());
            Assert.Single(manager.Properties);
        }

        [Fact]
        public void UnsignedLicenceThrows()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "<License><Customer>Acme</Customer></License>");
            // A file with no signature throws rather than reporting LicenseInvalid.
            Assert.Throws<CryptographicException>(() => Check(path));
        }
    }
}
