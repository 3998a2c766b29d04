/*
 * A tutorial step that gives out a chest. It either appends a new battle chest to the player's
 * active chests or shows the open-chest panel with the gold, crystals and cards from
 * tutorialChestContentData.
 */
using System;
using UnityEngine;
using Assets.Scripts.AnimationEditor.Nodes;
using Cards;
using Cards.Model;
using Cards.Metagame;
using Cards.Metagame.Chests;

namespace TutorialEditor.Nodes
{
    [CreateAssetMenu(fileName = "ChestNode", menuName = "Tutorial/ChestNode")]
    public class ChestNode : Node
    {
        public TutorialChestContentData tutorialChestContentData;

        public override void ActivateStep()
        {
            base.ActivateStep();

            if (tutorialChestContentData.isGnerateBattleChest)
            {
                int length = PlayerProfile.Instance.profileData.activeChests.Length;
                // Array.Resize replaces the array with one that is one slot longer and keeps the
                // existing chests. The new last slot, at index length, gets the chest; for
                // example, 2 chests grow to 3 with the new one at index 2.
                Array.Resize(ref PlayerProfile.Instance.profileData.activeChests, length + 1);
                PlayerProfile.Instance.profileData.activeChests[length] = new Chest
                {
                    startOpeningTime = 0,
                    chestType = ChestType.Battle
                };
            }
            else
            {
                ChestContent content = new ChestContent
                {
                    gold = tutorialChestContentData.gold,
                    crystals = tutorialChestContentData.crystals,
                    cards = tutorialChestContentData.cards,
                    cardsLevels = tutorialChestContentData.cardsCount
                };

                WindowsManager.Instance.ShowWindow<Cards.UI.OpenChestPanel>(content);
            }
        }
    }
}
