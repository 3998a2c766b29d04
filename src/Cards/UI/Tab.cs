/*
 * Handles a tab button among its sibling tabs. Pressing an inactive tab colours it white and all
 * the others gray, then runs the press callback. During early tutorial steps, it also reports a
 * click to the tutorial.
 */
using Cards.Metagame;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Cards.UI
{
	public class Tab : MonoBehaviour, IPointerDownHandler
	{
		public Func<int> TabPressCallback
		{
			set { _tabPressCallback = value; }
		}

		[SerializeField]
		private List<Tab> _other = new List<Tab>();
		[SerializeField]
		private Image _selfImage;

		private bool _isActive;
		private Func<int> _tabPressCallback;

		private Color _activeColor = Color.white;
		private Color _inactiveColor = Color.gray;

		private void OnValidate()
		{ 
			// Editor only: collects every Tab under the same parent, nested ones included, whose
			// object name differs from this one's. Tabs that share this tab's name are excluded
			// like this tab itself.
			_selfImage = GetComponent<Image>();

			_other.Clear();
			Tab[] allTabs = transform.parent.GetComponentsInChildren<Tab>();
			foreach (Tab tab in allTabs)
			{
				Transform tt = tab.transform;
				if(tt.name != transform.name)
					_other.Add(tab);
				
			}
		}

		public void Press()
		{
			
			SetActive(true);
			foreach (Tab tab in _other)
			{
				tab.SetActive(false);
			}
			if (_tabPressCallback != null)
			{
				_tabPressCallback.Invoke();
				// The tutorial click condition is checked only when a callback is set and the
				// tutorial step is below 45.
				if (PlayerProfile.Instance.profileData.currentTutorialStep < 45)				
					TutorialLogic.CheckCondition(NodeType.Click);
			}
		}

		public void SetActive(bool isActive)
		{
			_isActive = isActive;
			_selfImage.color = _isActive ? _activeColor : _inactiveColor;
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			// Pressing the tab that is already active does nothing.
			if (!_isActive)
			{
				WindowsManager.Instance.HideWindow<TutorialHintPanel>();
				Press();
			}
		}
	}
}
