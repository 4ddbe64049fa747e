using System.Xml.Linq;

namespace BelriTia.RemoteAgent.Commands
{
    public interface IRunnableCommand : ICommand
    {
        /// <summary>
        /// Runs the command and returns its result element.
        /// </summary>
        XElement Run();
    }
}
