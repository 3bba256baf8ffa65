/*
 * Downloads the game's scene packs and tracks per-scene and per-pack byte progress in static
 * tables that other code queries. The first instance claims the static master flag and fills in
 * the known sizes. Start then reads pack sizes from files.txt, waits for the instant scenes to
 * stream, and fetches each other pack in order, retrying until it loads. A pack switches to its
 * fast URL when unlocked levels or a later fast pack require it, and each successful URL is
 * remembered in PlayerPrefs per pack and bundle version.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;


public class AssetBundleLoader : MonoBehaviour
{
	/// <summary>
	/// Only scenes of the downloaded packs get entries here, which is how Owns tells them apart
	/// from streamed scenes.
	/// </summary>
	private static Dictionary<string, float> Progress = new Dictionary<string, float>();
	public static Dictionary<string, long> DownloadedBytes = new Dictionary<string, long>();
	public static Dictionary<Pack, long> PackDownloadedBytes = new Dictionary<Pack, long>();
	public static Dictionary<Pack, long> PackSize = new Dictionary<Pack, long>();
	private static Dictionary<string, long> SceneSize = new Dictionary<string, long>();
	public static Dictionary<Pack, AssetBundle> Bundles = new Dictionary<Pack, AssetBundle>();
	public static HashSet<string> Loaded = new HashSet<string>();
	/// <summary>
	/// Holds the instant pack first, then the other packs in order, and the cumulative byte queries
	/// rely on this order.
	/// </summary>
	private static List<ScenesPack> Packs = new List<ScenesPack>();

	public static bool master = false;
	
	void Awake()
	{
		if (master)
		{
			// Multiple copies, remove itself.
			// Otherwise "files.txt" will load twice and mess with the pack sizes.
			Destroy(gameObject);
			return;
		}
		master = true;
		
		StatisticCollector.Init();
		StatisticCollector.MainMenuLoading();

		// do't destroy on load
		DontDestroyOnLoad(this);
		
		foreach (var scene in BuildSetup.GetInstantScenesSize(GlobalSetup.ProjectConfig.Flags))
		{
			SceneSize[scene.Key] = scene.Value;
			// The Loader scene counts as fully downloaded from the start.
			DownloadedBytes[scene.Key] = scene.Key == "Loader" ? scene.Value : 0;
		}
		Packs.Add(BuildSetup.GetInstantScenesPack(GlobalSetup.ProjectConfig.Flags, BuildTargetGroupDaldeRio.WebPlayer));

		foreach (ScenesPack pack in BuildSetup.OtherPacks)
		{
			Packs.Add(pack);
			PackDownloadedBytes[pack.name] = 0L;
			foreach (var pair in pack)
			{
				Progress[pair.Key] = 0f;
				if (!DownloadedBytes.ContainsKey(pair.Key))
				{
					DownloadedBytes[pair.Key] = 0L;
				}
			}
		}
	}

	public IEnumerator Start()
	{
	
		// Makes up to 10 attempts and stops at the first successful parse. If every attempt fails,
		// Start carries on, and packs without a size end up at 0 bytes.
		for(int i=0; i < 10; i++)
		{
		
			string filesTxtUrl = PartnerSetup.GetAssetBundlePath(Pack.FilesTxt, true, "files.txt");

			#region Loads files.txt
			using (WWW filesTxt = new WWW(filesTxtUrl))
			{
				yield return filesTxt;

				if (filesTxt.error != null)
				{
					// A first failure only marks the URL as broken, and fatal logging starts from
					// the second attempt.
					if (i >= 1)
					{
						Session.LogFatal(Utils.LocalizeFormat("DownloadingError", filesTxtUrl, filesTxt.error));
					}
					BuildSetup.SetBrokenUrl(filesTxtUrl);
				}
				else
				{
					try
					{
						foreach (string line in filesTxt.text.Split('\n'))
						{
							if (line.Length > 0)
							{
								// Each line holds a Pack name and a byte count separated by a tab.
								// An unknown name or a bad number throws, and the attempt is
								// retried.
								string[] parts = line.Split('\t');
								Pack fileIndex = (Pack) Enum.Parse(typeof(Pack), parts[0]);
								long size = long.Parse(parts[1]);
								PackSize[fileIndex] = size;
							}
						}
						
						// Success on the third attempt or later is reported as a recovery.
						if (i >= 2)
						{
							Session.LogFatal(Utils.LocalizeFormat("DownloadingRecover", filesTxtUrl));
						}
						Debug.Log("Loaded files.txt");
						break;
					}
					catch (Exception e)
					{
						Session.LogFatal(Utils.LocalizeFormat("DownloadingError", filesTxtUrl, e));
					}
				}
			}
			#endregion
		}
		#region Processing packs size
		long sum = 0L;
		foreach (var scene in BuildSetup.GetInstantScenesSize(GlobalSetup.ProjectConfig.Flags))
		{
			sum += scene.Value;
		}
		PackDownloadedBytes[Pack.Instant] = sum;

		// This is slightly incorrect, but for progress bar it doesn't matter
		foreach (ScenesPack pack in BuildSetup.OtherPacks)
		{
			long size;
			if (!PackSize.TryGetValue(pack.name, out size))
			{
				PackSize[pack.name] = 0L;
				size = 0L;
			}
			foreach (var scene in pack)
			{
				// Example: a pack of 1000 bytes split over 3 scenes gives each scene 333 bytes.
				SceneSize[scene.Key] = size / pack.Count;
			}
		}
		#endregion
		#region Load instant pack

		foreach (var insPackScene in BuildSetup.InstantScenes)
		{
			// Other packs start only after every instant scene has streamed fully.
			while (Application.GetStreamProgressForLevel(insPackScene.Key) < 1)
			{
				yield return null;
			}
		}
		#endregion
		#region Loads other bundles

		foreach (ScenesPack pack in BuildSetup.OtherPacks)
		{
			bool loaded = false;
			// Starts at -1 so the first pass counts as try 0.
			int downloadTry = -1;
			do
			{
				downloadTry ++;

				string url = GetCachedPath(pack.name);
				bool cached = true;
				// With no remembered URL, the fast flags are refreshed and the URL is built from
				// the pack's current fast setting.
				if (string.IsNullOrEmpty(url))
				{
					cached = false;
					CheckFastPacks();
					url = GetPackUrl(pack);
				}
				Debug.Log("Loading "+url + (cached ? " [Cached]" : string.Empty));
				
				bool switched = false;
				using (WWW www = WWW.LoadFromCacheOrDownload(url, GlobalSetup.AssetBundleVersion))
				{
					while (!www.isDone && www.error == null)
					{
						foreach (var scene in pack)
						{
							Progress[scene.Key] = www.progress;
						
							DownloadedBytes[scene.Key] = (long) (www.progress * SceneSize[scene.Key]);
						}
					
						PackDownloadedBytes[pack.name] = (long) (www.progress * PackSize[pack.name]);

						// About every 30 frames, if this uncached pack has just become fast and
						// less than 20% is downloaded, the slow download is dropped and restarted
						// from the fast URL. downloadTry is decremented, so the switch does not
						// count as a failed try.
						if (Time.frameCount%30==0)
						{
							bool currentFast = pack.useFast;
							CheckFastPacks();
							if (!cached && !currentFast && pack.useFast && www.progress < 0.2f)
							{
								Debug.Log("Stop download from slow and switch to fast: " + pack.name);
								switched = true;
								break;
							}
						}
					
						yield return null;
					}
					if (switched)
					{
						downloadTry--;
						continue;
					}
					// A failed try forgets the cached URL, marks it as broken and resets the
					// scenes' progress. Fatal logging starts with the second failure, and the loop
					// retries.
					if (www.error != null)
					{
						ClearCachedPath(pack.name);
						if (downloadTry >= 1)
						{
							Session.LogFatal(Utils.LocalizeFormat("DownloadingError", url, www.error));
						}
						BuildSetup.SetBrokenUrl(url);
						foreach (var scene in pack)
						{
							Progress[scene.Key] = 0f;
						}
					}
					else
					{
						// Keeps the bundle, marks the pack's bytes and scenes as complete, and
						// remembers the URL for next time.
						www.assetBundle.LoadAll(); // load scenes into memory.
						Bundles[pack.name] = www.assetBundle;
						PackDownloadedBytes[pack.name] = PackSize[pack.name];
						SetCachedPath(pack.name, url);
						
						foreach (var scene in pack)
						{
							Progress[scene.Key] = 1f;
							DownloadedBytes[scene.Key] = SceneSize[scene.Key];
							Loaded.Add(scene.Key);
							loaded = true;
						}
					}
				}
				if (loaded && downloadTry >= 2)
				{
					Session.LogFatal(Utils.LocalizeFormat("DownloadingRecover", url));
				}
			} while (!loaded);
		}
		#endregion
	}
	
	private static string GetPackUrl(ScenesPack pack)
	{
		return PartnerSetup.GetAssetBundlePath(pack.name, pack.useFast, pack.name + ".unity3d");
	}
	/// <summary>
	/// Does nothing until a save exists. A pack becomes fast if any of its scenes is an unlocked
	/// level. Then, scanning back from the last pack, every pack before a fast one becomes fast
	/// too: with packs A, B and C and only C fast, A and B also turn fast.
	/// </summary>
	private static void CheckFastPacks()
	{
		if (Session.Save != null)
		{
			foreach (ScenesPack pack in BuildSetup.OtherPacks)
			{
				if (!pack.useFast)
				{
					foreach (var scene in pack)
					{
						if (Session.Save.UnlockedLevels.ContainsKey(scene.Key))
						{
							Debug.Log("Setting pack " + pack.name + " use fast because of unlocked level " + scene.Key);
							pack.useFast = true;
							break;
						}
					}
				}
			}
			bool higher = false;
			for (int i = BuildSetup.OtherPacks.Count-1; i >= 0; i--)
			{
				ScenesPack pack = BuildSetup.OtherPacks[i];
				higher = higher || pack.useFast;
				if (!pack.useFast && higher)
				{
					Debug.Log("Setting pack " + pack.name + " use fast because another packs");
					pack.useFast = true;
				}
			}
		}
	}
	private string GetCachedPath(Pack packName)
	{
		return PlayerPrefs.GetString(GetCachedId(packName), string.Empty);
	}

	private void ClearCachedPath(Pack packName)
	{
		PlayerPrefs.DeleteKey(GetCachedId(packName));
		PlayerPrefs.Save();
	}

	private static string GetCachedId(Pack packName)
	{
		// Including the bundle version means a new version finds no cached URL.
		return "Pack_"+packName+"#"+GlobalSetup.AssetBundleVersion;
	}
	
	private void SetCachedPath(Pack packName, string url)
	{
		PlayerPrefs.SetString(GetCachedId(packName), url);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Counts bytes ready for a scene cumulatively, over every pack up to and including the one
	/// that holds the scene, each scene weighted by its progress. A scene found in no pack sums all
	/// packs.
	/// </summary>
	public static long GetDownloadedProgressBytes(string scene)
	{
		long needReady = 0L;

		foreach (ScenesPack scenesPack in Packs)
		{
			bool found = false;

			foreach (var pair in scenesPack)
			{
				needReady += (long)(GetProgress(pair.Key) * GetSceneSize(pair.Key));
				found = found || scene == pair.Key;
			}
			
			if (found)
			{
				break;
			}
		}

		return needReady;
	}

	/// <summary>
	/// Downloaded scenes report the tracked progress, and all others use Unity's stream progress.
	/// </summary>
	public static float GetProgress(string scene)
	{
		if (Progress.ContainsKey(scene))
		{
			return Progress[scene];
		}
		return Application.GetStreamProgressForLevel(scene);
	}

	/// <summary>
	/// Sums full sizes over the same packs as GetDownloadedProgressBytes, giving that count's
	/// denominator.
	/// </summary>
	public static long GetTotalProgressBytes(string scene)
	{
		long total = 0;
		foreach (var pack in Packs)
		{
			bool found = false;
			foreach (var pair in pack)
			{
				total += GetSceneSize(pair.Key);
				found = found || scene == pair.Key;
			}
			if (found)
			{
				break;
			}
		}
		return total;
	}

	/// <summary>
	/// A downloaded scene counts as loaded only once its pack's bundle is in memory, while other
	/// scenes use Unity's streamed-level check.
	/// </summary>
	public static bool IsLoaded(string scene)
	{
		if (Owns(scene))
		{
			return Loaded.Contains(scene);
		}
		return Application.CanStreamedLevelBeLoaded(scene);
	}

	public static bool Owns(string levelToLoad)
	{
		return Progress.ContainsKey(levelToLoad);
	}

	public static bool OwnsPack(Pack pack)
	{
		return PackSize.ContainsKey(pack);
	}

	public static long GetSceneSize(string scene)
	{
		if (SceneSize.ContainsKey(scene))
		{
			return SceneSize[scene];
		}
		return 0L;
	}

	public static bool IsPackLoaded(Pack pack)
	{
		// A pack with no size entry counts as loaded.
		return !OwnsPack(pack) || PackDownloadedBytes[pack] == PackSize[pack];
	}

	/// <summary>
	/// Returns the downloaded bytes of all packs up to and including neededPack. Each pack in that
	/// range needs an entry in PackDownloadedBytes.
	/// </summary>
	public static long GetPackProgressBytes(Pack neededPack)
	{
		long needReady = 0L;
		foreach (ScenesPack pack in Packs)
		{
			needReady += PackDownloadedBytes[pack.name];
			if (pack.name == neededPack)
			{
				break;
			}
		}
		return needReady;
	}

	public static long GetPackTotalSizeBytes(Pack neededPack)
	{
		long total = 0L;
		foreach (ScenesPack pack in Packs)
		{
			total += PackSize[pack.name];
			if (pack.name == neededPack)
			{
				break;
			}
		}
		return total;
	}

	/// <summary>
	/// Marks the named pack as fast, and CheckFastPacks then extends the flag to earlier packs once
	/// a save exists. An unknown name is logged and ignored.
	/// </summary>
	public static void SetHighPriority(Pack packName)
	{
		ScenesPack foundPack = null;
		foreach (ScenesPack pack in Packs)
		{
			if (pack.name == packName)
			{
				foundPack = pack;
				break;
			}
		}
		if (foundPack == null)
		{
			Debug.LogError("Cannot find pack " + packName);
			return;
		}
		foundPack.useFast = true;
		CheckFastPacks();
	}
}
