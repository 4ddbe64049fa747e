/*
 * Gathers registry values for a set of included keys, minus a set of excluded keys. Collect first
 * raises RegistryCollecting for the key stage, then builds the key set, then raises it again for
 * the value stage and reads each key's values. Recursive sources get their subtrees from a
 * RegistryKeyEnumerator that shares this collector's reader and logging flag. Key names are
 * compared case-insensitively throughout. A key whose values cannot be read adds nothing to the
 * result, but cancellation always propagates.
 */
using NLog;
using BelriTia.RemoteAgent.Dependencies.Crawlers.Fix.Readers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;


namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    public class RegistryCollector
    {
		private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly IRegistryReader _reader;
        private readonly RegistryKeyEnumerator _keyEnumerator;

		private bool _enableDetailedLogging;

		public event EventHandler<RegistryCollectEventArgs> RegistryCollecting;
		private void OnRegistryCollecting(RegistryCollectEventArgs e)
		{
			RegistryCollecting?.Invoke(this, e);
		}

		public RegistryCollector()
        {
            _reader = new RegistryReader();
            _keyEnumerator = new RegistryKeyEnumerator(_reader);
        }

		/// <summary>
		/// Setting writes the same value to this collector and to the key enumerator; reading
		/// returns true only when both flags are true.
		/// </summary>
		public bool EnableDetailedLogging
		{
			get { return (_enableDetailedLogging && _keyEnumerator.EnableDetailedLogging); }
			set { _enableDetailedLogging = _keyEnumerator.EnableDetailedLogging = value; }
		}

		public List<RegistryEntry> Collect(List<RegistryFixationSource> sources, List<RegistryFixationSource> exclusionSources, CancellationToken ct)
        {
            if (sources == null)
            {
                throw new ArgumentNullException("sources");
            }

            if (exclusionSources == null)
            {
                throw new ArgumentNullException("exclusionSources");
            }

			// Handlers run synchronously on the calling thread before key gathering begins, so a
			// slow subscriber delays the whole collection.
			OnRegistryCollecting(new RegistryCollectEventArgs(RegistryCollectEventArgs.CollectingStage.GetKeys));

			var keys = CalculateKeys(sources, exclusionSources, ct);

			OnRegistryCollecting(new RegistryCollectEventArgs(RegistryCollectEventArgs.CollectingStage.GetKeyValues));

			return GetValues(keys, ct);
        }

        private List<string> CalculateKeys(List<RegistryFixationSource> sources, List<RegistryFixationSource> exclusionSources, CancellationToken ct)
        {
			var calculatedKeys = CollectKeys(sources, ct);
            // With no exclusions, the second enumeration is skipped entirely.
            if (exclusionSources == null || !exclusionSources.Any())
            {
                return calculatedKeys.ToList();
            }

			var exceptedKeys = CollectKeys(exclusionSources, ct);

			// The set difference is case-insensitive. For example, if the recursive source
			// HKLM\Software\A yields A and A\B, and "hklm\software\a\b" is excluded
			// non-recursively, only HKLM\Software\A remains.
			return calculatedKeys.Except(exceptedKeys, StringComparer.OrdinalIgnoreCase).ToList();
        }

        private HashSet<string> CollectKeys(List<RegistryFixationSource> sources, CancellationToken ct)
        {
			var collectedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var source in sources)
            {
                // Sources built from a null or empty key are skipped without logging.
                if (!source.IsValid)
                {
                    continue;
                }

                // The source key itself is added even when it is not recursive; the HashSet drops
                // duplicates across overlapping sources.
                collectedKeys.Add(source.Key);
                if (!source.IsRecursive)
                {
                    continue;
                }

                // Passing true fetches the whole subtree, not only direct children.
                var childKeys = _keyEnumerator.EnumerateSubKeys(source.Key, true, ct);
                foreach (var key in childKeys)
                {
					collectedKeys.Add(key);
                }
            }

            return collectedKeys;
        }

        private List<RegistryEntry> GetValues(IList<string> keys, CancellationToken ct)
        {
            // Duplicate entries are removed according to RegistryEntry's own equality, and the
            // order of the returned list is not tied to the order of the keys.
            var collectedValues = new HashSet<RegistryEntry>();
            foreach (var key in keys)
            {
                GetValues(key, ct).ForEach(x => collectedValues.Add(x));
            }

            return collectedValues.ToList();
        }

        private List<RegistryEntry> GetValues(string key, CancellationToken ct)
        {
            try
            {
                return _reader.GetValues(key, ct).ToList();
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the whole collection stops instead of returning a
                // partial result.
                throw;
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access denials are expected for protected keys, so they are logged only in
                // detailed mode and the key contributes no values.
                if (EnableDetailedLogging)
                {
                    Logger.Warn(ex.Message);
                }

                return new List<RegistryEntry>();
            }
            catch (SecurityException ex)
            {
                if (EnableDetailedLogging)
                {
                    Logger.Warn(ex.Message);
                }

                return new List<RegistryEntry>();
            }
            catch (Exception ex)
            {
                // Any other failure is logged at Error level whatever the logging flag, and the
                // key is still skipped.
                Logger.Error(ex.Message);

                return new List<RegistryEntry>();
            }
        }
    }
}
