/*
 * Fills each tile of a UIWidgets tile view with its card, then passes the current hero's race from
 * the player profile to the item.
 */
using Cards.Metagame;
using Cards.Model;
using UIWidgets;
using UnityEngine;

namespace Cards.UI
{
	public class CardsTileView : TileView<CardViewItem, Card>
	{
        protected override void SetData(CardViewItem item, Card data)
        {
            item.SetData(data);

            item.SetNotSuitsForHeroText(PlayerProfile.Instance.CurrentHero.race);
        }
    }
}
