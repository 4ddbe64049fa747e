/*
 * Lists every Win32_ServerFeature instance from WMI as a Feature element with Id, Name and
 * ParentId, each written only when it is not null. The features come out flat, in WMI order, and
 * ParentId is the only link between them.
 */
using System.Linq;
using System.Xml.Linq;
using BelriTia.RemoteAgent.Dependencies.Crawlers.SystemInfoLib;

namespace BelriTia.RemoteAgent.Commands
{
    /// <summary>
    /// &lt;ServerFeatures /&gt;: each Win32_ServerFeature, the roles and features installed.
    /// </summary>
    public class ServerFeaturesCommand : IRunnableCommand
    {
        public XElement Run()
        {
            return new XElement("ServerFeatures", SystemInfo.Instances("Win32_ServerFeature")
                .Select(instance => new ServerFeature(instance))
                .Select(feature => new XElement("Feature",
                    SystemInfo.Attribute("Id", feature.Id),
                    SystemInfo.Attribute("Name", feature.Name),
                    SystemInfo.Attribute("ParentId", feature.ParentId))));
        }
    }
}
