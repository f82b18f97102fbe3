namespace Brireren.GOT
{
    /// <summary>
    /// Status of the license after Inititalize
    /// </summary>
    public enum Status
    {
        NoLicense,
        LicenseValid,
        LicenseInvalid,
        LicenseExpired
    }
}
