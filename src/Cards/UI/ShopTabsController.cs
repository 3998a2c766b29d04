/*
 * Connects tab buttons to a window. Each tab's press callback turns its index into a ShopFilters
 * value and reports it, and UpdateTab re-sends the last filter.
 */
using System;
using UnityEngine;

namespace Cards.UI
{
    public class ShopTabsController : MonoBehaviour
    {
        [SerializeField] private Tab[] _tabs;
        
        private IShopTabChanged _window;
        private ShopFilters _filters;
        
        public void Initialization(IShopTabChanged window, int defaultActive)
        {
            _window = window;
            
            for (int i = 0; i < _tabs.Length; i++)
            {
                // Copies i so each callback keeps its own index rather than the loop's final
                // value.
                int tabNum = i;
                _tabs[i].TabPressCallback = new Func<int>(() => ChangeTab(tabNum));

                if (i == defaultActive)
                {
                    _tabs[i].Press();
                } 
            } 
        }

        public int ChangeTab(int index)
        {
            // The tab index is cast straight to ShopFilters, so tab order must follow the enum's
            // values.
            _filters = (ShopFilters) index;
            _window.OnTabChaged(_filters);

            return index;
        }

        public void UpdateTab()
        {
            if(_window !=null)
                _window.OnTabChaged(_filters);
        }
    }
}
