/*
 * Mutable holder of one product's registry details, every field a string with no checks.
 * ProductComparer matches products by IdentifyingNumber, or else by Caption, Version and Vendor,
 * so the other properties never affect equality.
 */
namespace BelriTia.RemoteAgent.Dependencies.Crawlers.SystemInfoLib.Registry
{
    public class RegistryProduct : IProduct
    {
        /// <inheritdoc />
        public string IdentifyingNumber { get; set; }

        /// <inheritdoc />
        public string Caption { get; set; }

        /// <inheritdoc />
        public string Version { get; set; }

        /// <inheritdoc />
        public string InstallLocation { get; set; }

        /// <inheritdoc />
        public string InstallDate { get; set; }

        /// <inheritdoc />
        public string Vendor { get; set; }

        public string UninstallString { get; set; }

        public string SystemComponent { get; set; }

        public string WindowsInstaller { get; set; }

        public string ParentKeyName { get; set; }

        public string ReleaseType { get; set; }

        public string User { get; set; }
    }
}
