/*
 * Static settings for the current battle, the server choice and the build version. BattleConfig
 * holds the mode of the next battle, and GeneralGonfig holds network constants and the selected
 * server. HmacKeys chooses one of its four keys from GeneralGonfig.CurrentServer, so switching
 * servers with SetProxyServer or ResetProxyAndHttp also changes the key that
 * BuildVersionsConfig.GetHmacKey returns. BuildVersionsConfig is a scene component that exposes
 * itself through Instance once Awake has run.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace Cards
{
	public static class BattleConfig
	{
		public static bool ladderFight;
		public static string specialBattle = string.Empty;
		public static bool hotSeatMode;
		public static bool tutroialBattle;
		public static bool campaignBattle;
		public static int campaignId;
		public static int chapterId;
		public static string battleErrorMessage = string.Empty;

		/// <summary>
		/// Overwrites every battle field in one call, so any argument left out falls back to its
		/// default rather than keeping the earlier value. battleErrorMessage is not touched here.
		/// </summary>
		public static void ChooseConfig(bool ladderFightNew, string specialBattleNew = "", bool hotSeatModeNew = false, bool campaignBattleNew = false, bool tutroialBattleNew = false, int campaignIdNew = 0, int chapterIdNew = 0)
		{
			ladderFight = ladderFightNew;
			specialBattle = specialBattleNew;
			hotSeatMode = hotSeatModeNew;
			campaignBattle = campaignBattleNew;
			campaignId = campaignIdNew;
			chapterId = chapterIdNew;
			tutroialBattle = tutroialBattleNew;
		}
	}

	[System.Serializable]
	public class AndroidConfig
	{
		public string version;
		public int versionCode;
		public HmacKeys hmac;
	}

	[System.Serializable]
	public class IosConfig
	{
		public string version;
		public string buildNumber;
		public HmacKeys hmac;
	}

	[System.Serializable]
	public class HmacKeys
	{
		public string Dev;
		public string QA;
		public string Local;
		public string Prod;

		/// <summary>
		/// Each proxy server shares the key of its direct counterpart, and Local has its own key.
		/// Any server value not listed gives the literal "default".
		/// </summary>
		public string GetKey()
		{
			switch (GeneralGonfig.CurrentServer)
			{
				case Servers.Dev:
				case Servers.ProxyDev:
					return Dev;
				case Servers.Local:
					return Local;
				case Servers.QA:
				case Servers.ProxyQA:
					return QA;
				case Servers.Prod:
				case Servers.ProxyProd:
					return Prod;
				default:
					return "default";
			}
		}
	}

	public class BuildVersionsConfig : MonoBehaviour
	{
		/// <summary>
		/// Stays null until Awake runs, so reading Instance before then returns null.
		/// </summary>
		private static BuildVersionsConfig _instance = null;
		public AndroidConfig android;
		public IosConfig iOS;

		/// <summary>
		/// Matches single digits only, one per part: "1.2.3" matches, while "1.10.0" does not.
		/// </summary>
		private Regex versionRegex = new Regex(@"\d\.\d\.\d");

		public static BuildVersionsConfig Instance
		{
			get { return _instance; }
		}

		private void Awake()
		{
			_instance = this;
			DontDestroyOnLoad(this);
		}

		/// <summary>
		/// Reads only the android block. It falls back to "default" when that block has no hmac
		/// object.
		/// </summary>
		public string GetHmacKey()
		{
			HmacKeys hmac = null;
			hmac = android.hmac;
			return hmac != null ? hmac.GetKey() : "default";
		}

		public string GetVersion()
		{
			var matchVersion = Application.version;

			var m = versionRegex.Match(matchVersion);

			// Requiring the match to span the whole string rejects values with extra text, such as
			// "1.2.3b", so those fall back to the configured android.version.
			if (m.Success && m.Value.Length == matchVersion.Length)
			{
				return matchVersion;
			}

			return android.version;
		}

		public string GetPlatformVersion()
		{
			return "android;" + GetVersion();
		}
	}

	public static class GeneralGonfig
	{
		public static bool playerProfileLoaded = false;

		public const bool IsOfflineModeEnabled = false;
		public const bool isOfflineBattleModeEnabled = false;

		public static bool UseHttp = false;
		public static bool AsProd = false;
		public static bool openFightPanelOnLobby = false;

		public const float RECONNECT_TIMEOUT = 30f;
		public const float REQUESTS_TIMEOUT = 15f;
		public const float LONG_REQUESTS_TIMEOUT = 25f;
		public const float PLAYER_COMMANDS_TIME = 30f;

		public const int VALIDATED_TURNS_COUNT = 1;
		
		public static Servers CurrentServer = Servers.ProxyQA;

		/// <summary>
		/// True for tutorial battles or any named special battle, independent of the constant with
		/// the same name in lower camel case.
		/// </summary>
		public static bool IsOfflineBattleModeEnabled
		{
			get { return BattleConfig.tutroialBattle || !string.IsNullOrEmpty(BattleConfig.specialBattle); }
		}

		/// <summary>
		/// Local counts as a proxy server here, so SetProxyServer never remaps it and
		/// ResetProxyAndHttp leaves it unchanged.
		/// </summary>
		public static bool IsServerProxy
		{
			get
			{
				return CurrentServer == Servers.ProxyQA ||
				CurrentServer == Servers.ProxyDev ||
				CurrentServer == Servers.ProxyProd ||
				CurrentServer == Servers.Local;
			}
		}

		/// <summary>
		/// Works as a toggle. A direct server with UseHttp set moves to its proxy counterpart and
		/// clears UseHttp. Any other state only sets UseHttp, so a direct server with UseHttp off
		/// needs two calls to reach the proxy.
		/// </summary>
		public static void SetProxyServer()
		{
			if (!IsServerProxy && UseHttp)
			{
				UseHttp = false;
				switch (CurrentServer)
				{
					case Servers.Dev: CurrentServer = Servers.ProxyDev; break;
					case Servers.QA: CurrentServer = Servers.ProxyQA; break;
					case Servers.Prod: CurrentServer = Servers.ProxyProd; break;
				}
			}
			else
				UseHttp = true;
		}

		public static void ResetProxyAndHttp()
		{
			if (IsServerProxy)
			{
				switch (CurrentServer)
				{
					case Servers.ProxyDev: CurrentServer = Servers.Dev; break;
					case Servers.ProxyQA: CurrentServer = Servers.QA; break;
					case Servers.ProxyProd: CurrentServer = Servers.Prod; break;
				}
			}
			UseHttp = false;
		}

		public static bool PRO_VERSION = false;
		public const bool USE_RECONNECT = true;

		public const string DEFAULT_LANGUAGE_KEY = "DefaultLanguage";
	}
}
