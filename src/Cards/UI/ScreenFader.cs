/*
 * Persistent singleton that covers scene changes with a black overlay. LoadScene darkens the
 * overlay over _fadeDuration seconds, starts an async load once it is fully black, and fades it
 * back out when the load reports done. Update drives both fades from one countdown timer and a
 * direction sign.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

namespace Cards.UI
{
    public class ScreenFader : MonoBehaviour
    {
        static ScreenFader _instance;

        public static ScreenFader Instance { get { return _instance; } }

        [SerializeField]
        private Image _fader;
        [SerializeField]
        private float _fadeDuration = .5f;
        /// <summary>
        /// Negative means idle; Update animates only while it is above zero.
        /// </summary>
        private float _fadeDt = -1f;
        int _fadeDirection = -1;
        string _sceneName;
        AsyncOperation _sceneLoading;

        void Awake()
        {
            // A second copy, such as one created by another spawner, is removed at once so
            // Instance stays the first fader.
            if (_instance != null)
            {
                DestroyImmediate(gameObject);
                return;
            }
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        // Update is called once per frame
        void Update()
        {
            if (_fadeDt > 0)
            {
                // Direction 1 darkens, with alpha 1 - remaining/duration: for a 0.5 s duration
                // with 0.25 s left the alpha is 0.5. Direction -1 runs the inverse.
                _fader.color = new Color(0, 0, 0, _fadeDirection < 0 ? _fadeDt / _fadeDuration : 1 - _fadeDt / _fadeDuration);
                _fadeDt -= Time.deltaTime;

                if (_fadeDt < 0)
                {
                    if (_fadeDirection > 0)
                    {
                        _fader.color = new Color(0, 0, 0, 1);
                        StartSceneLoading();
                    }
                    else
                    {
                        _fader.color = new Color(0, 0, 0, 0);
                    } 
                }
            }

            if (_sceneLoading != null && _sceneLoading.isDone)
            {
                _sceneLoading = null;
                FadeOut();
            }
        }

        public void LoadScene(string sceneName)
        {
            _sceneName = sceneName;
            // Blocks input during the transition; the scene must contain an EventSystem, otherwise
            // this call throws.
            FindObjectOfType<EventSystem>().gameObject.SetActive(false);
            FadeIn();
        }

        void FadeIn()
        {
            _fadeDirection = 1;
            _fadeDt = _fadeDuration;
        }

        void StartSceneLoading()
        {
            _sceneLoading = SceneManager.LoadSceneAsync(_sceneName);
        }

        void FadeOut()
        {
            _fadeDirection = -1;
            _fadeDt = _fadeDuration;
        }
    }
}
