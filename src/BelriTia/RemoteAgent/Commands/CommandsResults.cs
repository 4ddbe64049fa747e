using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace BelriTia.RemoteAgent.Commands
{
    /// <summary>
    /// The result elements of the commands, in the order they ran.
    /// </summary>
    public class CommandsResults : List<XElement>
    {
        public TimeSpan Duration { get; set; }

        public XElement ToXml()
        {
            return new XElement("CommandsResults", new XAttribute("Duration", Duration), this);
        }
    }
}
