/*
 * Lists the subkeys of a registry key, either direct children only or the whole subtree. A key
 * that cannot be read yields an empty list instead of an exception, while cancellation still
 * propagates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using NLog;
using BelriTia.RemoteAgent.Dependencies.Crawlers.Fix.Readers;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
	internal class RegistryKeyEnumerator
	{
		private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly IRegistryReader _reader;

		public RegistryKeyEnumerator(IRegistryReader reader)
		{
			_reader = reader;
		}

		public bool EnableDetailedLogging { get; set; }

		public List<string> EnumerateSubKeys(string key, bool recursive, CancellationToken ct)
		{
			var result = EnumerateSubKeysInternal(key, ct);

			if (recursive)
			{
				// Count is re-read on each pass, so children appended during the loop are expanded
				// too, giving a breadth-first walk. For example, A yields [A\B, A\C], then A\B's
				// children are appended, and so on until no new keys appear.
				for (int i = 0; i < result.Count; i++)
				{
					result.AddRange(EnumerateSubKeysInternal(result[i], ct));
				}
			}

			return result;
		}

		private List<string> EnumerateSubKeysInternal(string path, CancellationToken ct)
		{
			try
			{
                return _reader.GetSubKeys(path, ct).ToList();
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (UnauthorizedAccessException ex)
			{
				if (EnableDetailedLogging)
				{
					Logger.Warn(ex.Message);
				}

				return new List<string>();
			}
			catch (SecurityException ex)
			{
				if (EnableDetailedLogging)
				{
					Logger.Warn(ex.Message);
				}
				return new List<string>();
			}
			catch (Exception ex)
			{
				// Unlike RegistryCollector, unexpected errors here are logged only in detailed
				// mode.
				if (EnableDetailedLogging)
				{
					Logger.Error(ex.Message);
				}
				return new List<string>();
			}
		}
	}
}
