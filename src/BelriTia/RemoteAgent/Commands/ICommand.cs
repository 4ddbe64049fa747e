namespace BelriTia.RemoteAgent.Commands
{
    /// <summary>
    /// A command read from the command list.
    /// </summary>
    public interface ICommand
    {
    }
}
