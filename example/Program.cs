/*
 * Command-line demo that reads a public key file, optionally points at a licence file, initialises
 * a LicenseManager, then prints its status, expiry, page limit and every licence property.
 */
namespace Brireren.GOT.Example
{
    using System;
    using System.IO;

    /// <summary>
    /// Example caller: Example PUBLICKEY.xml [LICENSE.xml]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var manager = new LicenseManager { PublicKey = File.ReadAllText(args[0]) };
            if (args.Length > 1) manager.PathToLicenseFile = args[1];
            // Runs after PublicKey and the path are set, because every value printed below comes
            // from this call.
            manager.Inititalize();

            Console.WriteLine("Status: " + manager.Status);
            Console.WriteLine("Expires: " + manager.Expires);
            Console.WriteLine("DaysUntilExpires: " + manager.DaysUntilExpires);
            Console.WriteLine("PageLimit: " + manager.PageLimit);
            foreach (var property in manager.Properties)
                Console.WriteLine(property.Key + ": " + property.Value);
        }
    }
}
