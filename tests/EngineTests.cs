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
        void Awake() => Log.Add("Awake"); void OnEnable() => Log.Add("OnEnable"); void Start() => Log.Add("Start");
        void Update() => Log.Add("Update"); void LateUpdate() => Log.Add("LateUpdate");
        void OnDisable() => Log.Add("OnDisable"); void OnDestroy() => Log.Add("OnDestroy");
    }

    [Fact]
    public void MessagesRunInUnitysOrder()
    {
        EngineLoop.Reset(); Log.Clear();
        var go = new GameObject("a");
        go.AddComponent<Probe>();
        EngineLoop.RunFrame();
        go.SetActive(false);
        Object.Destroy(go);
        Assert.True(go != null);
        EngineLoop.RunFrame();
        Assert.True(go == null);
        Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy" }, Log);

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
        EngineLoop.RunFrames(36);
        w.flag = true;
        EngineLoop.RunFrame();
        Assert.Equal(new[] { "frame 1", "second 31", "inner 31", "flag 37" }, w.steps);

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
        public Holder self;
        [SerializeField] public List<int> numbers;
        public Holder projectOwn;
        [System.NonSerialized] public int notSerialized;
    }

    [Fact]
    public void InstantiateRemapsReferencesAndPlaceholdersFillSerializedFields()
    {
        EngineLoop.Reset();
        var root = new GameObject("root");
        var h = root.AddComponent<Holder>();
        Assert.Same(root.transform, h.inside.parent);   // a placeholder child
        Assert.NotNull(h.outside);
        Assert.Empty(h.numbers);
        Assert.Null(h.projectOwn);                        // the project's own types stay null

        var outside = new GameObject("outside");
        h.outside = outside; h.self = h; h.numbers.Add(7); h.notSerialized = 5;
        var copy = Object.Instantiate(h);
        Assert.Same(copy.transform.GetChild(0), copy.inside);
        Assert.Same(copy, copy.self);
        Assert.Same(outside, copy.outside);
        Assert.Equal(new[] { 7 }, copy.numbers);
        Assert.NotSame(h.numbers, copy.numbers);
        Assert.Equal(0, copy.notSerialized);
    }

    [Fact]
    public void LoadSceneReplacesTheSceneObjectsAtTheEndOfTheFrame()
    {
        EngineLoop.Reset();
        var old = new GameObject("old");
        var kept = new GameObject("kept");
        Object.DontDestroyOnLoad(kept);
        SceneManager.SceneBuilder = name => new GameObject("built in " + name);
        SceneManager.LoadScene("Battle");
        Assert.True(old != null);
        EngineLoop.RunFrame();
        SceneManager.SceneBuilder = null;
        Assert.True(old == null && kept != null);
        Assert.NotNull(GameObject.Find("built in Battle"));
        Assert.Equal("Battle", SceneManager.GetActiveScene().name);
    }

    public class Config : ScriptableObject
    {
        public int level;
        public Sprite icon;
        [SerializeField] private List<string> names;
        public List<string> Names => names;
    }

    [System.Serializable]
    public class Shape
    {
        public int a = 1;
        [SerializeField] private string b;
        public int D { get; set; } = 4;
        public string B => b;
    }

    [Fact]
    public void ResourcesAndJsonUtilityKeepUnitysFieldRules()
    {
        var dir = Path.Combine(Path.GetTempPath(), "engine-res-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "Configs"));
        File.WriteAllText(Path.Combine(dir, "Configs", "Main.json"), "{\"level\": 3, \"icon\": \"Art/Star\", \"names\": [\"a\", \"b\"]}");
        var old = Resources.Root;
        try
        {
            Resources.Root = dir;
            var c = Resources.Load<Config>("Configs/Main");
            Assert.Equal((3, "Star"), (c.level, c.icon.name));
            Assert.Equal(new[] { "a", "b" }, c.Names);
            Assert.Null(Resources.Load<Config>("Configs/Missing"));
        }
        finally { Resources.Root = old; Directory.Delete(dir, true); }

        Assert.Equal("{\"a\":1,\"b\":\"\"}", JsonUtility.ToJson(new Shape()));
        var s = JsonUtility.FromJson<Shape>("{\"b\":\"y\",\"D\":9}");
        Assert.Equal((1, "y", 4), (s.a, s.B, s.D));
    }
}
