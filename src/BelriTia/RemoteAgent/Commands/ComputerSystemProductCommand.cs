/*
 * Queries WMI for every Win32_ComputerSystemProduct instance and wraps each in
 * ComputerSystemProduct. It writes one Product element per instance, and the Uuid attribute is
 * left out when that value is null.
 */
using System.Linq;
using System.Xml.Linq;
using BelriTia.RemoteAgent.Dependencies.Crawlers.SystemInfoLib;

namespace BelriTia.RemoteAgent.Commands
{
    /// <summary>
    /// &lt;ComputerSystemProduct /&gt;: the UUID of each Win32_ComputerSystemProduct.
    /// </summary>
    public class ComputerSystemProductCommand : IRunnableCommand
    {
        public XElement Run()
        {
            return new XElement("ComputerSystemProduct", SystemInfo.Instances("Win32_ComputerSystemProduct")
                .Select(instance => new ComputerSystemProduct(instance))
                .Select(product => new XElement("Product", SystemInfo.Attribute("Uuid", product.Uuid))));
        }
    }
}
