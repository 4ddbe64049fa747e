/*
 * Runs the file system executor and then the registry executor, each only when its flag is set in
 * FixationType, and merges their results into one FixationResult. With neither flag set, an empty
 * new result is returned.
 */
using System.Threading;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    public class FileSystemAndRegistryFixationExecutor : IFixationExecutor
    {
        private readonly IFixationExecutor _fileSystemFixationExecutor;
        private readonly IFixationExecutor _registryFixationExecutor;

        /// <summary>
        /// Each read of New builds a fresh instance wired to the concrete file system and registry
        /// executors.
        /// </summary>
        public static FileSystemAndRegistryFixationExecutor New => new FileSystemAndRegistryFixationExecutor(
            new FileSystemFixationExecutor(), new RegistryFixationExecutor());

        public FileSystemAndRegistryFixationExecutor(
            IFixationExecutor fileSystemFixationExecutor,
            IFixationExecutor registryFixationExecutor)
        {
            _fileSystemFixationExecutor = fileSystemFixationExecutor;
            _registryFixationExecutor = registryFixationExecutor;
        }

        public FixationResult Fixate(FixationParameters fixationParameters,
            CancellationToken ct = default(CancellationToken))
        {
            var result = new FixationResult();

            // HasFlag lets a combined type run both executors with the same token.
            if (fixationParameters.FixationType.HasFlag(FixationType.FileSystem))
            {
                result.Merge(_fileSystemFixationExecutor.Fixate(fixationParameters, ct));
            }
            if (fixationParameters.FixationType.HasFlag(FixationType.Registry))
            {
                result.Merge(_registryFixationExecutor.Fixate(fixationParameters, ct));
            }
            return result;
        }
    }
}
