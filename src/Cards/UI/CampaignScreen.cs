namespace Cards.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// One page of OpenedCampaign's map: its root object, its progress bar and how many chapters it holds.
    /// </summary>
    [System.Serializable]
    public class CampaignScreen
    {
        public GameObject Self;
        public Image ProgressFiller;
        public int Chapters;
    }
}
