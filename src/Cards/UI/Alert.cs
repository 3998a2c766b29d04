/*
 * Shows a modal message with one button whose click hides the window and then runs a stored
 * callback. Text goes through Lean Localization and falls back to the given key when no
 * translation is returned. Once SetBeforeLeave has been called, the static flag makes every later
 * ShowWithCallback, on any Alert instance, display the stored message instead of its own text.
 */
using UnityEngine;
using TMPro;
using System;
using Cards.Networking;
using Lean.Localization;
using Cards.UI;

namespace Cards.UI
{
	public class Alert : UpdatableBaseWindow
	{
		[SerializeField] private TextMeshProUGUI _messageText;
		[SerializeField] private TextMeshProUGUI _buttonText;
		
		private static bool _beforeLeave;
		private static string _beforeLeaveMessage = string.Empty;
		private Action okCallback;

		public void ShowWithCallback(string text, Action callbackOk, string buttonText = "OK")
		{
			try
			{
				gameObject.SetActive(true);
				_buttonText.text = LeanLocalization.GetTranslationText(buttonText) ?? buttonText;

				if(!_beforeLeave)
				{
					_messageText.text = LeanLocalization.GetTranslationText(text) ?? text;
					okCallback = callbackOk;
				}
				else
				{
					_messageText.text = LeanLocalization.GetTranslationText(_beforeLeaveMessage) ?? _beforeLeaveMessage;
					okCallback = callbackOk;
				}
			}
			catch(Exception e)
			{
				// Failures are logged at level 2 and mailed as a short log; by then the window may
				// already be active.
				DebugLogger.Log($"Exception: {e.Message}{e.Source}{e.StackTrace}", 2);
				NetworkManager.Instance.SendDebugMailMessage(DebugLogger.GetShortLog(e.Message));
			}
		}

		void OnEnable()
		{
			transform.SetAsLastSibling();
		}

		public void Close()
		{
			gameObject.SetActive(false);
		}

		public void OnClick()
		{
			// Hiding first means a callback that shows an alert again leaves it visible.
			Close();

            if(okCallback != null)
            {
                okCallback();
            }
		}

		protected override void OnUpdateInfo(params object[] objs)
		{
			_buttonText.text = LeanLocalization.GetTranslationText("OK") ?? "OK";

			if (objs.Length < 1)
				return;

			// The message is shown as given, without localization.
			_messageText.text = objs[0].ToString();
		}

		public static void SetBeforeLeave(string beforeLeaveMessage)
		{
			_beforeLeave = true;
			_beforeLeaveMessage = beforeLeaveMessage;
		}
	}
}
