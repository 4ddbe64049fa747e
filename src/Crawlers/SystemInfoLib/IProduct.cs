namespace BelriTia.RemoteAgent.Dependencies.Crawlers.SystemInfoLib
{
    /// <summary>
    /// An installed product.
    /// </summary>
    public interface IProduct
    {
        /// <summary>
        /// The product's own identifier, such as its uninstall key name.
        /// </summary>
        string IdentifyingNumber { get; set; }

        /// <summary>
        /// The name shown for the product.
        /// </summary>
        string Caption { get; set; }

        string Version { get; set; }

        string InstallLocation { get; set; }

        string InstallDate { get; set; }

        /// <summary>
        /// The publisher.
        /// </summary>
        string Vendor { get; set; }
    }
}
