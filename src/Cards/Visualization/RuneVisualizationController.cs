/*
 * Controls a rune's on-board visuals. It shows a signed number, fires animator triggers named
 * after a RuneAnimationState, and toggles the sprite and text between half and full opacity.
 * StartSpecialAnimationObservable wraps a trigger in an observable that completes when the
 * animator next leaves a state. The animator is looked up again in the children at Start.
 */
using System;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;


namespace Cards.Visualization
{
    public class RuneVisualizationController : MonoBehaviour
    {
        public bool firstPlayerSide = false;
        
        [SerializeField] private Animator _animator;
        [SerializeField] private GameObject _scaledObject;
        [SerializeField] private SpriteRenderer _spriteRenderer;
        [SerializeField] private TextMeshProUGUI _numericValueText;

        private int _numericValue;

        private Color _runeBaseColor = Color.black;
        private Color _textBaseColor = Color.black;

        private void Start()
        {
            // Replaces the serialized reference with the first Animator found in the children,
            // which may be null. Before Start runs, the serialized value is used.
            _animator = GetComponentInChildren<Animator>();
        }

        public void SetRuneInfo(int numericValue)
        {
            _numericValue = numericValue;
            
            // Positive values get a plus sign: 3 shows "+3", 0 shows "0" and -2 shows "-2". The
            // value is stored even when there is no text component.
            if(_numericValueText != null)
                _numericValueText.text =  _numericValue > 0 ? "+" + _numericValue : _numericValue.ToString();
        }

        /// <summary>
        /// When _animator is non-null, it must have an ObservableStateMachineTrigger behaviour,
        /// which is fetched when this method is called, not on subscribe. On subscribe, the trigger
        /// is set, five frames pass, and then the first state exit completes the stream. Exits
        /// during those five frames are not listened for yet. With no animator it completes at
        /// once.
        /// </summary>
        public System.IObservable<Unit> StartSpecialAnimationObservable(RuneAnimationState runeAnimation)
        {
            if (_animator == null)
            {
                return Observable.ReturnUnit();
            }

            return Observable.ReturnUnit()
                .Do(x =>
                {
                    StartSpecialAnimation(runeAnimation);
                })
                .ContinueWith(Observable.TimerFrame(5))
                .ContinueWith(_animator.GetBehaviour<UniRx.Triggers.ObservableStateMachineTrigger>().OnStateExitAsObservable())
                .First()
                .AsUnitObservable();
        }

        public void StartSpecialAnimation(RuneAnimationState runeAnimation)
        {
            if (_animator == null)
            {
                return;
            }
            // The trigger name is the enum value's name plus "Trigger".
            _animator.SetTrigger(runeAnimation.ToString() + "Trigger");
        }

        /// <summary>
        /// Prefers the explicit scaled object, then the animator's object, then null.
        /// </summary>
        public GameObject GetScaledObject()
        {
            if (_scaledObject != null)
                return _scaledObject;
            else if (_animator != null)
                return _animator.gameObject;
            else
                return null;
        }

        /// <summary>
        /// _numericValueText must be assigned whenever _spriteRenderer is. Base colors are read
        /// from the components while either cached color still equals its initial Color.black.
        /// After the alpha change they no longer equal black, so later calls reuse the cache.
        /// </summary>
        public void Transparent()
        {
            if (_spriteRenderer != null)
            {
                if (_runeBaseColor == Color.black || _textBaseColor == Color.black)
                {
                    _runeBaseColor = _spriteRenderer.color;
                    _textBaseColor = _numericValueText.color;
                }

                _runeBaseColor.a = .5f;
                _textBaseColor.a = .5f;

                _spriteRenderer.color = _runeBaseColor;
                _numericValueText.color = _textBaseColor;
            }
        }

        /// <summary>
        /// Same caching as Transparent, but restores alpha to 1 on both the sprite and the text.
        /// </summary>
        public void Nontransparent()
        {
            if (_spriteRenderer != null)
            {
                if (_runeBaseColor == Color.black || _textBaseColor == Color.black)
                {
                    _runeBaseColor = _spriteRenderer.color;
                    _textBaseColor = _numericValueText.color;
                }

                _runeBaseColor.a = 1f;
                _textBaseColor.a = 1f;

                _spriteRenderer.color = _runeBaseColor;
                _numericValueText.color = _textBaseColor;
            }
        }
    }
}
