using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Domain;
using UnityEngine;

class BenchmarkScenario : NativeScenario
{
    public Node EmptyPlace;
    public Node Fog;
    public Node Middle;
    public Node HumanSpawn;
    public Node ComputerSpawn;

    public override InitialProgress HumanPlayer
    {
        get { return DevSetup.HumanRace; }
    }

    public override InitialProgress ComputerPlayer
    {
        get { return DevSetup.NatureRace; }
    }

    protected override void StartScenario()
    {
        StartCoroutine(Becnhmark());
    }

    private List<Mark> marks = new List<Mark>();





    class Mark
    {
        public float GetTestMark()
        {
            return fps;
        }

        internal string name;
        internal float fps;
        public float scale;

        public string fpsString
        {
            get
            {
                if (fps >= 10)
                    return fps.ToString("F0");
                if (fps >= 1)
                    return fps.ToString("F1");
                return fps.ToString("F2");
            }
        }
    }

    private delegate void Callback();

    public AudioClip shot1;
    public AudioClip shot2;
    public AudioClip shot3;
    public AudioClip shot4;
    public AudioClip shot5;

    private int number;
    private Quality IntitiqlQuality;
    private List<AudioSource> audios = new List<AudioSource>();

    private IEnumerator Becnhmark()
    {
        IntitiqlQuality = QualityDetection.GetQualityLevel();
        QualitySettings.vSyncCount = 0;
#if UNITY_TVOS
		//AppleTV can only handle 60fps, setting more will result in fps/2
		Application.targetFrameRate = 60;
#endif

        Debug.Log("Quality " + QualityDetection.GetQualityLevel());
        yield return StartCoroutine(SinteticTests());
        yield return StartCoroutine(Skirmish());

        SendResults(true);
        The.gameLogic.EndGame(FinishState.None);
        Utils.SetTimeScale(0, false);
    }

    private IEnumerator Skirmish()
    {
        The.Players.Human.UnlockAll();
        The.Players.Computer.UnlockAll();
        The.Players.Human.ResearchDefaultAttack(DevSetup.InitialSpells[The.Players.Human.Race]);
        The.Players.Computer.ResearchDefaultAttack(DevSetup.InitialSpells[The.Players.Computer.Race]);

        LookAt(Middle);
        The.Players.Local.Vision.DisableFog();
        The.gameLogic.AddSkirmishAI(The.Players.Human, new SkirmishConfig(){ InitialTier = 4.5f });
        The.gameLogic.AddSkirmishAI(The.Players.Computer, new SkirmishConfig(){ InitialTier = 4.5f });
        The.Players.Human.Control = PlayerControl.Computer; //protected here from changes remote config

        StartCoroutine(RespawnHero(The.Players.Human, 0, 1, false));
        StartCoroutine(RespawnHero(The.Players.Computer, 0, 1, false));
        StartCoroutine(AddMoney());
        SetMoney(5000, 5000);
        yield return StartCoroutine(Check("skirmish1", null, 30));
        RunAllUnits(2);
        yield return StartCoroutine(Check("units1", null, 20));
        RunAllUnits(4);
        yield return StartCoroutine(Check("units2", null, 20));
    }

    IEnumerator SiteticTest2()
    {
        Dictionary<Camera, int> cameras = new Dictionary<Camera, int>();
        foreach (Camera c in FindObjectsOfType(typeof(Camera)))
        {
            if (c.gameObject.activeSelf)
            {
                cameras.Add(c, c.cullingMask);
                c.cullingMask = 0;
            }
        }

        HashSet<Animator> animators = new HashSet<Animator>();
        foreach (Animator c in FindObjectsOfType(typeof(Animator)))
        {
            if (c.enabled)
            {
                c.enabled = false;
                animators.Add(c);
            }
        }

        RunAllUnits(3);
        yield return StartCoroutine(Check("cpu", null, 5, 0));

        The.gameLogic.DisallowSpawn(Player.Human);
        The.gameLogic.DisallowSpawn(Player.Computer);

        HideComponent<AbstractAI>();
        HideComponent<SkirmishAI>();
        HideComponent<Monster>();
        HideComponent<GraphTraveler>();
        HideComponent<Attackable>();
        HideComponent<Spell>();
        HideComponent<HealthBar>();
        HideComponent<Building>();
        The.gameLogic.enabled = false;

        yield return StartCoroutine(Check("nothing", null, 5, 0));

        foreach (KeyValuePair<Camera, int> c in cameras)
        {
            c.Key.cullingMask = c.Value;
        }

        ShowComponents(animators);

        yield return StartCoroutine(Check("graph+ui", null, 5, 0));

        HideComponent<UIPanel>();
        HideComponent<SmallBuildPanel>();
        HideComponent<AbilityButtonSimple>();
        The.ui.enabled = false;

        yield return StartCoroutine(Check("graph-ui", null, 5, 0));

        The.ui.enabled = true;
        The.gameLogic.enabled = true;

        The.gameLogic.RemoveSkimishAI(The.Players.Human);
        The.gameLogic.RemoveSkimishAI(The.Players.Computer);
        RemoveMobs();
    }

