/*
 * Builds the campaign selection screen. Start sends campaign and balance data to static holders,
 * fills in hero name, level and bar, and binds live gold and gem counters. It then lays out one
 * menu item per campaign and reopens the campaign just fought in. OpenCampaign and CloseCampaign
 * swap the list for one spawned campaign prefab and back; _startedToOpenCampaign blocks another
 * open until the close path clears it.
 */
using Lean.Localization;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Cards.Metagame;
using Cards.Model;

namespace Cards.UI
{
    public class CampaignsUIController : MonoBehaviour
    {
        private const float CAMPAIGN_UI_OFFSET = 425f;

        [SerializeField] private CampaignsData campaignsData;
        [SerializeField] private BasicBalanceData basicBalanceData;

        [SerializeField] private GameObject campaignsPlaceholder;
        [SerializeField] private GameObject campaignMenuItemPrefab;
        [SerializeField] private GameObject openedCampaignPlaceholder;
        [SerializeField] private GameObject[] campaignsPrefabs;

        [SerializeField] private TextMeshProUGUI playerHeroName;
        [SerializeField] private TextMeshProUGUI playerHeroLevel;
        [SerializeField] private Image _levelBar;

        [SerializeField] private TextMeshProUGUI goldNum;
        [SerializeField] private TextMeshProUGUI gemsNum;

        private OneCampaignMenu[] campaignsMenus;

        /// <summary>
        /// Set by OpenCampaign and cleared only in CloseCampaign, so extra clicks while a campaign
        /// is open are ignored.
        /// </summary>
        private bool _startedToOpenCampaign;

        void Start()
        {
            CampaignController.campaignsData = campaignsData;

            basicBalanceData.ConvertScriptables(true);
            BalanceInfo.basicBalanceData = basicBalanceData;

            _startedToOpenCampaign = false;

            playerHeroName.gameObject.SetActive(false);
            playerHeroName.text = PlayerProfile.Instance.CurrentHero.Name;
            playerHeroName.gameObject.SetActive(true);
            // The stored level is zero-based, so level 0 shows LVL 1 and an empty bar.
            playerHeroLevel.text = string.Format(LeanLocalization.GetTranslationText("LVL {0}") ?? "LVL {0}",
                PlayerProfile.Instance.CurrentHero.level + 1);
            
            _levelBar.fillAmount = (float)PlayerProfile.Instance.CurrentHero.level / Hero.MAX_HERO_LEVEL;

            // AddTo(this) ends these subscriptions when this object is destroyed.
            PlayerProfile.Instance.Gold.SubscribeToText(goldNum).AddTo(this);
            PlayerProfile.Instance.Crystals.SubscribeToText(gemsNum).AddTo(this);

            GenerateCampaigns();

            // The flags are cleared before opening, so a later visit to this scene shows the list.
            if (BattleConfig.campaignBattle)
            {
                var campaignId = BattleConfig.campaignId;
                BattleConfig.campaignId = 0;
                BattleConfig.campaignBattle = false;
                OpenCampaign(campaignId);
            }
        }

        private void GenerateCampaigns()
        {
            campaignsMenus = new OneCampaignMenu[campaignsData.campaigns.Length];

            var placeholderRectTransform = campaignsPlaceholder.GetComponent<RectTransform>();
            // Height is count × 425 + 20; three campaigns give 1295.
            placeholderRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, campaignsData.campaigns.Length * CAMPAIGN_UI_OFFSET + 20);

            for (int i = 0; i < campaignsData.campaigns.Length; ++i)
            {
                var campaignGameObject = Instantiate(campaignMenuItemPrefab, campaignsPlaceholder.transform);
                var campaignMenu = campaignGameObject.GetComponent<OneCampaignMenu>();

                var rectTransform = campaignMenu.GetComponent<RectTransform>();
                // Items are centred down the list: i=0 sits at -212.5 and i=1 at -637.5.
                rectTransform.anchoredPosition = new Vector2(0, -CAMPAIGN_UI_OFFSET * (i + 0.5f));
                campaignMenu.Initialize(campaignsData.campaigns[i], OpenCampaign);

                campaignsMenus[i] = campaignMenu;
            }
            // The dialog condition is checked only when the click condition did not pass.
            var isClicked = TutorialLogic.CheckCondition(NodeType.Click);
            if (!isClicked)
            {
                TutorialLogic.CheckCondition(NodeType.Dialog);
            }
        }

        private bool OpenCampaign(int campaignId)
        {
            WindowsManager.Instance.HideWindow<TutorialHintPanel>();

            if (_startedToOpenCampaign)
            {
                // A repeated open still reports true.
                return true;
            }
            _startedToOpenCampaign = true;

            // The placeholder moves 100 on z during the swap and back afterwards, so its net
            // position does not change. Destroy is deferred, so the old children exist alongside
            // the new instance until the frame ends.
            openedCampaignPlaceholder.transform.position += new Vector3(0.0f, 0.0f, 100.0f);
            foreach (Transform child in openedCampaignPlaceholder.transform)
            {
                Destroy(child.gameObject);
            }
            // campaignsPrefabs needs one entry for every campaign id, in the same order.
            var CampaignGameObject = Instantiate(campaignsPrefabs[campaignId], openedCampaignPlaceholder.transform);
            var openedCampaign = CampaignGameObject.GetComponent<OpenedCampaign>();
            openedCampaign.Initialize(CloseCampaign);
            campaignsPlaceholder.SetActive(false);
            openedCampaignPlaceholder.transform.position -= new Vector3(0.0f, 0.0f, 100.0f);

            TutorialLogic.CheckCondition(NodeType.Click);

            return true;
        }

        private bool CloseCampaign()
        {
            campaignsPlaceholder.SetActive(true);
            openedCampaignPlaceholder.transform.position += new Vector3(0.0f, 0.0f, 100.0f);
            foreach (Transform child in openedCampaignPlaceholder.transform)
            {
                Destroy(child.gameObject);
            }
            openedCampaignPlaceholder.transform.position -= new Vector3(0.0f, 0.0f, 100.0f);

            // Each existing item runs Initialize again with the same data and the OpenCampaign
            // callback.
            for (int i = 0; i < campaignsMenus.Length; ++i)
            {
                campaignsMenus[i].Initialize(campaignsData.campaigns[i], OpenCampaign);
            }

            _startedToOpenCampaign = false;

            return true;
        }

        public void ReturnToMainMenu()
        {
            // Goes back through the screen fader to the Main scene.
            ScreenFader.Instance.LoadScene("Main");
        }
    }
}
