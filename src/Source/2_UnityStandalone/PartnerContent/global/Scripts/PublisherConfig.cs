/*
 * Weighted lists of asset-bundle server base URLs, with overrides per pack, and a per-device
 * choice of server.
 */
using System.Collections.Generic;
using UnityEngine;

internal class PublisherConfig
{
	public AssetBundleServers FastAssetBundleServers;
	public AssetBundleServers SlowAssetBundleServers;

	public Dictionary<Pack, AssetBundleServers> OverrideHostingFast	= new Dictionary<Pack, AssetBundleServers>();
	public Dictionary<Pack, AssetBundleServers> OverrideHostingSlow	= new Dictionary<Pack, AssetBundleServers>();
}

internal class AssetBundleServers : Dictionary<string, int>
{
	/// <summary>
	/// Adds up the weights of servers whose URL for this file is not in brokenUrls, then takes the
	/// device-ID hash modulo that total. With weights A=3 and B=1 and a result of 3, A is skipped
	/// (3 &gt; 3 is false) and the remainder 0 picks B. The same device keeps the same server while
	/// the list stays unchanged.
	/// </summary>
	public string GetPath(string file)
	{
		var count = 0;
		foreach(var kvp in this) count += BuildSetup.brokenUrls.Contains(kvp.Key+file) ? 0 : kvp.Value;
		if(count > 0)
		{
			var random = Mathf.Abs(Encryption.HashInt(GlobalSetup.DeviceID))%count;
			foreach(var kvp in this)
			{
				var url = kvp.Key + file;
				if(BuildSetup.brokenUrls.Contains(url)) continue;
				if(kvp.Value > random) return url;
				random -= kvp.Value;
			}
		}
		// When no usable weight remains, it falls back to the first entry even if that URL is
		// broken, or to an empty string when there are no entries.
		Debug.LogError("No servers available");
		foreach(var kvp in this) return kvp.Key + file;
		return string.Empty;
	}
}
