namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    /// <summary>
    /// Holds the file-system part, the registry part or both; a part that did not run is null.
    /// </summary>
    public class FixationResult
    {
        public FileSystemFixation FileSystemFixation { get; private set; }
        public RegistryFixation RegistryFixation { get; private set; }

        public static FixationResult New(FileSystemFixation fileSystemFixation) => new FixationResult { FileSystemFixation = fileSystemFixation };

        public static FixationResult New(RegistryFixation registryFixation) => new FixationResult { RegistryFixation = registryFixation };

        /// <summary>
        /// Takes over the parts that the other result holds and keeps the rest.
        /// </summary>
        public void Merge(FixationResult other)
        {
            FileSystemFixation = other.FileSystemFixation ?? FileSystemFixation;
            RegistryFixation = other.RegistryFixation ?? RegistryFixation;
        }
    }
}
