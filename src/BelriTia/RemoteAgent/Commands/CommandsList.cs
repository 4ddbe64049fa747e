using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace BelriTia.RemoteAgent.Commands
{
    /// <summary>
    /// The commands of a command list, one for each child element of its root, in their order.
    /// </summary>
    public class CommandsList : List<ICommand>
    {
        /// <summary>
        /// Each command by the local name of its element, in any namespace.
        /// </summary>
        private static readonly Dictionary<string, Func<XElement, ICommand>> Commands = new Dictionary<string, Func<XElement, ICommand>>
        {
            { "Fixation", element => new FixationCommand(element) },
            { "ComputerSystemProduct", element => new ComputerSystemProductCommand() },
            { "QuickFixEngineering", element => new QuickFixEngineeringCommand() },
            { "ServerFeatures", element => new ServerFeaturesCommand() },
            { "InstalledProducts", element => new InstalledProductsCommand() }
        };

        /// <summary>
        /// An element that names no known command throws, so nothing of the list runs.
        /// </summary>
        public static CommandsList Load(XElement root)
        {
            var commandsList = new CommandsList();
            foreach (var element in root.Elements())
            {
                if (!Commands.TryGetValue(element.Name.LocalName, out var createCommand))
                {
                    throw new NotSupportedException($"Unknown command \"{element.Name.LocalName}\".");
                }
                commandsList.Add(createCommand(element));
            }
            return commandsList;
        }
    }
}
