/*
 * Shows a countdown from 5 on a TextMeshPro label, shifting from yellow toward red, and hides its
 * own object after five seconds. StartTimer subscribes a one-second interval and then activates
 * the object; TakeUntilDisable stops the ticks once it is deactivated.
 */
using UnityEngine;
using TMPro;
using UniRx;
using System;

namespace Cards.Visualization
{
    public class FiveSecTimer : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _text;

        private CompositeDisposable _compositeDisposable = new CompositeDisposable();

        private void OnValidate()
        {
            _text = GetComponent<TMP_Text>();
        }

        public void StartTimer()
        {
            _text.text = "5";
            _text.color = new Color(1, 1, 0);
            Observable.Interval(TimeSpan.FromSeconds(1))
                .TakeUntilDisable(this)
                .Subscribe(x =>
                {
                    // Interval counts from 0, so after the increment x is the number of seconds
                    // elapsed: x=1 shows "4" with green 0.6, x=4 shows "1" with green 0, and x=5
                    // hides the object.
                    ++x;

                    if (x == 5)
                        gameObject.SetActive(false);
                    else
                    {
                        _text.color = new Color(1, (4 - x) / (float)5, 0);
                        _text.text = (5 - x).ToString();
                    }
                })
                .AddTo(_compositeDisposable);

            gameObject.SetActive(true);
        }
    }
}
