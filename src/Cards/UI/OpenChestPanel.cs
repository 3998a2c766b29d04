/*
 * Shows the contents of an opened chest as a row of card slots and credits those contents to the
 * player profile. OnUpdateInfo takes a ChestContent and an optional Chest. It adds gold, crystals
 * and cards to the profile through AddContentToProflie, places gold and crystals in random slots
 * among the cards, and after a delay builds a DOTween sequence that reveals the slots one by one.
 * SetActiveCard and CardWasOpened share _shownCount and _unopenedShownCount to decide when the OK
 * button appears, and a separate timer also shows the button after SHOW_BUTTON_TIME seconds.
 * OnHide cancels pending timers and runs upgrade and tutorial checks.
 */
using System.Collections.Generic;
using Cards.Metagame;
using Cards.Metagame.Chests;
using Cards.Model;
using Cards.Networking;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Cards.UI
{
  public class OpenChestPanel : UpdatableBaseWindow
  {
    private const float TWEEN_TIME = 0.5f;
    /// <summary>
    /// Both delays are whole seconds, passed as the seconds field of a TimeSpan.
    /// </summary>
    private const int CHEST_OPEN_ANIMATION_TIME = 1;
    private const int SHOW_BUTTON_TIME = 6;

    /// <summary>
    /// Horizontal slot spacing: slot i is sent to x = 180 * i.
    /// </summary>
    private readonly Vector2 POSITION = new Vector2(180f, 0);

    [SerializeField] private Transform[] _cardsTransforms;
    [SerializeField] private CardViewItem[] _cards;
    [SerializeField] private GameObject _okButton;
    [SerializeField] private RectTransform _startPosition;
    [SerializeField] private ChestSkinChooser _chestSkinChooser;
    [SerializeField] private Canvas _mainCanvas;
    [SerializeField] private Transform _cardsParent;

    /// <summary>
    /// _shownCount counts revealed slots and is also the index of the next slot to activate.
    /// _unopenedShownCount counts revealed slots not yet opened.
    /// </summary>
    private int _shownCount;
    private int _unopenedShownCount;
    private int _cardsToShow;
    /// <summary>
    /// Null until the first showing, then holds the row's original scale so repeated showings never
    /// compound the shrink.
    /// </summary>
    private Vector3? _cardsParentScale;

    private Sequence _sequence;
    private CompositeDisposable _compositeDisposable;

    protected override void OnShow()
    {
      base.OnShow();
      transform.SetAsLastSibling();
      _okButton.SetActive(false);
    }

    protected override void OnUpdateInfo(params object[] objs)
    {
      // Disposing the previous set cancels an OK-button timer still pending from an earlier
      // showing.
      if (_compositeDisposable != null)
      {
        _compositeDisposable.Dispose();
      }

      _compositeDisposable = new CompositeDisposable();

      // Called with no arguments, the panel only resets its subscriptions.
      if (objs.Length == 0)
      {
        return;
      }

      ChestContent chestContent = (ChestContent)objs[0];

      // No cards means nothing to animate, so gold and crystals are credited and only the OK button
      // is shown.
      if (chestContent.cards == null)
      {
        AddContentToProflie(chestContent);
        _okButton.SetActive(true);
        return;
      }

      // The profile is credited before the slots are filled, so the counts read back from the card
      // pool below come from the updated pool.
      var cards = AddContentToProflie(chestContent);

      PrepareCards();
      Chest chest = null;
      if (objs.Length > 1 && objs[1] != null)
      {
        chest = ((Chest) objs[1]);
      }
      else
      {
        // Without a chest argument, a default Battle chest picks the skin.
        chest = new Chest();
        chest.chestType = ChestType.Battle;
      }

      _chestSkinChooser.Initialize(chest.chestType, chest.settingsId);

      int goldCard = -1;
      int crystalCard = -1;

      // One slot per distinct card plus one each for gold and crystals; e.g. 3 cards with gold and
      // crystals give 5 slots.
      int cardsToInit = cards.Count;
      cardsToInit += chestContent.gold > 0 ? 1 : 0;
      cardsToInit += chestContent.crystals > 0 ? 1 : 0;

      if (chestContent.gold > 0)
      {
        goldCard = Random.Range(0, cardsToInit);
      }

      if (chestContent.crystals > 0)
      {
        // Redraws until the crystal slot differs from the gold slot. When both are positive there
        // are at least two slots, so the loop ends. When gold is 0, goldCard stays -1 and one draw
        // suffices.
        do
        {
          crystalCard = Random.Range(0, cardsToInit);
        } while (crystalCard == goldCard);
      }

      // Shrinks the row to fit more than five slots; e.g. 8 slots scale it by 5/8 = 0.625. The
      // scale starts from the row's original scale on every showing.
      if (_cardsParentScale == null)
      {
        _cardsParentScale = _cardsParent.localScale;
      }

      _cardsParent.localScale = _cardsParentScale.Value;
      _cardsToShow = cardsToInit;
      if (cardsToInit > 5)
      {
        _cardsParent.localScale *= 5f / cardsToInit;
      }

      // i walks the slots while j walks the card list, skipping the gold and crystal slots; e.g. 5
      // slots with gold at 1 and crystals at 3 put cards 0, 1, 2 into slots 0, 2, 4.
      int j = 0;
      for (int i = 0; i < cardsToInit; i++)
      {
        if (i == goldCard)
        {
          _cards[i].SetGoldAndCrystals(chestContent.gold, 0);
        }
        else if (i == crystalCard)
        {
          _cards[i].SetGoldAndCrystals(0, chestContent.crystals);
        }
        else
        {
          Card card = null;
          int unopenedCount = 0;

          if (j < cards.Count)
          {
            card = cards[j];
            // unopenedCount keeps the count that came from this chest, while the card's own
            // cardCount and level are replaced by the pool's values.
            unopenedCount = card.cardCount;
            //selecting accurate card count
            Card cc = CardCollection.GetCard(PlayerProfile.Instance.profileData.cardPool, card.id);
            card.cardCount = cc.cardCount;
            card.level = cc.level;
          }

          _cards[i].InitForChestContent(card, unopenedCount);

          j++;
        }
      }

      // After the opening delay the reveal sequence is built. Both counters restart at zero
      // because SetActiveCard indexes slots from zero.
      Observable.Timer(new System.TimeSpan(0, 0, CHEST_OPEN_ANIMATION_TIME)).Subscribe(_ =>
      {
        _sequence = DOTween.Sequence();

        _shownCount = 0;
        _unopenedShownCount = 0;

        for (int i = 0; i < cardsToInit; i++)
        {
          AddToSequence(i);
        }
      });

      // Fallback that shows OK after SHOW_BUTTON_TIME seconds even if not every card has been
      // opened.
      _compositeDisposable.Add(
        Observable.Timer(new System.TimeSpan(0, 0, SHOW_BUTTON_TIME)).Subscribe(_ => { _okButton.SetActive(true); }));
    }

    private void PrepareCards()
    {
      // Every slot starts hidden, at zero scale and at the start position, so the reveal grows
      // each slot from nothing. AddToSequence also reads these start positions.
      for (int i = 0; i < _cardsTransforms.Length; i++)
      {
        _cardsTransforms[i].gameObject.SetActive(false);
        _cardsTransforms[i].localScale = Vector3.zero;
        _cardsTransforms[i].localPosition = _startPosition.localPosition;
      }

      _shownCount = 0;
      _unopenedShownCount = 0;
      _sequence = null;
    }

    /// <summary>
    /// Gold and crystals are credited even when there are no cards. Each id is looked up as a unit
    /// first, then as a spell. Each distinct card is added to the pool and to every hero deck that
    /// already contains that id.
    /// </summary>
    private List<Card> AddContentToProflie(ChestContent chestContent)
    {
      PlayerProfile.Instance.AddGold(chestContent.gold);
      PlayerProfile.Instance.AddCrystals(chestContent.crystals);
      var cards = new List<Card>();
      if (chestContent.cards == null) return cards;
      for (int i = 0; i < chestContent.cards.Length; i++)
      {
        UnitInfo unitInfo = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, chestContent.cards[i]);
        SpellInfo spellInfo = BasicBalanceData.GetSpellById(BalanceInfo.basicBalanceData, chestContent.cards[i]);
        Card card = null;
        if (unitInfo != null)
        {
          card = new Card(unitInfo.unitName, unitInfo.id, unitInfo.race, unitInfo.rarity, 1,
            chestContent.cardsLevels[i], CardType.Unit);
        }
        else if (spellInfo != null)
        {
          card = new Card(spellInfo.spellName, spellInfo.id, spellInfo.race, spellInfo.rarity, 1,
            chestContent.cardsLevels[i], CardType.Spell);
        }

        // An id found in neither the units nor the spells leaves card null. It is logged and
        // skipped.
        if (card == null)
        {
          Debug.LogError("Adding null card with id: " + chestContent.cards[i]);
          continue;
        }

        // A repeated id is merged into the first entry, whose cardCount grows by that index's
        // cardsLevels value, so the list holds one entry per id.
        Card cardOpened = cards.Find(x => x.id == chestContent.cards[i]);
#pragma warning disable SA1129
        if (cardOpened != null)
        {
          cardOpened.cardCount += chestContent.cardsLevels[i];
        }
        else
        {
          cards.Add(card);
        }
#pragma warning restore SA1129
      }

      foreach (var card in cards)
      {
        CardCollection.AddCard(PlayerProfile.Instance.profileData.cardPool, card);

        for (int i = 0; i < PlayerProfile.Instance.profileData.heroes.Length; i++)
        {
          if (card != null && CardCollection.Contain(PlayerProfile.Instance.profileData.heroes[i].deck, card.id))
          {
            CardCollection.AddCard(PlayerProfile.Instance.profileData.heroes[i].deck, card);
          }
        }
      }

      return cards;
    }

    private void AddToSequence(int i)
    {
      _sequence.AppendCallback(SetActiveCard);
      // The callback activates the next slot, then Append scales it while the joined moves run at
      // the same time.
      _sequence.Append(_cardsTransforms[i].DOScale(new Vector3(1.5f, 1.5f, 1), TWEEN_TIME));
      _sequence.Join(_cardsTransforms[i].DOLocalMove(new Vector2(POSITION.x * i, POSITION.y), TWEEN_TIME)
        .SetEase(Ease.OutBack));

      if (i > 0)
      {
        for (int j = 0; j < i; j++)
        {
          // Earlier slots shift left by dx = 180*i - 360*j; for i = 3 that is 540, 180 and -180
          // for j = 0, 1, 2. The current x is read when the sequence is built, not when the step
          // plays.
          float dx = POSITION.x * i - POSITION.x * j * 2;
          _sequence.Join(_cardsTransforms[j].DOLocalMoveX(_cardsTransforms[j].localPosition.x - dx, TWEEN_TIME));
        }
      }
    }

    /// <summary>
    /// Runs inside the sequence, so _shownCount follows the order in which the cards appear.
    /// </summary>
    private void SetActiveCard()
    {
      // Works only because the callbacks run in the order slots were appended, 0 to n-1.
      _cardsTransforms[_shownCount].gameObject.SetActive(true);
      _shownCount++;
      _unopenedShownCount++;
    }

    /// <summary>
    /// Called once per opened card; OK is shown when every card has appeared and has been opened.
    /// </summary>
    public void CardWasOpened()
    {
      _unopenedShownCount--;
      if (_unopenedShownCount == 0 && _shownCount >= _cardsToShow)
      {
        // Resetting _shownCount makes later calls fail the second check, so OK is activated here
        // once per showing.
        _shownCount = 0;
        _okButton.SetActive(true);
      }
    }

    protected override void OnHide()
    {
      // OnUpdateInfo must have run first, since it creates the disposable.
      _compositeDisposable.Dispose();
      base.OnHide();
      if (_mainCanvas != null)
      {
        // If the main canvas carries a MainMenuCanvasFiller, it is asked to recheck cards for
        // upgrades.
        var panel = _mainCanvas.GetComponent<MainMenuCanvasFiller>();
        if (panel != null)
        {
          panel.CheckUpgradeCards();
        }
      }

      TutorialLogic.CheckCondition(NodeType.Click);
      TutorialLogic.CheckCondition(NodeType.Dialog);
    }

    public void UpdateCardInfo(Card card)
    {
      for (int i = 0; i < _cards.Length; i++)
      {
        // Every slot whose Id matches is refreshed, not just the first one.
        if (_cards[i].Id == card.id)
        {
          _cards[i].SetData(card);
        }
      }
    }
  }
}
