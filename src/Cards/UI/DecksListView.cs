/*
 * Binds the deck list view to CardCollection data by handing each row its collection through
 * DeckItem.SetData.
 */
using Cards.Model;
using UIWidgets;

namespace Cards.UI
{
	/// <summary>
	/// DecksListView.
	/// </summary>
	public class DecksListView : ListViewCustom<DeckItem, CardCollection>
	{
		protected override void SetData(DeckItem item, CardCollection data)
		{
			item.SetData(data);
		}
	}
}
