/*
 * Tile list that fills each shop tile by passing it its chest record.
 */
using Cards.Model;
using UIWidgets;

namespace Cards.UI
{
    public class ShopTileView : TileView<ShopViewItem, ChestData>
    {
        protected override void SetData(ShopViewItem item, ChestData data)
        {
            item.SetData(data);
        }
    }
}
