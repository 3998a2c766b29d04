// Stand-in for UIWidgets' list views (UIWidgets): ListViewItem, ListViewCustom and TileView. A view holds
// its DataSource, keeps one item component per data item (made from DefaultItem, or a new object carrying
// the component when there is none) and has the subclass set each item's data.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UIWidgets
{
    public class ListViewItem : UIBehaviour
    {
        /// <summary>The position of the item's data in the view's DataSource.</summary>
        public int Index = -1;
    }

    public class ListViewCustom<TComponent, TItem> : MonoBehaviour where TComponent : ListViewItem
    {
        /// <summary>Template for the items; left null, each item is a new object with the component.</summary>
        public TComponent DefaultItem;

        /// <summary>Parent of the items; the view itself when null.</summary>
        public Transform Container;

        private ObservableList<TItem> _dataSource;
        private readonly List<TComponent> _components = new List<TComponent>();

        public ObservableList<TItem> DataSource
        {
            get
            {
                if (_dataSource == null)
                {
                    DataSource = new ObservableList<TItem>();
                }
                return _dataSource;
            }
            set
            {
                if (_dataSource != null)
                {
                    _dataSource.OnChange -= UpdateItems;
                }
                _dataSource = value ?? new ObservableList<TItem>();
                _dataSource.OnChange += UpdateItems;
                UpdateItems();
            }
        }

        /// <summary>Removes the item from DataSource and returns its former index, or -1.</summary>
        public int Remove(TItem item)
        {
            int index = DataSource.IndexOf(item);
            if (index >= 0)
            {
                DataSource.RemoveAt(index);
            }
            return index;
        }

        /// <summary>Shows one item component per data item, in order, and sets each one's data.</summary>
        public virtual void UpdateItems()
        {
            var items = DataSource;
            _components.RemoveAll(c => c == null);
            while (_components.Count < items.Count)
            {
                _components.Add(CreateComponent());
            }
            for (int i = 0; i < _components.Count; i++)
            {
                var component = _components[i];
                if (i < items.Count)
                {
                    component.gameObject.SetActive(true);
                    component.Index = i;
                    SetData(component, items[i]);
                }
                else
                {
                    component.gameObject.SetActive(false);
                }
            }
        }

        protected virtual void SetData(TComponent item, TItem data)
        {
        }

        private TComponent CreateComponent()
        {
            var parent = Container != null ? Container : transform;
            if (DefaultItem != null)
            {
                DefaultItem.gameObject.SetActive(false);
                return Instantiate(DefaultItem, parent);
            }
            var item = new GameObject(typeof(TComponent).Name);
            item.transform.SetParent(parent, false);
            return item.AddComponent<TComponent>();
        }
    }

    public class TileView<TComponent, TItem> : ListViewCustom<TComponent, TItem> where TComponent : ListViewItem
    {
    }
}