    void RunAllUnits(int maxTier)
    {
        SetMoney(0, 0);
        RemoveMobs();
        foreach (MonsterKind mk in TiersSetup.GetMonsters(The.Players.Human.Race, maxTier))
            Spawn(mk, Player.Human, null, false, null, true);
        foreach (MonsterKind mk in TiersSetup.GetMonsters(The.Players.Computer.Race, maxTier))
            Spawn(mk, Player.Computer, null, false, null, true);
    }

    void SetMoney(int wood, int crystals)
    {
        The.Players.Human.Resources = new ProtectedResources(wood, crystals);
        The.Players.Computer.Resources = new ProtectedResources(wood, crystals);
    }

    private IEnumerator AddMoney()
    {
        while (true)
        {
            The.Players.Human.Main.attackable.AddHP(10000);
            The.Players.Computer.Main.attackable.AddHP(10000);
            yield return new WaitForSeconds(5);
        }
    }

    private IEnumerator AudioTest()
    {
        yield return new WaitForSeconds(1);
        ResetPlay();
        yield return StartCoroutine(Check("native_memory", delegate { PlaySoundAll(shot1); }));
        ResetPlay();
        yield return StartCoroutine(Check("native_stream", delegate { PlaySoundAll(shot2); }));
        ResetPlay();
        yield return StartCoroutine(Check("compressed_decompress_on_load", delegate { PlaySoundAll(shot3); }));
        ResetPlay();
        yield return StartCoroutine(Check("compressed_memoty_", delegate { PlaySoundAll(shot4); }));
        ResetPlay();
        yield return StartCoroutine(Check("compressed_stream", delegate { PlaySoundAll(shot5); }));
        yield return new WaitForSeconds(1);

        yield return StartCoroutine(Check("native_memory", delegate { PlaySound(shot1); }));
        yield return StartCoroutine(Check("native_stream", delegate { PlaySound(shot2); }));
        yield return StartCoroutine(Check("compressed_decompress_on_load", delegate { PlaySound(shot3); }));
        yield return StartCoroutine(Check("compressed_memoty_", delegate { PlaySound(shot4); }));
        yield return StartCoroutine(Check("compressed_stream", delegate { PlaySound(shot5); }));
    }

    void CpuTest()
    {
        for (int i = 0; i < 1; i++)
        {
            The.AllGraph.BuildGraph();
        }
    }

    void InstatiateTest()
    {
        Monster m = Spawn(MonsterKind.Hammer, Player.Human, null, true, null, true);
        m.Destroy();
    }

    private void PlaySound(AudioClip clip)
    {
        float pitchRandom = 0.5f;
        for (int i = 0; i < 10; i++)
        {
            AudioSource e = audios[0];
            e.pitch = 1.0f + UnityEngine.Random.Range(-pitchRandom, pitchRandom);
            e.clip = clip;
            e.Play();
        }
    }

    private void PlaySoundAll(AudioClip clip)
    {
        float pitchRandom = 0.5f;
        if (number < audios.Count)
        {
            AudioSource e = audios[number];
            e.pitch = 1.0f + UnityEngine.Random.Range(-pitchRandom, pitchRandom);
            e.clip = clip;
            e.Play();
            number = 0;
        }
    }

    void ResetPlay()
    {
        number = 0;
        foreach (AudioSource s in audios)
        {
            s.Stop();
        }
    }

    void LookAt(Node node)
    {
        bool locked = The.ui.IsCameraLocked;
        if (locked)
            The.ui.UnlockCamera();
        The.ui.CameraFollow(node.transform, 100, 2);
        if (locked)
            The.ui.LockCamera();
    }

    void LookAt(Monster m)
    {
        The.ui.UnlockCamera();
        The.ui.CameraFollow(m.transform, 100, 2);
        The.ui.LockCamera();
    }

    private static void ShowComponents<T>(HashSet<T> ais) where T : UnityEngine.Behaviour
    {
        foreach (T ai in ais)
        {
            if (ai != null)
                ai.enabled = true;
        }
    }

    private static HashSet<T> HideComponent<T>() where T : UnityEngine.MonoBehaviour
    {
        HashSet<T> result = new HashSet<T>();
        foreach (T ai in FindObjectsOfType(typeof(T)))
        {
            if (ai.enabled)
            {
                ai.enabled = false;
                result.Add(ai);
                ai.StopAllCoroutines();
            }
        }
        return result;
    }

    IEnumerator DrawUnitCount()
    {
        while (true)
        {
            HashSet<MonsterKind> monsters = new HashSet<MonsterKind>();
            int totalUnits = 0;
            foreach (Monster m in FindObjectsOfType(typeof(Monster)))
            {
                totalUnits++;
                monsters.Add(m.MonsterKind);
            }
            The.ui.messages.Add(totalUnits + "/" + monsters.Count, MessageKind.SubCentred, "unitCount");
            yield return new WaitForSeconds(0.1f);
        }
    }

