// Stands in for Unity's engine (UnityEngine.SceneManagement): scenes are built by SceneManager.SceneBuilder (the stand-in's own hook).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        readonly string m_Name;
        internal Scene(string name) { m_Name = name; }
        public string name => m_Name ?? "";
        public int buildIndex => SceneManager.BuildIndexOf(name);
        /// <summary>
        /// Only the active scene and DontDestroyOnLoad count as loaded here, so a scene added
        /// additively reads false; in Unity it reads true.
        /// </summary>
        public bool isLoaded => m_Name != null && (m_Name == SceneManager.s_ActiveName || m_Name == "DontDestroyOnLoad");
        public bool IsValid() => m_Name != null;
        public GameObject[] GetRootGameObjects()
        {
            var n = name;
            return GameObject.s_All.Where(g => ReferenceEquals(g.transform.m_Parent, null) && g.scene.name == n).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.m_Name == b.m_Name;
        public static bool operator !=(Scene a, Scene b) => a.m_Name != b.m_Name;
        public bool Equals(Scene other) => m_Name == other.m_Name;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => name.GetHashCode();
    }

    public static class SceneManager
    {
        internal static string s_ActiveName = "";
        static string s_Pending;
        static LoadSceneMode s_PendingMode;
        static AsyncOperation s_PendingOp;

        /// <summary>Creates a scene's objects; set by the Player or a test (the stand-in's own hook).</summary>
        public static Action<string> SceneBuilder;
        /// <summary>The scene names in build order, for LoadScene(int) and buildIndex (the stand-in's own hook).</summary>
        public static List<string> BuildScenes = new List<string>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings => BuildScenes.Count;
        public static Scene GetActiveScene() => new Scene(s_ActiveName);

        internal static int BuildIndexOf(string name) => BuildScenes.IndexOf(name);
        /// <summary>
        /// An index outside BuildScenes becomes its digits as a scene name, so the load goes ahead;
        /// Unity reports an invalid build index as an error.
        /// </summary>
        static string NameOf(int index) => index >= 0 && index < BuildScenes.Count ? BuildScenes[index] : index.ToString();

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            s_Pending = sceneName; s_PendingMode = mode; s_PendingOp = null;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            return s_PendingOp = new AsyncOperation();
        }

        /// <summary>Loads a scene at once: destroys the old scene's objects, builds the new one, raises sceneLoaded.</summary>
        public static void LoadNow(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in GameObject.s_All.ToArray())
                    if (Object.IsAlive(go) && ReferenceEquals(go.transform.m_Parent, null) && !go.m_DontDestroyOnLoad)
                    {
                        try { go.DestroyNow(); } catch (Exception e) { Debug.LogException(e); }
                    }
            }
            // The new scene becomes active in both modes here; an additive load in Unity leaves
            // the active scene as it was.
            s_ActiveName = sceneName;
            var scene = GetActiveScene();
            SceneBuilder?.Invoke(sceneName);
            sceneLoaded?.Invoke(scene, mode);
        }

        internal static void ProcessPendingLoad()
        {
            if (s_Pending == null) return;
            var name = s_Pending; var mode = s_PendingMode; var op = s_PendingOp;
            s_Pending = null; s_PendingOp = null;
            LoadNow(name, mode);
            op?.Complete();
        }

        internal static void ResetState()
        {
            s_Pending = null; s_PendingOp = null; s_ActiveName = "";
        }
    }
}
