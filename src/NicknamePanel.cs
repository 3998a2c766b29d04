/*
 * Lets the player set a nickname. A submitted name is checked locally, sent to the server, and on
 * success copied to the profile, the label and every hero, after which the window hides.
 * Subscriptions live from OnShow to OnHide, and OnHide also runs the tutorial click check.
 */
using Cards.Metagame;
using Cards.Model;
using Cards.Networking;
using TMPro;
using UnityEngine;
using UniRx;
using SimpleJson;
using Cards.UI;

public class NicknamePanel : BaseWindow
{
    [SerializeField] private TMP_Text _nickNameUI;
	private CompositeDisposable _compositeDisposable;

	protected override void OnShow()
	{
		base.OnShow();

		_compositeDisposable = new CompositeDisposable();
	}

	public void OnEndEdit(string value)
	{
		// Names of three characters or fewer are rejected, so "abc" fails and "abcd" is sent.
		if(string.IsNullOrEmpty(value) || value.Length <= 3)
		{
			WindowsManager.Instance.ShowWindow<Alert>("Wrong name");
			return;
		}

		_compositeDisposable.Add(NetworkManager.Instance.SetNewName(value).Subscribe(x =>
		{
			// Any other response code does nothing and leaves the window open.
			if(x.code == 200)
			{
				var obj = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(x.response);

				if(obj.ContainsKey("name"))
				{
                    PlayerProfile.Instance.profileData.name = obj["name"].ToString();

					if(_nickNameUI != null)
					{
						_nickNameUI.gameObject.SetActive(false);	
						_nickNameUI.text = PlayerProfile.Instance.profileData.name;
						_nickNameUI.gameObject.SetActive(true);
					}
					

					for(int i = 0; i < PlayerProfile.Instance.profileData.heroes.Length; i++)
					{
                        PlayerProfile.Instance.profileData.heroes[i].name = PlayerProfile.Instance.profileData.name;
					}
				}
				else
				{
					WindowsManager.Instance.ShowWindow<Alert>("Wrong name");
					return;
				}

				Hide();
			}
		}));
	}

	protected override void OnHide()
	{
		base.OnHide();

        TutorialLogic.CheckCondition(NodeType.Click);

		if(_compositeDisposable != null)
		{
			_compositeDisposable.Dispose();
		}
	}
}
