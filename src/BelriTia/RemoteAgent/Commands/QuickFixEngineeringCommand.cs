/*
 * Queries WMI for every Win32_QuickFixEngineering instance, wraps each in QuickFixEngineering and
 * writes one HotFix element per instance, in the order WMI returns them. Each property becomes an
 * attribute only when its value is not null. A hotfix that lacks InstalledOn, for example, simply
 * has no such attribute.
 */
using System.Linq;
using System.Xml.Linq;
using BelriTia.RemoteAgent.Dependencies.Crawlers.SystemInfoLib;

namespace BelriTia.RemoteAgent.Commands
{
    /// <summary>
    /// &lt;QuickFixEngineering /&gt;: each Win32_QuickFixEngineering, the hotfixes installed.
    /// </summary>
    public class QuickFixEngineeringCommand : IRunnableCommand
    {
        public XElement Run()
        {
            // Nothing here catches errors, so a WMI failure during the query or its enumeration is
            // thrown out of Run.
            return new XElement("QuickFixEngineering", SystemInfo.Instances("Win32_QuickFixEngineering")
                .Select(instance => new QuickFixEngineering(instance))
                .Select(fix => new XElement("HotFix",
                    SystemInfo.Attribute("HotFixId", fix.HotFixId),
                    SystemInfo.Attribute("Name", fix.Name),
                    SystemInfo.Attribute("Caption", fix.Caption),
                    SystemInfo.Attribute("CsName", fix.CsName),
                    SystemInfo.Attribute("Description", fix.Description),
                    SystemInfo.Attribute("FixComments", fix.FixComments),
                    SystemInfo.Attribute("InstallDate", fix.InstallDate),
                    SystemInfo.Attribute("InstalledBy", fix.InstalledBy),
                    SystemInfo.Attribute("InstalledOn", fix.InstalledOn),
                    SystemInfo.Attribute("ServicePackInEffect", fix.ServicePackInEffect),
                    SystemInfo.Attribute("Status", fix.Status))));
        }
    }
}
