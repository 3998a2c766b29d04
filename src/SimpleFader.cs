/*
 * Fades the sprites, UI images and TextMeshPro texts under this object from opaque white to
 * transparent over fadeDuration seconds, then hides them. StartFading collects those components
 * and arms the _fadeDt countdown; Update then lowers it every frame and applies alpha = remaining
 * / duration.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SimpleFader : MonoBehaviour
{
    [SerializeField]
    private bool fadeOnStart;
    [SerializeField]
    private bool completelyTurnOffGameObjectAfterFade;
    [SerializeField]
    private float fadeDuration = 1;

    private SpriteRenderer[] _allSprites;
    private Image[] _allImages;
    private TextMeshProUGUI[] _allTexts;
    /// <summary>
    /// -1 marks the fader as idle, since Update acts only while this is positive.
    /// </summary>
    private float _fadeDt = -1;

    private void Start()
    {
        if (fadeOnStart)
        {
            StartFading();
        }
    }

    private void Update()
    {
        if (_fadeDt > 0)
        {
            _fadeDt -= Time.deltaTime;
            // Overwrites every color with white at this alpha, so any original tint is lost.
            // Example: with a 1-second duration and 0.25 seconds left, alpha is 0.25.
            var newColor = new Color(1, 1, 1, _fadeDt / fadeDuration);

            //IMAGES
            for (var i = 0; i < _allImages.Length; i++)
            {
                _allImages[i].color = newColor;
            }

            //SPRITE RENDERERS
            for (var i = 0; i < _allSprites.Length; i++)
            {
                _allSprites[i].color = newColor;
            }

            //TEXTS
            for (var i = 0; i < _allTexts.Length; i++)
            {
                _allTexts[i].color = newColor;
            }

            // On the frame that crosses zero, alpha may be slightly negative; the hiding step runs
            // only once, because _fadeDt then stays below zero.
            if(_fadeDt < 0)
            {
                if(completelyTurnOffGameObjectAfterFade == false)
                {
                    // Only direct children are deactivated, so this object and its script stay
                    // active.
                    for(var i = 0; i < transform.childCount; i++)
                    {
                        transform.GetChild(i).gameObject.SetActive(false);
                    }
                } else
                {
                    gameObject.SetActive(false);
                }                
            }
        }
    }

    public void StartFading()
    {
        // Components are gathered again at each call, so children added later are included; the
        // default overload skips inactive children.
        _allSprites = GetComponentsInChildren<SpriteRenderer>();
        _allImages = GetComponentsInChildren<Image>();
        _allTexts = GetComponentsInChildren<TextMeshProUGUI>();

        _fadeDt = fadeDuration;
    }

    /// <summary>
    /// A change made during a fade rescales the alpha from the next frame on.
    /// </summary>
    public void SetFadeDuration(float newFadeDuration)
    {
        fadeDuration = newFadeDuration;
    }
}
