using Cards.UI;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Closed and opened sprites for one combination of chest type and card rarity.
/// </summary>
[System.Serializable]
public class ChestSprites
{
	public Cards.Metagame.Chests.ChestType chestType;
	public Cards.Model.CardRarity rarity;

	public Sprite Closed;
	public Sprite Opened;
}

[System.Serializable]
public class SpecialOfferSprites
{
	public string offerName;
	public int chestId;
	public Sprite smallSprite;
	public Sprite bigSprite;
	public Sprite shopPreviewSprite;
}
