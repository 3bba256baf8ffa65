/*
 * Pairs the local and remote save hashes, with a ToString that logs both together.
 */
using JsonFx.Json;
using System;
using Random = UnityEngine.Random;

public class SaveProgressState
{
	public string localSaveHash;
	public string remoteSaveHash;

	public override string ToString()
	{
		return string.Format("LocalSaveHash: {0}, RemoteSaveHash: {1}", localSaveHash, remoteSaveHash);
	}
}
