/*
 * Drives the chest slots on screen from the player profile. Start publishes this component as the
 * static Instance, refreshes the winner chest timer when one is assigned, and then initializes the
 * battle chest controllers. Only Battle and BattleSuper chests from the profile's active chests
 * are shown, matched to controllers by position. Other code reaches the panel through Instance to
 * refresh slots, free one by id, or ask whether another battle chest is already opening.
 */
using System.Collections.Generic;
using System.Linq;
using Cards.Metagame;
using Cards.Metagame.Chests;
using Cards.UI;
using UnityEngine;
using Lean.Localization;

public class ChestsPanel : MonoBehaviour
{
    [SerializeField] private WinnerChestController _winnerChestController;
    [SerializeField] private BattleChestController[] _battleChestControllers;

    /// <summary>
    /// Stays null until Start runs; the last panel to start replaces it.
    /// </summary>
    private static ChestsPanel _instance;
    public static ChestsPanel Instance { get { return _instance; } }
    
    private void Start()
    {
        _instance = this;

        if (_winnerChestController != null)
        {
            _winnerChestController.UpdateChestTimer();
        }

        RefreshOpenChestButtons();
    }

    void InitializeAllChests(List<Chest> chests)
    {
        for (int i = 0; i < _battleChestControllers.Length; i++)
        {
            // Controllers beyond the chest count receive null, meaning an empty slot.
            Chest chestToInitialize = i < chests.Count ? chests[i] : null;
            
            // The second argument is true for slots below the profile's chestsSlotsCount, so with
            // 2 slots and 4 controllers, controllers 2 and 3 get false. The third argument is true
            // when any other listed chest has a positive startOpeningTime.
            _battleChestControllers[i].Initialize(chestToInitialize, 
                i < PlayerProfile.Instance.profileData.chestsSlotsCount, 
                chests.Any(otherChest => chestToInitialize != otherChest && otherChest.startOpeningTime > 0));
        }
    }

    public void RefreshOpenChestButtons()
    {
        List<Chest> chests = PlayerProfile.Instance.profileData.activeChests.ToList();

        chests.RemoveAll(chest => chest.chestType != ChestType.Battle && chest.chestType != ChestType.BattleSuper);

        InitializeAllChests(chests);
        
    }
    
    public bool CheckOtherChests(Chest thisChest, bool showMessage = false)
    {
        // Counts any active battle chest with a positive startOpeningTime other than thisChest,
        // compared by chestId; when thisChest is null, every such chest counts.
        bool otherChestIsOpened = PlayerProfile.Instance.profileData.activeChests.Any(ch => (thisChest == null || ch.chestId != thisChest.chestId) && 
            (ch.chestType == ChestType.Battle || ch.chestType == ChestType.BattleSuper) && ch.startOpeningTime > 0);
        
        if (otherChestIsOpened && showMessage)
        {
            WindowsManager.Instance.ShowWindow<Alert>(LeanLocalization.GetTranslationText("OtherChest") ?? "OtherChest", null);
        }

        return otherChestIsOpened;
    }

    public void SetFreeBattleController(int chestId)
    {
        BattleChestController battleChestController = new BattleChestController();

        // Picks the first controller whose Id equals chestId.
        for (int i = 0; i < _battleChestControllers.Length; i++)
        {
            if (_battleChestControllers[i].Id != chestId)
                continue;

            battleChestController = _battleChestControllers[i];
            break;
        }

        if (battleChestController != null)
            battleChestController.SetFree();
    }

    public void UpdateWinnerChest()
    {
        _winnerChestController.UpdateChestTimer();
    }

    public void UpdateChests()
    {
        for (int i = 0; i < _battleChestControllers.Length; i++)
        {
            _battleChestControllers[i].UpdateChestState();
        }
    }
}
