using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one static world (frame loop, objects, scene): tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EngineTests
{
    static readonly List<string> Log = new List<string>();

    class Probe : MonoBehaviour
    {
        void Awake() => Log.Add("Awake");
        void OnEnable() => Log.Add("OnEnable");
        void Start() => Log.Add("Start");
        void Update() => Log.Add("Update");
        void LateUpdate() => Log.Add("LateUpdate");
        void OnDisable() => Log.Add("OnDisable");
        void OnDestroy() => Log.Add("OnDestroy");
    }

    [Fact]
    public void MessagesRunInUnitysOrder()
    {
        EngineLoop.Reset(); Log.Clear();
        var go = new GameObject("a");
        go.AddComponent<Probe>();
        Assert.Equal(new[] { "Awake", "OnEnable" }, Log);
        EngineLoop.RunFrame();
        Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update", "LateUpdate" }, Log);
        Log.Clear();
        go.SetActive(false);
        EngineLoop.RunFrame();
        Object.Destroy(go);
        Assert.Equal(new[] { "OnDisable" }, Log);
        Assert.True(go != null);
        EngineLoop.RunFrame();
        Assert.Equal(new[] { "OnDisable", "OnDestroy" }, Log);
        Assert.True(go == null);

        // a script added to an inactive object wakes only when the object becomes active
        Log.Clear();
        var inactive = new GameObject("b");
        inactive.SetActive(false);
        inactive.AddComponent<Probe>();
        Assert.Empty(Log);
        inactive.SetActive(true);
        Assert.Equal(new[] { "Awake", "OnEnable" }, Log);
    }

    class Waiter : MonoBehaviour
    {
        public readonly List<string> steps = new List<string>();
        public bool flag;
        public IEnumerator Run()
        {
            yield return null;
            steps.Add("frame " + Time.frameCount);
            yield return new WaitForSeconds(1f);
            steps.Add("second " + Time.frameCount);
            yield return Inner();
            yield return new WaitUntil(() => flag);
            steps.Add("flag " + Time.frameCount);
        }
        IEnumerator Inner() { steps.Add("inner " + Time.frameCount); yield return null; }
    }

    [Fact]
    public void CoroutinesWaitOnSimulatedTime()
    {
        EngineLoop.Reset();
        var w = new GameObject("w").AddComponent<Waiter>();
        w.StartCoroutine(w.Run());
        EngineLoop.RunFrames(31);
        Assert.Equal(new[] { "frame 1", "second 31", "inner 31" }, w.steps);
        EngineLoop.RunFrames(5);
        w.flag = true;
        EngineLoop.RunFrame();
        Assert.Equal("flag 37", w.steps[3]);

        // deactivating the object stops its coroutines
        w.steps.Clear(); w.flag = false;
        w.StartCoroutine(w.Run());
        w.gameObject.SetActive(false);
        EngineLoop.RunFrames(3);
        Assert.Empty(w.steps);
    }

    class Holder : MonoBehaviour
    {
        public Transform inside;
        public GameObject outside;
        [SerializeField] private List<int> numbers = new List<int>();
        private int notSerialized;
        public Holder self;
        public List<int> Numbers => numbers;
        public int NotSerialized { get => notSerialized; set => notSerialized = value; }
    }

    [Fact]
    public void InstantiateCopiesAndRemapsReferences()
    {
        EngineLoop.Reset();
        var outside = new GameObject("outside");
        var root = new GameObject("root");
        var child = new GameObject("child");
        child.transform.SetParent(root.transform);
        var h = root.AddComponent<Holder>();
        h.inside = child.transform; h.outside = outside; h.self = h; h.Numbers.Add(7); h.NotSerialized = 5;

        var copy = Object.Instantiate(h);
        Assert.Equal("root(Clone)", copy.name);
        Assert.Same(copy.transform.GetChild(0), copy.inside);
        Assert.Same(copy, copy.self);
        Assert.Same(outside, copy.outside);
        Assert.Equal(new[] { 7 }, copy.Numbers);
        Assert.NotSame(h.Numbers, copy.Numbers);
        Assert.Equal(0, copy.NotSerialized);
    }

    class Scripted : MonoBehaviour
    {
        public GameObject panel;
        [SerializeField] Transform slot;
        public Holder projectOwn;
        public Transform Slot => slot;
    }

    [Fact]
    public void SerializedReferencesGetPlaceholdersAndScenesReplaceObjects()
    {
        EngineLoop.Reset();
        var s = new GameObject("s").AddComponent<Scripted>();
        Assert.NotNull(s.panel);
        Assert.Same(s.transform, s.Slot.parent);
        Assert.Null(s.projectOwn);

        var kept = new GameObject("kept");
        Object.DontDestroyOnLoad(kept);
        var loaded = new List<string>();
        SceneManager.SceneBuilder = name => new GameObject("built in " + name);
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
        SceneManager.LoadScene("Battle");
        Assert.True(s != null);
        EngineLoop.RunFrame();
        Assert.True(s == null);
        Assert.True(kept != null);
        Assert.NotNull(GameObject.Find("built in Battle"));
        Assert.Equal("Battle", SceneManager.GetActiveScene().name);
        Assert.Contains("Battle", loaded);
        SceneManager.SceneBuilder = null;
    }

    public class Config : ScriptableObject
    {
        public int level;
        public Sprite icon;
        [SerializeField] private List<string> names;
        public List<string> Names => names;
    }

    [Fact]
    public void ResourcesLoadsScriptableObjectsFromJson()
    {
        var dir = Path.Combine(Path.GetTempPath(), "engine-res-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "Configs"));
        File.WriteAllText(Path.Combine(dir, "Configs", "Main.json"), "{\"level\": 3, \"icon\": \"Art/Star\", \"names\": [\"a\", \"b\"]}");
        var old = Resources.Root;
        try
        {
            Resources.Root = dir;
            var c = Resources.Load<Config>("Configs/Main");
            Assert.Equal(3, c.level);
            Assert.Equal("Star", c.icon.name);
            Assert.Equal(new[] { "a", "b" }, c.Names);
            Assert.Null(Resources.Load<Config>("Configs/Missing"));
        }
        finally { Resources.Root = old; Directory.Delete(dir, true); }
    }

    [System.Serializable]
    public class Shape
    {
        public int a = 1;
        [SerializeField] private string b = "x";
        private int c = 2;
        public int D { get; set; } = 4;
        public string B => b;
    }

    [Fact]
    public void JsonUtilityKeepsUnitysFieldRules()
    {
        Assert.Equal("{\"a\":1,\"b\":\"x\"}", JsonUtility.ToJson(new Shape()));
        var s = JsonUtility.FromJson<Shape>("{\"b\":\"y\",\"c\":9,\"D\":9}");
        Assert.Equal(1, s.a);
        Assert.Equal("y", s.B);
        Assert.Equal(4, s.D);
    }
}