    IEnumerator SinteticTests()
    {
        LookAt(Fog);
        yield return new WaitForSeconds(2);
        yield return StartCoroutine(Check("fillrate", null, 5, 0));

        LookAt(EmptyPlace);
        yield return new WaitForSeconds(0.1f);
        yield return StartCoroutine(Check("nothing", null, 5, 0));
    }

    private static void RemoveMobs()
    {
        foreach (Attackable units in new List<Attackable>(The.Cells.GetAllUnits()))
        {
            if (units.monster != null)
                units.monster.Die(0, true);
        }
    }
    
    IEnumerator Check(string name, Callback callback = null, float duration = 3, float markScale = 1)
    {
        float startTime = Time.time;
        float realStartTime = Time.realtimeSinceStartup;
        int frames = 0;
        do
        {
            if (callback != null)
                callback();
            yield return null;
            frames++;
        }
        while (Time.time - startTime < duration);
        float deltaTime = Time.realtimeSinceStartup - realStartTime;
        float fps = frames / deltaTime;
        Mark mark = new Mark { name = name, fps = fps, scale = markScale };
        marks.Add(mark);
        Debug.Log(name + ": " + mark.fpsString);
    }

    void CheckTime(string name, Callback callback, int count = 100, float markScale = 1)
    {
        float startTime = Time.realtimeSinceStartup;
        int frames = 0;
        for (int i = 0; i < count; i++)
        {
            callback();
            frames++;
        }
        float deltaTime = Time.realtimeSinceStartup - startTime;
        Mark mark = new Mark { name = name, fps = deltaTime, scale = markScale };
        marks.Add(mark);
        Debug.Log(name + ": " + mark.fpsString);
    }

    void SendResults(bool showDialog)
    {
        string platform = Application.platform.ToString();
        string resolution = string.Format("{0}x{1}", Screen.width, Screen.height);
        string qualityLevel = QualityDetection.GetQualityLevel().ToString();
        if (QualityDetection.GetQualityLevel() != IntitiqlQuality)
            qualityLevel = IntitiqlQuality + "->" + qualityLevel;
        string deviceType = Utils.GetDeviceType(true);
        string qualityEstimation = string.Format("{0:0}/{1}/{2}/{3}/{4}/{5}/{6}/{7}/{8}",
                QualityDetection.GetEstimation(), SystemInfo.graphicsShaderLevel, SystemInfo.graphicsPixelFillrate,
                SystemInfo.graphicsMemorySize, SystemInfo.graphicsDeviceName, SystemInfo.graphicsDeviceID,
                SystemInfo.graphicsDeviceVendorID, SystemInfo.processorCount, SystemInfo.processorType);

        string description = string.Format("{0} {1}({2}) {3} {4}/{5} Mb {6} ({7}) {8}",
            deviceType, qualityLevel, qualityEstimation, resolution,
            SystemInfo.systemMemorySize, SystemInfo.graphicsMemorySize, SystemInfo.operatingSystem, SystemInfo.deviceName, GlobalSetup.GameVersion);
        StartCoroutine(EncodeRequestWWWPost(deviceType, platform, description, showDialog));
    }

    #region SendResults

    private IEnumerator EncodeRequestWWWPost(string device, string platform, string description, bool showDialog)
    {
        StringBuilder s = new StringBuilder();
        bool first = true;
        foreach (Mark x in marks)
        {
            if (!first)
                s.Append("\t");
            s.Append(x.fpsString);
            first = false;
        }
        string result = s.ToString();

        s = new StringBuilder();
        first = true;
        foreach (Mark x in marks)
        {
            if (!first)
                s.Append("\n");
            s.Append(string.Format("{0} = {1}", x.name, x.fpsString));
            first = false;
        }
        string debugResult = s.ToString();
        int mark = GetMark();

        string request = GlobalSetup.BenchmartPath + "?description=" + WWW.EscapeURL(description) + "&device=" + WWW.EscapeURL(device) + "&platform=" + WWW.EscapeURL(platform) + "&result=" + WWW.EscapeURL(result) + "&mark=" + mark;
        Debug.Log(request);
        WWW www = new WWW(request);
        yield return www;
        if (showDialog)
        {
            Monster hero = SpawnHero(Player.Human, null);
            ShowDialog(new DialogConfig(hero, (string.IsNullOrEmpty(www.text) ? "FAILED to send results!\n"
                : www.text +"\nFollowing information was sent to server \n") +
                "Mark: " + mark +
                "\nDeviceName: " + device +
                "\nPlatform: " + platform +
                "\nDescription: " + description +
                "\n" +
                debugResult, 0), false);
        }
    }
    

    private int GetMark()
    {
        float sum = 0;
        float weightsSum = 0;
        foreach (Mark m in marks)
        {
            float a = m.GetTestMark();
            sum += a * m.scale;
            weightsSum +=  m.scale;
        }
        
        return (int)(10 * sum / weightsSum);
    }

    #endregion
}
