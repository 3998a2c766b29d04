/*
 * Asset created from the editor that stores a single spreadsheet address string.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CampaignGoogleSpreadsheetAccess", menuName = "Google/CampaignSpreadsheetAccess")]
public class CampaignGoogleSpreadsheet : ScriptableObject 
{
    public string googleSpreadsheetUrl;
}
