/*
 * Keeps a bit mask of active filter tabs and sends it to the window given to Initialization. Each
 * tab index toggles bit 2^index and swaps that tab's sprite. The Units bit follows Melee, Ranged
 * and Building: it is added when any of them is on, and removed when a toggle-off leaves none of
 * them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Cards.UI
{
    public class TabsController : MonoBehaviour
    {
        [SerializeField] private Image[] _tabs;
        [SerializeField] private Sprite _activeTab;
        [SerializeField] private Sprite _notActiveTab;
        [SerializeField] private Image _mainTabIcon;


        private ITabChanged _window;
        private Filters _filters;


        /// <summary>
        /// Must run before any ChangeTab, which calls _window without a null check.
        /// </summary>
        public void Initialization(ITabChanged window, int defaultActive = 0)
        {
            _window = window;

            // Toggles bit 2^11 = 2048 and indexes _tabs[11], so the array needs at least twelve
            // images.
            ChangeTab(11);
        }

        public void ChangeTab(int index)
        {
            // Index 3 gives Pow(2, 3) = 8.
            Filters filter = (Filters)(Mathf.Pow(2, index));


            // A bit that is already set is cleared, so a second click on a tab turns it off.
            if (((_filters) & filter) > 0)
            {
                _filters = (_filters) & (~filter);


                if ((_filters & Filters.Units) != 0)
                {
                    if ((_filters & Filters.Melee) == 0 && (_filters & Filters.Ranged) == 0 && (_filters & Filters.Building) == 0)
                    {
                        _filters = (_filters) & (~Filters.Units);
                    }
                }

                _tabs[index].sprite = _notActiveTab;
            }
            else
            {
                _filters |= filter;

                if ((_filters & Filters.Units) == 0)
                {
                    if ((_filters & Filters.Melee) != 0 || (_filters & Filters.Ranged) != 0 || (_filters & Filters.Building) != 0)
                    {
                        _filters |= Filters.Units;
                    }
                }

                _tabs[index].sprite = _activeTab;
            }

            _window.OnTabChaged(_filters);
        }

        public void UpdateTab(int currentHeroRace = 0)
        {
            if (_window != null)
            {
                _window.OnTabChaged(_filters);
            }

            _mainTabIcon.sprite = SpritesConfig.Instance.GetRaceCoatOfArms(currentHeroRace);
        }
    }
}
