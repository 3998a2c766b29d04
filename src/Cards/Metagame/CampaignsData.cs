/*
 * Asset holding the campaign array that CampaignController indexes by position.
 */
using System;
using UnityEngine;

namespace Cards.Metagame
{
    [Serializable]
    [CreateAssetMenu(fileName = "CampaignsData", menuName = "CardsGameModel/CampaignsData")]
    public class CampaignsData : ScriptableObject
    {
        public Campaign[] campaigns;
    }
}
