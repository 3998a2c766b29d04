/*
 * Shows one campaign's chapter map, split across several screens that each cover a run of
 * chapters, and lets the player page between them. Initialize uses the saved progress to pick the
 * screen holding the current chapter. It then spawns a hero on every chapter anchor, adds done,
 * current and start-button markers, and sets each screen's progress bar. MoveCampaignMap switches
 * the active screen and resets the easing timer. Update then slides the outgoing and incoming
 * screens over _easingTime seconds, hides the outgoing one and restores the arrow buttons.
 * _activeScreenId and _chaptersDone are shared by all these steps.
 */
using System;
using Cards.Metagame;
using Cards.Visualization;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.UI
{
    public class OpenedCampaign : MonoBehaviour
    {
        [SerializeField] private int _campaignId;
        [SerializeField] private CampaignScreen[] _campaignScreens;
        [SerializeField] private Transform[] _chaptersBaseObjects;
        [SerializeField] private GameObject _startChapterButtonPrefab;
        [SerializeField] private GameObject _chapterDonePrefab;
        [SerializeField] private GameObject _currentChapterPrefab;
        [SerializeField] private Canvas _buttonsCanvas;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Button _leftButton;
        [SerializeField] private Button _rightButton;
        [SerializeField] private float _easingTime = 1f;
        [SerializeField] private float _easingOffset = 24f;
        /// <summary>
        /// Index into _campaignScreens of the screen being shown; it stays in range because the
        /// arrows are hidden at either end and during a slide.
        /// </summary>
        private int _activeScreenId;
        /// <summary>
        /// Starts at -1; GetScreenId adds the chapter counts of skipped screens to it, and
        /// Initialize then turns it into the number of chapters on screens before the active one.
        /// </summary>
        private int _chaptersDone = -1;
        /// <summary>
        /// Elapsed slide time; starting far above _easingTime keeps Update idle until
        /// MoveCampaignMap resets it to 0.
        /// </summary>
        private float _easingDt = 1000f;
        private bool _movingForward;
        private Func<bool> _closeCampaignCallback;

        private void Start()
        {
            _buttonsCanvas.worldCamera = Camera.main;
            _closeButton.onClick.AddListener(CloseCampaign);
            _leftButton.onClick.AddListener(() => MoveCampaignMap(false));
            _rightButton.onClick.AddListener(() => MoveCampaignMap(true));
        }

        private void Update()
        {
            if (_easingDt < _easingTime)
            {
                // Normalised time from 0 to 1 is shaped by an ease-in-out curve, so the slide
                // starts and ends slowly.
                float t = EasingFunction.EaseInOutQuint(_easingDt / _easingTime);
                // Going forward, the previous screen moves from 0 to -_easingOffset while the new
                // one comes in from +_easingOffset to 0; going back mirrors this, with the screen
                // to the right leaving.
                if (_movingForward)
                {
                    _campaignScreens[_activeScreenId - 1].Self.transform.localPosition =
                        new Vector3(-1f * _easingOffset * t, 0f, 0f);
                    _campaignScreens[_activeScreenId].Self.transform.localPosition =
                        new Vector3(_easingOffset * (1f - t), 0f, 0f);
                }
                else
                {
                    _campaignScreens[_activeScreenId].Self.transform.localPosition =
                        new Vector3(-1f * _easingOffset * (1f - t), 0f, 0f);
                    _campaignScreens[_activeScreenId + 1].Self.transform.localPosition =
                        new Vector3(_easingOffset * t, 0f, 0f);
                }

                _easingDt += Time.deltaTime;

                // Once the time passes _easingTime, the outgoing screen is hidden and each arrow
                // is shown unless the active screen sits at that end.
                if (_easingDt > _easingTime)
                {
                    _campaignScreens[_movingForward ? _activeScreenId - 1 : _activeScreenId + 1]
                        .Self.SetActive(false);
                    _leftButton.gameObject.SetActive(_activeScreenId != 0);
                    _rightButton.gameObject.SetActive(_activeScreenId != _campaignScreens.Length - 1);
                }
            }
        }

        public void Initialize(Func<bool> closeCampaignCallback)
        {
            _closeCampaignCallback = closeCampaignCallback;
            _activeScreenId = GetScreenId();
            for (int i = 0; i < _chaptersBaseObjects.Length; i++)
            {
                CampaignChapter chapter = CampaignController.campaignsData.campaigns[_campaignId].chapters[i];
                SetChapterHero(chapter.opponent.id, chapter.opponent.isUnit, i);
                // Progress equal to i marks chapter i as the current one, so it gets the current
                // marker and a start button that is told the campaign, the chapter index and this
                // map.
                if (PlayerProfile.Instance.profileData.campaignsProgress[_campaignId] == i)
                {
                    Instantiate(_currentChapterPrefab, _chaptersBaseObjects[i]);
                    CampaignChapterButton chapterButton =
                        Instantiate(_startChapterButtonPrefab, _chaptersBaseObjects[i])
                            .GetComponent<CampaignChapterButton>();
                    chapterButton.campaignId = _campaignId;
                    chapterButton.buttonId = i;
                    chapterButton.openedCampaign = this;
                }
                else if (PlayerProfile.Instance.profileData.campaignsProgress[_campaignId] > i)
                {
                    // Chapters below the progress value count as finished; later chapters get only
                    // their darkened hero.
                    Instantiate(_chapterDonePrefab, _chaptersBaseObjects[i]);
                }
            }

            // Converts the -1-based sum from GetScreenId into a count of chapters on earlier
            // screens: -1 (first screen) becomes 0, and 4 becomes 5.
            _chaptersDone = _chaptersDone > 0 ? _chaptersDone + 1 : 0;
            for (int i = 0; i < _campaignScreens.Length; i++)
            {
                // All bars are filled when that count equals the progress and covers every chapter
                // anchor. For example, with two 5-chapter screens and progress 10, GetScreenId
                // sums to 9 and clamps to screen 1, and the count becomes 10.
                if (_chaptersDone > 0 &&
                    _chaptersDone == PlayerProfile.Instance.profileData.campaignsProgress[_campaignId] &&
                    PlayerProfile.Instance.profileData.campaignsProgress[_campaignId] >= _chaptersBaseObjects.Length)
                {
                    _campaignScreens[i].ProgressFiller.fillAmount = 1f;
                }
                else
                {
                    // Otherwise earlier screens are full, later ones are empty, and the active one
                    // fills 0.9 / (Chapters - 1) per chapter passed on it: with 5-chapter screens
                    // and progress 7 the count is 5, (7 - 5) % 5 = 2, giving 0.45.
                    _campaignScreens[i].ProgressFiller.fillAmount = i < _activeScreenId
                        ? 1f
                        : i > _activeScreenId
                            ? 0f
                            : 0.9f /
                              (_campaignScreens[_activeScreenId].Chapters - 1) *
                              ((PlayerProfile.Instance.profileData.campaignsProgress[_campaignId] - _chaptersDone) %
                               _campaignScreens[_activeScreenId].Chapters);
                }

                _campaignScreens[i].Self.SetActive(_activeScreenId == i);
            }

            _leftButton.gameObject.SetActive(_activeScreenId != 0);
            _rightButton.gameObject.SetActive(_activeScreenId != _campaignScreens.Length - 1);
        }

        /// <summary>
        /// Recursively walks the screens from _activeScreenId, moving on while the current chapter
        /// lies beyond the screen. With 5-chapter screens and progress 7, -1 + 5 = 4 &lt; 7 moves
        /// to screen 1 with a sum of 4; 4 + 5 = 9 is not below 7, so screen 1 is returned.
        /// </summary>
        private int GetScreenId()
        {
            if (_chaptersDone + _campaignScreens[_activeScreenId].Chapters <
                PlayerProfile.Instance.profileData.campaignsProgress[_campaignId])
            {
                _chaptersDone += _campaignScreens[_activeScreenId].Chapters;
                _activeScreenId++;
                // Running past the last screen, as happens when every chapter is passed, steps
                // back to the last screen instead of indexing out of range.
                if (_activeScreenId == _campaignScreens.Length)
                {
                    _activeScreenId--;
                    return _activeScreenId;
                }

                return GetScreenId();
            }

            return _activeScreenId;
        }

        private void SetChapterHero(int heroId, bool heroIsUnit, int chapterNumber)
        {
            // A hero that is not a unit must have a registered resource path, otherwise an
            // exception stops the map set-up.
            if (!heroIsUnit && !BattleVisualizationHelper.HeroResourcesPaths.ContainsKey(heroId))
            {
                throw new Exception("Hero not found!");
            }
            UnitVisualizationController hero;
            if (!heroIsUnit)
            {
                hero = ((GameObject) Instantiate(Resources.Load(
                        BattleVisualizationHelper.HeroResourcesPaths[heroId]),
                    _chaptersBaseObjects[chapterNumber])).GetComponent<UnitVisualizationController>();
            }
            else
            {
                string unitName = Model.BasicBalanceData.GetUnitById(Model.BalanceInfo.basicBalanceData, heroId).unitName;
                // Unit prefabs are loaded from Units/<name>/<name>Prefab inside a Resources
                // folder.
                string unitPath = "Units/" + unitName + "/" + unitName + "Prefab";
                hero = ((GameObject) Instantiate(Resources.Load(unitPath),
                    _chaptersBaseObjects[chapterNumber])).GetComponent<UnitVisualizationController>();
            }

            // Only chapters beyond the current one are tinted 25% grey at full opacity, through
            // the Spine skeleton when one exists, else through the first SpriteRenderer on the
            // hero or its children.
            if (PlayerProfile.Instance.profileData.campaignsProgress[_campaignId] < chapterNumber)
            {
                var skeletonAnimation = hero.gameObject.GetComponentInChildren<Spine.Unity.SkeletonAnimator>();
                if (skeletonAnimation != null)
                {
                    skeletonAnimation.skeleton.R = 0.25f;
                    skeletonAnimation.skeleton.G = 0.25f;
                    skeletonAnimation.skeleton.B = 0.25f;
                    skeletonAnimation.skeleton.A = 1f;
                }
                else
                {
                    var spriteRender = hero.gameObject.GetComponentInChildren<SpriteRenderer>();
                    if (spriteRender != null)
                    {
                        spriteRender.color = new Color(0.25f, 0.25f, 0.25f, 1f);
                    }
                }
            }
        }

        /// <summary>
        /// The new screen is placed 20 units to the side and shown. Both arrows are hidden so no
        /// second move can start mid-slide, and resetting _easingDt lets Update run the slide.
        /// </summary>
        public void MoveCampaignMap(bool forward)
        {
            _movingForward = forward;
            _activeScreenId += _movingForward ? 1 : -1;
            _campaignScreens[_activeScreenId].Self.transform.localPosition =
                new Vector3(_movingForward ? 20f : -20f, 0f, 0f);
            _campaignScreens[_activeScreenId].Self.SetActive(true);
            _leftButton.gameObject.SetActive(false);
            _rightButton.gameObject.SetActive(false);
            _easingDt = 0f;
        }

        private void CloseCampaign()
        {
            // The bool returned by the callback is ignored.
            _closeCampaignCallback();
        }
    }
}
