/*
 * Normalizes a registry key at construction; a null or empty key leaves Key null and IsValid
 * false.
 */
using System.Linq;


namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
	public class RegistryFixationSource
	{
		public RegistryFixationSource(string key, bool isRecursive)
		{
			IsRecursive = isRecursive;

			if (string.IsNullOrEmpty(key)) return;

			Key = FormatRegistryKey(key);
			IsValid = true;
		}

		public string Key { get; }

		public bool IsRecursive { get; set; }

		public bool IsValid { get; }

		private string FormatRegistryKey(string key)
		{
			if (string.IsNullOrEmpty(key)) return key;

			// Empty segments are dropped, so "\HKLM\\Software\" becomes "HKLM\Software".
			var regKeyParts = key.Split(new[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries)
					.Select(x => x.Trim('\\'));
			return string.Join("\\", regKeyParts);
		}
	}
}
