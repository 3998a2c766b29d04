/*
 * Shows a reconnect message and closes itself when the given reconnect stream emits or fails. Its
 * close button runs a stored callback first and then hides the panel.
 */
using Cards.Networking;
using System;
using TMPro;
using UniRx;
using UnityEngine;

namespace Cards.UI
{
    public class ReconnectPanel : UpdatableBaseWindow
	{
        [SerializeField] private TextMeshProUGUI _messageText;

        private Action _callbackClose;

        public IObservable<GameRequestResponse> ShowWithCallback(string text, IObservable<GameRequestResponse> reconnectObs, Action callbackClose)
        {
            gameObject.SetActive(true);
            _messageText.text = text;

            _callbackClose = callbackClose;

            // The returned stream closes the panel only once the caller subscribes. Completion
            // without a value leaves the panel open.
            return reconnectObs.Do(_ =>
            {
                Close();
            }).DoOnError(_ =>
            {
                Close();
            });
        }

        private void OnEnable()
        {
            transform.SetAsLastSibling();
        }

		public void Close()
		{
			gameObject.SetActive(false);
		}

		public void OnCloseClick()
		{
			if(_callbackClose != null)
			{
				_callbackClose();
			}

			Close();
		}

		protected override void OnUpdateInfo(params object[] objs)
		{
			if(objs.Length < 1)
			{
				return;
			}

			_messageText.text = objs[0].ToString();
		}
	}
}
