namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    /// <summary>
    /// FixationType selects the parts to run; each selected part needs its own parameters.
    /// </summary>
    public class FixationParameters
    {
        public FixationType FixationType { get; set; }
        public FileSystemFixationParameters FileSystem { get; set; }
        public RegistryFixationParameters Registry { get; set; }
        public bool EnableDetailedLogging { get; set; }
    }
}
