/*
 * Starts an analytics session and logs the Main screen when the component starts.
 */
using UnityEngine;

public class GoogleAnalyticsDummy : MonoBehaviour
{
	void Start ()
	{
		GoogleAnalyticsV3.getInstance().StartSession();
		GoogleAnalyticsV3.getInstance().LogScreen("Main");
	}
}
