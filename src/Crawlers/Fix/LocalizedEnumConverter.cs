/*
 * Passes the enum type and the project's resource manager to the base converter.
 */
using System;


namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
	public class LocalizedEnumConverter : ResourceEnumConverterCrawlers
	{
		public LocalizedEnumConverter(Type type)
			: base(type, Resources.ResourceManager)
		{
		}
	}
}
