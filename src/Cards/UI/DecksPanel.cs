/*
 * Loads saved decks from decks.json under the persistent data path each time the panel is enabled
 * and shows them in the list view. Deleting a deck removes it from the in-memory list and from the
 * view, then rewrites the file with the remaining decks.
 */
using System.Collections.Generic;
using Cards.Model;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using Cards.Networking;
using Newtonsoft.Json.Linq;
using System.IO;

namespace Cards.UI
{
	public class DecksPanel : MonoBehaviour
	{
		[SerializeField] private Text _text;
		[SerializeField] private DecksListView _decksListView;

		private List<CardCollection> _collections;

		private void OnEnable()
		{
			transform.SetAsLastSibling();

			var path = Application.persistentDataPath + "/decks.json";

			// Without the file only the label changes, and the list keeps whatever it showed
			// before.
			if(!File.Exists(path)) {
				_text.text = "NO DECKS";
				return;
			}

			var json = File.ReadAllText(path);

			var decks = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonArray>(json);
			
			ShowDecks(decks);
		}

		private void ShowDecks(SimpleJson.JsonArray jsonArray)
		{
			_collections = new List<CardCollection>();

			for(int i = 0; i < jsonArray.Count; i++)
			{
				var t = jsonArray[i];
				// Each array element is turned back into JSON text and parsed by Unity's
				// JsonUtility into a CardCollection.
				CardCollection collection = JsonUtility.FromJson<CardCollection>(t.ToString());

				_collections.Add(collection);
			}

			_decksListView.DataSource = _collections.ToObservableList();
		}

		public void DeleteDeck(CardCollection collection)
		{
			// Nothing is written when the collection is not in the list.
			if(_collections.Remove(collection))
			{
				_decksListView.Remove(collection);

				var json = SimpleJson.SimpleJson.SerializeObject(_collections.ToArray());

				File.WriteAllText(Application.persistentDataPath + "/decks.json" ,json);

				Debug.Log("ALL COOL");
			}
			else 
			{
				Debug.Log("WTF");
			}
		}
	}
}
