/*
 * Drives the loading splash: a random background image, the build version, the server name outside
 * production, and a progress bar. It turns itself off at once if profile data already exists.
 * ChangeProgress sets a new target percentage, and Update moves the bar linearly from the previous
 * value toward the target over 0.3 seconds of real time. Loading finishes once the bar reaches
 * 99%, which hides the loading object and starts the fader.
 */
using System;
using Cards.Metagame;
using Cards.Networking;
using Cards.UI;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.UI
{
    public class SplashScreenController : MonoBehaviour
    {
        [SerializeField]
        private Sprite[] splashScreenSprites;
        [SerializeField]
        private Image splashScreenImage;
        [SerializeField]
        private GameObject objectToHideOnLoadSuccess;
        [SerializeField]
        private Image loadingImage;
        [SerializeField]
        private TMPro.TextMeshProUGUI loadingText;
        [SerializeField]
        private TMPro.TMP_Text versionText;
        [SerializeField]
        private TMPro.TMP_Text serverText;
        
        private float _loadingProgress;
        private float _loadingProgressStart;
        private float _loadingProgressTarget;
        private float _startLoadingTime;
        /// <summary>
        /// The length in seconds of each progress step.
        /// </summary>
        private const float TIME_TO_CHANGE_LOADING_PROGRESS = 0.3f;
        private CompositeDisposable _compositeDisposable;
        private bool _loadingFinished;


        private void Start()
        {
            if (PlayerProfile.Instance.profileData != null)
            {
                gameObject.SetActive(false);
                return;
            }
            
            int i = UnityEngine.Random.Range(0, splashScreenSprites.Length);
            splashScreenImage.sprite = splashScreenSprites[i];
            _loadingProgress = 0.0f;
            _loadingProgressTarget = 0.0f;
            _loadingFinished = false;

            versionText.text = "Version: " + BuildVersionsConfig.Instance.GetVersion();
            if (GeneralGonfig.AsProd)
            {
                serverText.gameObject.SetActive(false);
            }
            else
            {
                serverText.text = "Server: " + (GeneralGonfig.CurrentServer);
            }
        }


        private void Update()
        {
            if (_loadingFinished)
            {
                return;
            }
            // Nothing animates until ChangeProgress has been called with a non-zero percent.
            if (_loadingProgressTarget == 0.0f)
            {
                return;
            }
            if (_loadingProgress >= _loadingProgressTarget)
            {
                return;
            }
            // A linear step: with start 0.2, target 0.6 and 0.15 s elapsed, the value is 0.2 + 0.4
            // * 0.5 = 0.4. It can pass the target by part of a frame's step, after which the check
            // above stops it. The value is clamped only at 1.
            _loadingProgress = _loadingProgressStart + (_loadingProgressTarget - _loadingProgressStart) * (Time.realtimeSinceStartup - _startLoadingTime) / TIME_TO_CHANGE_LOADING_PROGRESS;
            if (_loadingProgress > 1.0f)
            {
                _loadingProgress = 1.0f;
            }
            // The percentage is truncated, not rounded.
            loadingText.text = ((int)(_loadingProgress*100)).ToString() + "%";
            loadingImage.fillAmount = _loadingProgress;

            // Only a target of at least 99 percent can bring the bar to this threshold and finish
            // loading.
            if (_loadingProgress >= 0.99 && !_loadingFinished)
            {
                FinishLoading();
            }
        }

        public void ChangeProgress(int percent)
        {
            // A new step starts from the value currently shown, so a call mid-animation continues
            // smoothly. Real time is used, so the time scale does not affect it.
            _loadingProgressStart = _loadingProgress;
            _loadingProgressTarget = (float)percent / 100.0f;   
            _startLoadingTime = Time.realtimeSinceStartup;
        }

        public void FinishLoading()
        {
            objectToHideOnLoadSuccess.SetActive(false);
            GetComponent<SimpleFader>().StartFading();
            _loadingFinished = true;
        }
    }
}
