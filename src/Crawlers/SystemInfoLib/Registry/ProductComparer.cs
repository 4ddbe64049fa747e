using System.Collections.Generic;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.SystemInfoLib.Registry
{
    /// <inheritdoc />
    public class ProductComparer : IEqualityComparer<IProduct>
    {
        /// <inheritdoc />
        public bool Equals(IProduct x, IProduct y)
        {
            // Two references to the same object, including two nulls, are equal before any field
            // is compared.
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            // Products match when both have the same non-null IdentifyingNumber, or else when
            // Caption, Version and Vendor all match.
            return x != null && y != null
                && 
                (x.IdentifyingNumber != null && y.IdentifyingNumber != null && x.IdentifyingNumber == y.IdentifyingNumber 
                  || 
                  x.Caption == y.Caption && x.Version == y.Version && x.Vendor == y.Vendor);
        }

        /// <inheritdoc />
        public int GetHashCode(IProduct obj)
        {
            // Products are equal by IdentifyingNumber or else by Caption, Version and Vendor, so no
            // field is shared by all equal products: every product hashes alike and Equals decides.
            return 0;
        }
    }
}
