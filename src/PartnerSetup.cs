/*
 * Holds per-partner and per-publisher settings and picks the active ones once, during static
 * initialization, from the "partner" and "pub" arguments read through Utils.GetArgument. The
 * Partners table maps each PartnerKind to a PartnerConfig of feature flags and an optional price
 * list; Partner selects a key and CurrentPartnerConfig caches that entry. Publishers builds a
 * table of asset bundle hosting settings, from which CurrentPublisherConfig is taken, and
 * GetAssetBundlePath reads that cached config to turn a pack and file name into a path. The order
 * of the fields matters, because static field initializers run from top to bottom.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// All state lives in static fields that are set up when the type is first used; an exception in
/// any initializer, such as a repeated key or a failed lookup, leaves the whole class unusable
/// behind a TypeInitializationException.
/// </summary>
public static class PartnerSetup {
    /// <summary>
    /// Keyed by PartnerKind; a repeated key would make Dictionary.Add throw during type
    /// initialization. Flags an entry leaves out keep PartnerConfig's defaults. "Prices = { ... }"
    /// adds pairs into the collection the new PartnerConfig already holds rather than assigning
    /// one, so PartnerConfig must create Prices itself, and entries without the block keep it as
    /// created. The first ItemPrice number has a different scale per partner (0.97, 199, 60000); in
    /// most ruby entries the other two add up to the count in the item name, e.g. 50 + 5 = 55, 200
    /// + 60 = 260.
    /// </summary>
    internal static Dictionary<PartnerKind, PartnerConfig> Partners = new Dictionary<PartnerKind, PartnerConfig> {
        {
            PartnerKind.None,
            new PartnerConfig {
                ProfilesEnabled = true,
                KeyOptionsEnabled = true,
                FullMultiplayer = true
            }
        },
        {
            PartnerKind.VkWidget,
            new PartnerConfig {
                ProfilesEnabled = true,
                KeyOptionsEnabled = true,
                FullMultiplayer = true,
                Prices = {
	                {ItemType.premium_account, new ItemPrice(4.97f, 0, 0)},
	                
                    //Обычные вариации
	                {ItemType.purchase_25_rubies, new ItemPrice(0.97f, 25, 0)},
	                {ItemType.purchase_55_rubies, new ItemPrice(1.97f, 50, 5)},
	                {ItemType.purchase_120_rubies, new ItemPrice(3.97f, 100, 20)},
	                {ItemType.purchase_260_rubies, new ItemPrice(7.97f, 200, 60)},
	                {ItemType.purchase_700_rubies, new ItemPrice(19.97f, 500, 200)},
	                {ItemType.purchase_1500_rubies, new ItemPrice(39.97f, 1000, 500)},
	                {ItemType.purchase_4000_rubies, new ItemPrice(79.97f, 2000, 2000)}
	            }
            }
        },
		{
			PartnerKind.Dalderio,
			new PartnerConfig {
				ProfilesEnabled = true,
				KeyOptionsEnabled = true,
				FullMultiplayer = true
			}
		},
		{
			PartnerKind.DevelopersWidget,
			new PartnerConfig {
				ProfilesEnabled = true,
				KeyOptionsEnabled = true,
				FullMultiplayer = true,
				Prices = {
					{ItemType.premium_account, new ItemPrice(4.97f, 0, 0)},

					//Обычные вариации
					{ItemType.purchase_25_rubies, new ItemPrice(0.97f, 25, 0)},
					{ItemType.purchase_55_rubies, new ItemPrice(1.97f, 50, 5)},
					{ItemType.purchase_120_rubies, new ItemPrice(3.97f, 100, 20)},
					{ItemType.purchase_260_rubies, new ItemPrice(7.97f, 200, 60)},
					{ItemType.purchase_700_rubies, new ItemPrice(19.97f, 500, 200)},
					{ItemType.purchase_1500_rubies, new ItemPrice(39.97f, 1000, 500)},
					{ItemType.purchase_4000_rubies, new ItemPrice(79.97f, 2000, 2000)}
				}
			}
		},
		{
			PartnerKind.MailRu,
			new PartnerConfig {
				ProfilesEnabled = true,
				KeyOptionsEnabled = true,
				FullMultiplayer = true,
				Prices = {
					{ItemType.premium_account, new ItemPrice(1.97f, 0, 0)},

					//Обычные вариации
					{ItemType.purchase_30_rubies, new ItemPrice(0.27f, 25, 0)},
					{ItemType.purchase_55_rubies, new ItemPrice(0.47f, 50, 5)},
					{ItemType.purchase_120_rubies, new ItemPrice(0.97f, 100, 20)},
					{ItemType.purchase_260_rubies, new ItemPrice(1.97f, 200, 60)},
					{ItemType.purchase_700_rubies, new ItemPrice(4.97f, 500, 200)},
					{ItemType.purchase_1500_rubies, new ItemPrice(9.97f, 1000, 500)}
				}
			}
		},
		{
			PartnerKind.Facebook,
			new PartnerConfig {
				KeyOptionsEnabled = true,
				FullMultiplayer = true
			}
		},
		{
			PartnerKind.AppStore,
			new PartnerConfig {
				ProfilesEnabled = true,
				KeyOptionsEnabled = true,
				FullMultiplayer = true,
				Prices = {
					{ItemType.premium_account, new ItemPrice(4.99f, 0, 0)},

					//Обычные вариации
					{ItemType.purchase_25_rubies_appstore, new ItemPrice(0.99f, 25, 0)},
					{ItemType.purchase_55_rubies_appstore, new ItemPrice(1.99f, 50, 5)},
					{ItemType.purchase_120_rubies_appstore, new ItemPrice(3.99f, 100, 20)},
					{ItemType.purchase_260_rubies_appstore, new ItemPrice(7.99f, 200, 60)},
					{ItemType.purchase_700_rubies_appstore, new ItemPrice(19.99f, 500, 200)},
					{ItemType.purchase_1500_rubies_appstore, new ItemPrice(39.99f, 1000, 500)},
					{ItemType.purchase_4000_rubies_appstore, new ItemPrice(79.99f, 2000, 2000)}
				}
			}
		},
		{
			PartnerKind.Ok,
			new PartnerConfig {
				KeyOptionsEnabled = true,
				Prices = {
					{ItemType.premium_account, new ItemPrice(199, 0, 0)},

					//Обычные вариации
					{ItemType.purchase_30_rubies, new ItemPrice(30, 30, 0)},
					{ItemType.purchase_55_rubies, new ItemPrice(50, 50, 5)},
					{ItemType.purchase_120_rubies, new ItemPrice(100, 100, 20)},
					{ItemType.purchase_260_rubies, new ItemPrice(200, 200, 60)},
					{ItemType.purchase_700_rubies, new ItemPrice(500, 500, 200)},
					{ItemType.purchase_1500_rubies, new ItemPrice(1000, 1000, 500)}
				}
			}
		},
		{
			PartnerKind.Vk,
			new PartnerConfig {
				KeyOptionsEnabled = true,
				FullMultiplayer = true,
				Prices = {
					{ItemType.premium_account, new ItemPrice(19, 0, 0)},

					//Обычные вариации
					{ItemType.purchase_30_rubies, new ItemPrice(3, 30, 0)},
					{ItemType.purchase_55_rubies, new ItemPrice(5, 50, 5)},
					{ItemType.purchase_120_rubies, new ItemPrice(10, 100, 20)},
					{ItemType.purchase_260_rubies, new ItemPrice(20, 200, 60)},
					{ItemType.purchase_700_rubies, new ItemPrice(50, 500, 200)},
					{ItemType.purchase_1500_rubies, new ItemPrice(100, 1000, 500)}
				}
			}
		},
        {
			PartnerKind.Draugiem,
			new PartnerConfig {
				KeyOptionsEnabled = true,
				FullMultiplayer = true,
				Prices = {
					{ItemType.premium_account, new ItemPrice(2, 0, 0)},


					//Обычные вариации
					{ItemType.purchase_25_rubies, new ItemPrice(0.39f, 30, 0)},
					{ItemType.purchase_55_rubies, new ItemPrice(0.75f, 50, 5)},
					{ItemType.purchase_120_rubies, new ItemPrice(1.5f, 100, 20)},
					{ItemType.purchase_260_rubies, new ItemPrice(3f, 200, 60)},

				}
			}
		},
        {
            PartnerKind.Kongregate,
            new PartnerConfig {
                KeyOptionsEnabled = true,
                FullMultiplayer = true,
                Prices = {
                    {ItemType.premium_account, new ItemPrice(50, 0, 0)},


                    //Обычные вариации
                    {ItemType.purchase_30_rubies, new ItemPrice(30, 30, 0)},
                    {ItemType.purchase_55_rubies, new ItemPrice(50, 50, 5)},
                    {ItemType.purchase_120_rubies, new ItemPrice(100, 100, 20)},
                    {ItemType.purchase_260_rubies, new ItemPrice(200, 200, 60)},
                    {ItemType.purchase_700_rubies, new ItemPrice(500, 500, 200)},
                    {ItemType.purchase_1500_rubies, new ItemPrice(1000, 1000, 500)}
                }
            }
        },
		{
			PartnerKind.Steam,
			new PartnerConfig {
				ProfilesEnabled = true,
				KeyOptionsEnabled = true,
				FullMultiplayer = true,
				Prices = {
					{ItemType.premium_account, new ItemPrice(4.99f, 0, 0)},

					
					//Обычные вариации
					{ItemType.purchase_25_rubies, new ItemPrice(0.99f, 25, 0)},
					{ItemType.purchase_55_rubies, new ItemPrice(1.99f, 50, 5)},
					{ItemType.purchase_120_rubies, new ItemPrice(3.99f, 100, 20)},
					{ItemType.purchase_260_rubies, new ItemPrice(7.99f, 200, 60)},
					{ItemType.purchase_700_rubies, new ItemPrice(19.99f, 500, 200)},
					{ItemType.purchase_1500_rubies, new ItemPrice(39.99f, 1000, 500)},
					{ItemType.purchase_4000_rubies, new ItemPrice(79.99f, 2000, 2000)}
				}
			}
		},
        {
			PartnerKind.VkSd,
			new PartnerConfig {
				KeyOptionsEnabled = true,
				FullMultiplayer = true,
				MultiplayerDisabled = true,
				ChatDisabled = true,
				RealMoneyPurchaseDisabled = true,
				AuthDisabled = true,
				Prices = {
					{ItemType.purchase_30_rubies, new ItemPrice(60000, 25, 0)},
					{ItemType.purchase_55_rubies, new ItemPrice(100000, 50, 5)},
					{ItemType.purchase_120_rubies, new ItemPrice(200000, 100, 20)},
					{ItemType.purchase_260_rubies, new ItemPrice(400000, 200, 60)},
					{ItemType.purchase_700_rubies, new ItemPrice(1000000, 500, 200)},
					{ItemType.purchase_1500_rubies, new ItemPrice(2000000, 1000, 500)}
				}
			}
		},
        {
			PartnerKind.MrgIos,
			new PartnerConfig {
				KeyOptionsEnabled = true,
				FullMultiplayer = true,
				Prices = {
	                {ItemType.premium_account, new ItemPrice(4.97f, 0, 0)},
	                {ItemType.purchase_25_rubies, new ItemPrice(0.97f, 25, 0)},
	                {ItemType.purchase_55_rubies, new ItemPrice(1.97f, 50, 5)},
	                {ItemType.purchase_120_rubies, new ItemPrice(3.97f, 100, 20)},
	                {ItemType.purchase_260_rubies, new ItemPrice(7.97f, 200, 60)},
	                {ItemType.purchase_700_rubies, new ItemPrice(19.97f, 500, 200)},
	                {ItemType.purchase_1500_rubies, new ItemPrice(39.97f, 1000, 500)},
	                {ItemType.purchase_4000_rubies, new ItemPrice(79.97f, 2000, 2000)}
	            }
			}
		},
        {
			PartnerKind.MrgAndroid,
			new PartnerConfig {
                ProfilesEnabled = true,
				KeyOptionsEnabled = true,
				FullMultiplayer = true,
				Prices = {
	                {ItemType.premium_account, new ItemPrice(4.97f, 0, 0)},
                    {ItemType.purchase_25_rubies, new ItemPrice(0.97f, 25, 0)},
	                {ItemType.purchase_55_rubies, new ItemPrice(1.97f, 50, 5)},
	                {ItemType.purchase_120_rubies, new ItemPrice(3.97f, 100, 20)},
	                {ItemType.purchase_260_rubies, new ItemPrice(7.97f, 200, 60)},
	                {ItemType.purchase_700_rubies, new ItemPrice(19.97f, 500, 200)},
	                {ItemType.purchase_1500_rubies, new ItemPrice(39.97f, 1000, 500)},
	                {ItemType.purchase_4000_rubies, new ItemPrice(79.97f, 2000, 2000)}
	            }
			}
		},
		{
			PartnerKind.Internal,
			new PartnerConfig {
				ProfilesEnabled = true,
				KeyOptionsEnabled = true,
				FullMultiplayer = true,
				Prices = {
					{ItemType.premium_account, new ItemPrice(20, 0, 0)},
					
                    //Обычные вариации
                    {ItemType.purchase_25_rubies, new ItemPrice(5, 25, 0)},
					{ItemType.purchase_55_rubies, new ItemPrice(10, 50, 5)},
					{ItemType.purchase_350_rubies, new ItemPrice(50, 250, 100)},
					{ItemType.purchase_700_rubies, new ItemPrice(100, 500, 200)},
					{ItemType.purchase_1500_rubies, new ItemPrice(200, 1000, 500)},
					{ItemType.purchase_4000_rubies, new ItemPrice(500, 2500, 1500)}
				}
			}
		},
        {
            PartnerKind.VkTest,
            new PartnerConfig {
                KeyOptionsEnabled = true,
                FullMultiplayer = true,
                Prices = {
                    {ItemType.premium_account, new ItemPrice(199, 0, 0)},


                    //Обычные вариации
                    {ItemType.purchase_30_rubies, new ItemPrice(30, 30, 0)},
                    {ItemType.purchase_55_rubies, new ItemPrice(50, 50, 5)},
                    {ItemType.purchase_120_rubies, new ItemPrice(100, 100, 20)},
                    {ItemType.purchase_260_rubies, new ItemPrice(200, 200, 60)},
                    {ItemType.purchase_700_rubies, new ItemPrice(500, 500, 200)},
                    {ItemType.purchase_1500_rubies, new ItemPrice(1000, 1000, 500)}
                }
            }
        },
        {
			PartnerKind.VkWidgetWrathOfLords,
			new PartnerConfig {
                ProfilesEnabled = true,
				KeyOptionsEnabled = true,
				FullMultiplayer = true,
				Prices = {
					{ItemType.premium_account, new ItemPrice(4.99f, 0, 0)},

					
					//Обычные вариации
					{ItemType.purchase_25_rubies, new ItemPrice(0.99f, 25, 0)},
					{ItemType.purchase_55_rubies, new ItemPrice(1.99f, 50, 5)},
					{ItemType.purchase_120_rubies, new ItemPrice(3.99f, 100, 20)},
					{ItemType.purchase_260_rubies, new ItemPrice(7.99f, 200, 60)},
					{ItemType.purchase_700_rubies, new ItemPrice(19.99f, 500, 200)},
					{ItemType.purchase_1500_rubies, new ItemPrice(39.99f, 1000, 500)},
					{ItemType.purchase_4000_rubies, new ItemPrice(79.99f, 2000, 2000)}
				}
			}
        },
		{
			PartnerKind.GooglePlay,
			new PartnerConfig {
				ProfilesEnabled = true,
				KeyOptionsEnabled = true,
				FullMultiplayer = true,
				Prices = {
					{ItemType.premium_account, new ItemPrice(4.99f, 0, 0)},

					
					//Обычные вариации
					{ItemType.purchase_25_rubies_playstore, new ItemPrice(0.99f, 25, 0)},
					{ItemType.purchase_55_rubies_playstore, new ItemPrice(1.99f, 50, 5)},
					{ItemType.purchase_120_rubies_playstore, new ItemPrice(3.99f, 100, 20)},
					{ItemType.purchase_260_rubies_playstore, new ItemPrice(7.99f, 200, 60)},
					{ItemType.purchase_700_rubies_playstore, new ItemPrice(19.99f, 500, 200)},
					{ItemType.purchase_1500_rubies_playstore, new ItemPrice(39.99f, 1000, 500)},
					{ItemType.purchase_4000_rubies_playstore, new ItemPrice(79.99f, 2000, 2000)}
				}
			}
		},
		{
			PartnerKind.Vk2020,
			new PartnerConfig {
				ProfilesEnabled = true,
				KeyOptionsEnabled = true,
				FullMultiplayer = true,
				Prices = {
					{ItemType.premium_account, new ItemPrice(4.99f, 0, 0)},

					
					//Обычные вариации
					{ItemType.purchase_25_rubies, new ItemPrice(0.99f, 25, 0)},
					{ItemType.purchase_55_rubies, new ItemPrice(1.99f, 50, 5)},
					{ItemType.purchase_120_rubies, new ItemPrice(3.99f, 100, 20)},
					{ItemType.purchase_260_rubies, new ItemPrice(7.99f, 200, 60)},
					{ItemType.purchase_700_rubies, new ItemPrice(19.99f, 500, 200)},
					{ItemType.purchase_1500_rubies, new ItemPrice(39.99f, 1000, 500)},
					{ItemType.purchase_4000_rubies, new ItemPrice(79.99f, 2000, 2000)}

				}
			}
		},
		{
			PartnerKind.Unknown,
			new PartnerConfig {
				ProfilesEnabled = true,
				KeyOptionsEnabled = true,
				FullMultiplayer = true
			}
		},
		{
			PartnerKind.WeChat,
			new PartnerConfig {
				ProfilesEnabled = true,
				KeyOptionsEnabled = true,
				FullMultiplayer = true
			}
		},
		{
			PartnerKind.NetDragon,
			new PartnerConfig {
				ProfilesEnabled = true,
				KeyOptionsEnabled = true,
				FullMultiplayer = true
			}
		},
		{
			PartnerKind.VkOld,
			new PartnerConfig {
				ProfilesEnabled = true,
				KeyOptionsEnabled = true,
				FullMultiplayer = true,
				Prices = {
					{ItemType.premium_account, new ItemPrice(4.99f, 0, 0)},

					
					//Обычные вариации
					{ItemType.purchase_25_rubies, new ItemPrice(0.99f, 25, 0)},
					{ItemType.purchase_55_rubies, new ItemPrice(1.99f, 50, 5)},
					{ItemType.purchase_120_rubies, new ItemPrice(3.99f, 100, 20)},
					{ItemType.purchase_260_rubies, new ItemPrice(7.99f, 200, 60)},
					{ItemType.purchase_700_rubies, new ItemPrice(19.99f, 500, 200)},
					{ItemType.purchase_1500_rubies, new ItemPrice(39.99f, 1000, 500)},
					{ItemType.purchase_4000_rubies, new ItemPrice(79.99f, 2000, 2000)}
				}
			}
		},
		{
			PartnerKind.UC,
			new PartnerConfig {
				ProfilesEnabled = true,
				KeyOptionsEnabled = true,
				FullMultiplayer = true
			}
		}
	};

    /// <summary>
    /// Each comparison calls Utils.GetArgument("pub") again, tested in the order written; "mitaro",
    /// "mitaroVk" and "fog" pick their kinds, and any other return value falls through to Local.
    /// String == is ordinal and case-sensitive, so "Mitaro" gives Local. Only these four kinds can
    /// come out, and each is a key in Publishers, so the lookup for CurrentPublisherConfig finds an
    /// entry.
    /// </summary>
    public static PublisherKind Publisher = Utils.GetArgument("pub") == "mitaro" ? PublisherKind.Mitaro : Utils.GetArgument("pub") == "mitaroVk" ? PublisherKind.MitaroVk : Utils.GetArgument("pub") == "fog" ? PublisherKind.FogOfWar : PublisherKind.Local;
    /// <summary>
    /// Same pattern for "partner": ten argument strings map to kinds, several to kinds named unlike
    /// the string ("fog" gives MrgIos, "notd" gives MrgAndroid, "mm" gives VkTest), and anything
    /// else gives DevelopersWidget. Every kind this chain can yield has an entry in Partners, so
    /// the lookup below does not throw; a new branch needs a matching table entry.
    /// </summary>
    public static PartnerKind Partner = Utils.GetArgument("partner") == "inbox" ? PartnerKind.MailRu : Utils.GetArgument("partner") == "ok" ? PartnerKind.Ok : Utils.GetArgument("partner") == "kongregate" ? PartnerKind.Kongregate : Utils.GetArgument("partner") == "vk" ? PartnerKind.Vk : Utils.GetArgument("partner") == "mda" ? PartnerKind.Dalderio : Utils.GetArgument("partner") == "facebook" ? PartnerKind.Facebook : Utils.GetArgument("partner") == "fog" ? PartnerKind.MrgIos : Utils.GetArgument("partner") == "notd" ? PartnerKind.MrgAndroid : Utils.GetArgument("partner") == "mm" ? PartnerKind.VkTest : Utils.GetArgument("partner") == "draugiem" ? PartnerKind.Draugiem : PartnerKind.DevelopersWidget;
    /// <summary>
    /// Works only because Partners is declared above: static field initializers run in textual
    /// order, and moving this line above the table would index a null dictionary. Assigning Partner
    /// later does not change this cached config.
    /// </summary>
    internal static PartnerConfig CurrentPartnerConfig = Partners[Partner];

    /// <summary>
    /// Publishers builds a new dictionary on each read, so this reads
    /// GlobalSetup.AssetBundleVersion and the other inputs once, at type initialization, and keeps
    /// that single PublisherConfig for GetAssetBundlePath.
    /// </summary>
    internal static PublisherConfig CurrentPublisherConfig = Publishers[Publisher];

    /// <summary>
    /// Order of resolution: a fast request first tries a per-pack override in OverrideHostingFast;
    /// a slow request tries OverrideHostingSlow, then the general SlowAssetBundleServers; anything
    /// left over, including a slow request with no slow hosting set, ends at
    /// FastAssetBundleServers. A fast request never reaches slow hosting. The configs built in
    /// Publishers set only FastAssetBundleServers, so the other branches can be taken only if
    /// PublisherConfig gives those members non-null values.
    /// </summary>
    internal static string GetAssetBundlePath(Pack pack, bool useFast, string file) {
        // One out variable serves both override lookups; it is read only after a TryGetValue has
        // returned true.
        AssetBundleServers server;
        // The null check comes before TryGetValue, and && stops there, so a publisher without fast
        // overrides goes straight on.
        if (useFast && CurrentPublisherConfig.OverrideHostingFast != null && CurrentPublisherConfig.OverrideHostingFast.TryGetValue(pack, out server)) {
            return server.GetPath(file);
        }
        if (!useFast && CurrentPublisherConfig.OverrideHostingSlow != null && CurrentPublisherConfig.OverrideHostingSlow.TryGetValue(pack, out server)) {
            return server.GetPath(file);
        }
        // Per-pack slow overrides above take precedence over this general slow server set.
        if (!useFast && CurrentPublisherConfig.SlowAssetBundleServers != null) {
            return CurrentPublisherConfig.SlowAssetBundleServers.GetPath(file);
        }
        // Fallback for both modes; it needs FastAssetBundleServers to be set, which every entry
        // built in Publishers does.
        return CurrentPublisherConfig.FastAssetBundleServers.GetPath(file);
    }

    /// <summary>
    /// A getter, not a cached field: each read creates six new PublisherConfig objects and
    /// evaluates GlobalSetup.AssetBundleVersion, GlobalSetup.OnServer and, for the Itch entry,
    /// Application.absoluteURL through GetAbsolutePath, all again.
    /// </summary>
    internal static Dictionary<PublisherKind, PublisherConfig> Publishers {
        get {
            var publishers = new Dictionary<PublisherKind, PublisherConfig>();
            // Each AssetBundleServers is filled by a collection initializer, so each { base,
            // source } pair goes through its Add method. Every base here ends with
            // GlobalSetup.AssetBundleVersion followed by "/"; the Local entry passes its host part
            // through GlobalSetup.OnServer first.
            publishers.Add(PublisherKind.Local, new PublisherConfig {
                FastAssetBundleServers =
                    new AssetBundleServers {{GlobalSetup.OnServer("http://assets.studio.example/content/") + GlobalSetup.AssetBundleVersion + "/", AssetBundleSource.Local}}
            });
            // MitaroVk below gets the same base as Mitaro; the two differ only by key.
            publishers.Add(PublisherKind.Mitaro, new PublisherConfig {
                FastAssetBundleServers =
                    new AssetBundleServers {{"http://static.publisher.example/content/" + GlobalSetup.AssetBundleVersion + "/", AssetBundleSource.Local}}
            });
            publishers.Add(PublisherKind.MitaroVk, new PublisherConfig {
                FastAssetBundleServers =
                    new AssetBundleServers {{"http://static.publisher.example/content/" + GlobalSetup.AssetBundleVersion + "/", AssetBundleSource.Local}}
            });
            // FogOfWar and AsyncInProject use only the version folder with no host, e.g. version 7
            // gives "7/".
            publishers.Add(PublisherKind.FogOfWar, new PublisherConfig {
                FastAssetBundleServers =
                    new AssetBundleServers {{GlobalSetup.AssetBundleVersion + "/", AssetBundleSource.Local}}
            });
            publishers.Add(PublisherKind.AsyncInProject, new PublisherConfig {
                FastAssetBundleServers =
                    new AssetBundleServers {{GlobalSetup.AssetBundleVersion + "/", AssetBundleSource.Local}}
            });
            // Itch puts the directory part of the page URL, from GetAbsolutePath, in front of the
            // version folder.
            publishers.Add(PublisherKind.Itch, new PublisherConfig {
                FastAssetBundleServers =
                    new AssetBundleServers {{GetAbsolutePath() + GlobalSetup.AssetBundleVersion + "/", AssetBundleSource.Local}}
            });
            // Callers get a fresh dictionary, so changes made to it reach neither
            // CurrentPublisherConfig nor later reads.
            return publishers;
        }
    }

    /// <summary>
    /// Returns Application.absoluteURL with its last path segment removed and the trailing slash
    /// kept. Example: "a/b/c.html" splits into "a", "b", "c.html", and the loop joins the first two
    /// as "a/b/". A URL that ends in "/" has an empty last segment, so it comes back unchanged; a
    /// string with no '/' gives a single segment and an empty result.
    /// </summary>
    private static string GetAbsolutePath() {
        string absoluteUrl = Application.absoluteURL;
        string[] splitString = absoluteUrl.Split(new char[] { '/' });
        string localPath = string.Empty;
        // Length - 1 drops the final segment; an empty input splits into one empty segment, and
        // the loop does not run.
        for (int i = 0; i < (splitString.Length - 1); i++) {
            string s = splitString[i];
            localPath = localPath + s + "/";
        }

        return localPath;
    }
}
