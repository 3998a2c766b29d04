/*
 * Wires four buttons to handlers that step a Profile's Level or Coins up or down by one and then
 * refresh two text labels. Fill lets other code trigger the same refresh. The labels are set from
 * PlayerAccount.Instance values.
 */
using UnityEngine;
using UnityEngine.UI;
using Cards;

public class CanvasFiller : MonoBehaviour
{
    public Text Level;
    public Text Coins;

    public Button IncreaseLevel;
    public Button DecreaseLevel;
    public Button IncreaseCoins;
    public Button DecreaseCoins;

    private Profile _profile;
    
    // Use this for initialization
    void Start()
    {
        IncreaseLevel.onClick.AddListener(IncrLevel);
        DecreaseLevel.onClick.AddListener(DecrLevel);
        IncreaseCoins.onClick.AddListener(IncrCoins);
        DecreaseCoins.onClick.AddListener(DecrCoins);
    }

    public void Fill()
    {
        UpdateCanvas();
    }

    private void UpdateCanvas()
    {
        // The label text comes from the PlayerAccount.Instance fields gClientId and gClientSecret,
        // not from _profile.
        Level.text = PlayerAccount.Instance.gClientId;
        Coins.text = PlayerAccount.Instance.gClientSecret;
    }

    private void IncrLevel()
    {
        // All four handlers share this guard: while _profile is null a click changes nothing and
        // the labels are not refreshed.
        if (_profile == null)
            return;
        _profile.Level++;
        UpdateCanvas();
    }
    private void DecrLevel()
    {
        if (_profile == null)
            return;
        _profile.Level--;
        UpdateCanvas();
    }
    private void IncrCoins()
    {
        if (_profile == null)
            return;
        _profile.Coins++;
        UpdateCanvas();
    }
    private void DecrCoins()
    {
        if (_profile == null)
            return;
        _profile.Coins--;
        UpdateCanvas();
    }
}
