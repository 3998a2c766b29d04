/*
 * Runs the shop window. On show it loads the chest lists for the player's league, reveals only the
 * big special-offer cards whose id matches a special chest, and lets the tab controller pick the
 * first tab. A tab change, from the controller or from OnUpdate, swaps the tile view's data source
 * to that filter's list and passes the tab index to the initializer. Closing loads the scene the
 * initializer reports, or Main during the tutorial.
 */
using System.Collections.Generic;
using Cards.Metagame;
using Cards.Metagame.Chests;
using Cards.Model;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.UI
{
    /// <summary>
    /// The tab controller calls this to report the chosen filter.
    /// </summary>
    public interface IShopTabChanged
    {
        void OnTabChaged(ShopFilters filter);
    }
    
    public class ShopPanel : BaseWindow, IShopTabChanged
    {
        [SerializeField] private GameObject _firstPurchaseLabel;
        [SerializeField] private ShopTileView _shopTileView;
        [SerializeField] private BigSpecialOffer[] _speccialOferrs;
        [SerializeField] private ShopTabsController _tabsController;
        [SerializeField] private Button _closeButton;
        
        private List<ChestData> _donateChests;
        private List<ChestData> _simplyGold;
        private List<ChestData> _simplyCrystals;
        private List<ChestData> _specialChests;

        private ShopOrCollectionInitializer _initializer;
        private ShopFilters _currentTab = ShopFilters.Chests;

        /// <summary>
        /// Re-applies the current tab, which rebuilds the tile data so refreshed profile data shows
        /// up.
        /// </summary>
        protected override void OnUpdate()
        {
            _firstPurchaseLabel.SetActive(PlayerProfile.Instance.profileData.firstCrystalsPurchaseBought == false);
            OnTabChaged(_currentTab);
        }

        protected override void OnShow(int index, ShopOrCollectionInitializer initializer)
        {
            base.OnShow(index, initializer);

            _initializer = initializer;
            _closeButton.onClick.AddListener(Close);

            // Moves the window to the front unless the tutorial is still before step 40.
            if (!TutorialLogic.IsTutorial || PlayerProfile.Instance.profileData.currentTutorialStep >= 40)
            {
                transform.SetAsLastSibling();
            }

            _firstPurchaseLabel.SetActive(PlayerProfile.Instance.profileData.firstCrystalsPurchaseBought == false);

            // The chests tab holds only the single donate chest for the league.
            _donateChests = new List<ChestData>()
            {
                BalanceInfo.chestsBalanceData.GetChestData(ChestType.Donate, PlayerProfile.Instance.League)
            };

            _simplyGold = BalanceInfo.chestsBalanceData.GetChestDataAll(ChestType.SimplyGold,
                PlayerProfile.Instance.League);
            _simplyCrystals = BalanceInfo.chestsBalanceData.GetChestDataAll(ChestType.SimplyCrystals,
                PlayerProfile.Instance.League);
            _specialChests = BalanceInfo.chestsBalanceData.GetChestDataAll(ChestType.SpecialOffer,
                PlayerProfile.Instance.League);
        
            // Each card starts hidden and is shown only when a special chest's iapId equals its
            // SpecialOfferId; the first match wins.
            for (var i = 0; i < _speccialOferrs.Length; i++)
            {
                _speccialOferrs[i].gameObject.SetActive(false);
                
                for (var j = 0; j < _specialChests.Count; j++)
                {
                    if (_speccialOferrs[i].SpecialOfferId == _specialChests[j].iapId)
                    {
                        _speccialOferrs[i].gameObject.SetActive(true);
                        
                        _speccialOferrs[i].SetData(_specialChests[j]);
                
                        break;
                    }
                }
            }
            
            // Runs after the lists are filled, because OnTabChaged reads them.
            _tabsController.Initialization(this, index);
            TutorialLogic.CheckCondition(NodeType.Click);
        }
        
        public void Close()
        {
            // During the tutorial the shop always returns to Main.
            if (TutorialLogic.IsTutorial)
            {
                _initializer.GetPrevScene();
                ScreenFader.Instance.LoadScene("Main");
            }
            else
            {
                ScreenFader.Instance.LoadScene(_initializer.GetPrevScene());
            }
        }

        public void OnTabChaged(ShopFilters filter)
        {
            // The initializer is null before the first OnShow, so a tab change then only updates
            // the view.
            if (_initializer != null)
            {
                _initializer.ChangeTab((int) filter);
            }

            _currentTab = filter;
            
            // If the list for a filter is still null, the previous data source stays in place.
            switch (filter)
            {
                case ShopFilters.Chests:
                    if (_donateChests != null)
                    {
                        _shopTileView.DataSource = _donateChests.ToObservableList();
                    }
                    break;
                case ShopFilters.Gold:
                    if (_simplyGold != null)
                    {
                        _shopTileView.DataSource = _simplyGold.ToObservableList();
                    }
                    
                    break;
                case ShopFilters.Crystals:
                    if (_simplyCrystals != null)
                    {
                        _shopTileView.DataSource = _simplyCrystals.ToObservableList();
                    }
                    
                    break;
                case ShopFilters.Offers:
                    if (_specialChests != null)
                    {
                        _shopTileView.DataSource = _specialChests.ToObservableList();
                    }
                    
                    break;
             }
        }
    }
}
