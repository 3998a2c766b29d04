/*
 * Shows a rate prompt with a looping finger animation once conditions allow. Awake sets the static
 * Instance, and Start hides every frame, then calls TryToShow. A choice of 4 or 5 stars closes the
 * panel and opens a store page. Fewer stars lead to the comment frame. Close stops the animations,
 * reports to the server and stores either a permanent opt-out or a new hidden timestamp.
 */
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using TMPro;
using Cards;
using Cards.Metagame;
using Cards.Networking;
using SimpleJson;

public class RateTheGamePanel : MonoBehaviour
{
    [SerializeField] private GameObject _main;

    [SerializeField] private GameObject _rate;
    [SerializeField] private GameObject _comment;
    [SerializeField] private TMP_Text _commentText;
    [SerializeField] private Animator _fingerAnimator;
    [SerializeField] private RectTransform _finger;
    [SerializeField] private RectTransform[] _starTransforms;
    private int _stars;

    private const string _googlePlayLink = "market://details?id=com.example.cardgame";
    private const string _googlePlayLinkPro = "market://details?id=com.example.cardgame.pro";
    private const string _appStoreLink = "itms-apps://itunes.apple.com/ru/app/telegram/id747648890";
    
    /// <summary>
    /// Added to the stored hidden timestamp before it is parsed and compared with server time.
    /// </summary>
    private const int _resetTime = 2880000;
    
    private readonly float TWEEN_TIME = 1f;

    private CompositeDisposable _compositeDisposable;

    private List<DG.Tweening.Sequence> _sequences;

    /// <summary>
    /// Holds the panel whose Awake ran last; null before any Awake.
    /// </summary>
    private static RateTheGamePanel _instance;

    public static RateTheGamePanel Instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;
    }

    void Start()
    {
        _rate.SetActive(false);
        _comment.SetActive(false);
        _main.SetActive(false);
        _compositeDisposable = new CompositeDisposable();
        TryToShow();
    }

    public void TryToShow(bool fromChestPanel = false)
    {
        if (PlayerProfile.Instance.profileData != null && !PlayerProfile.Instance.profileData.dontShowRateTheGameFrame && !TutorialLogic.IsTutorial)
        {
            Debug.Log(string.Format("wins {0}", PlayerProfile.Instance.profileData.currentSessionWinsCount));
            // The frame may show only when the hidden timestamp plus _resetTime is earlier than
            // server now.
            if (GameHelper.ParseDateTime(PlayerProfile.Instance.profileData.rateTheGameFrameHiddenTs + _resetTime).CompareTo(ServerTime.Instance.Now()) < 0)
            {
                // Needs at least 2 wins this session, counted by ResultCanvasFiller, unless the
                // call comes from the chest panel.
                if (PlayerProfile.Instance.profileData.currentSessionWinsCount >= 2 || fromChestPanel)
                {
                    ShowRateFrame();
                }
            }
        }
    }

    public void Close()
    {
        // _sequences is created in ShowRateFrame, so Close relies on the rate frame having been
        // shown at least once.
        for (int i = 0; i < _sequences.Count; i++)
        {
            _sequences[i].Kill();
        }
        // Reports whether a star was chosen. On code 200, "fully" true stops the frame for good;
        // otherwise the server's "now" becomes the hidden timestamp, restarting the wait in
        // TryToShow.
        NetworkManager.Instance.DisableRateTheGameFrame(_stars > 0)
                      .Subscribe(x =>
                      {
                          if (x.code == 200)
                          {
                              var response = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(x.response);
                              bool fully = response.Get<bool>("fully");
                              if (fully)
                              {
                                  PlayerProfile.Instance.profileData.dontShowRateTheGameFrame = true;
                              }
                              else
                              {
                                  PlayerProfile.Instance.profileData.rateTheGameFrameHiddenTs = response.Get<double>("now");
                              }
                          }
                      })
                      .AddTo(_compositeDisposable);
        // The panel hides at once, without waiting for the response.
        _main.SetActive(false);
    }

    private void ShowRateFrame()
    {
        _rate.SetActive(true);
        _comment.SetActive(false);
        _main.SetActive(true);
        if (_sequences == null)
        {
            _sequences = new List<DG.Tweening.Sequence>();
        }
        // The finger moves to star 3, presses for 1 second, moves to star 4 and presses again,
        // then returns to the position read when the sequence was built. SetLoops(-1) repeats this
        // until Close kills it, and each showing adds another sequence.
        var sequence = DOTween.Sequence();
        sequence.Append(_finger.DOAnchorPos(_starTransforms[3].anchoredPosition, TWEEN_TIME));
        sequence.AppendCallback(() => { _fingerAnimator.SetTrigger("ClickDown"); });
        sequence.AppendInterval(1);
        sequence.AppendCallback(() => { _fingerAnimator.SetTrigger("ClickUp"); });
        sequence.Append(_finger.DOAnchorPos(_starTransforms[4].anchoredPosition, TWEEN_TIME));
        sequence.AppendCallback(() => { _fingerAnimator.SetTrigger("ClickDown"); });
        sequence.AppendInterval(1);
        sequence.AppendCallback(() => { _fingerAnimator.SetTrigger("ClickUp"); });
        sequence.AppendInterval(0.5f);
        sequence.Append(_finger.DOAnchorPos(_finger.anchoredPosition, TWEEN_TIME));
        sequence.AppendInterval(0.5f);
        sequence.SetLoops(-1);
        _sequences.Add(sequence);
    }

    public void ShowCommentFrame()
    {
        _rate.SetActive(false);
        _comment.SetActive(true);
        _main.SetActive(true);
    }

    public void StarChoosen(int i)
    {
        _stars = i;
        // Ratings 1 to 3 open the comment frame. Ratings 4 and 5 close the panel and open the
        // store URL chosen by GeneralGonfig.PRO_VERSION.
        if (i < 4)
        {
            ShowCommentFrame();
        }
        else
        {
            Close();
            Application.OpenURL(GeneralGonfig.PRO_VERSION ? _googlePlayLinkPro : _googlePlayLink);
        }
    }

    public void SendComment()
    {
        // _stars starts at 0, so a comment is mailed only after a star has been chosen.
        if (_stars > 0)
        {
            string msg = $"Rate the game log: stars = {_stars}, comment = {_commentText.text}";
            NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog(msg));
        }
        Close();
    }
}
