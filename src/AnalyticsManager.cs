/*
 * Sends gameplay and store activity to the FlurryAndroid analytics plugin by subscribing handlers
 * to static EventManager events while the component is enabled. Each handler builds a
 * string-to-string parameter dictionary from the event arguments and from the shared Profile
 * singleton, then logs one event through the private LogEvent, LogEventWithParameters or
 * EndTimedEvent helpers. Level play and tutorial messages are logged as timed events. These are
 * started in one handler and closed in another by rebuilding the same event name, so the level
 * name must be the same at both points.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnalyticsManager : MonoBehaviour {

	private const string FLURRY_KEY_IOS="YOUR_FLURRY_IOS_API_KEY";
	private const string FLURRY_KEY_ANDROID="YOUR_FLURRY_ANDROID_API_KEY";

	public void Awake()
	{
		// Keeps the subscriptions and the analytics session alive across scene loads.
		DontDestroyOnLoad(gameObject);	//Make it persist between levels
		// Awake runs before OnEnable on the same object, so the session is open before any handler
		// can log.
		FlurryAndroid.onStartSession(FLURRY_KEY_ANDROID,false,false,false);
	}

	/// <summary>
	/// Every subscription here has a matching removal in OnDisable, so a disabled or destroyed
	/// instance stops receiving events.
	/// </summary>
	public void OnEnable () 
	{
		EventManager.OnLevelStarted += OnLevelStarted;
		EventManager.OnLevelWon += OnLevelWon;
		EventManager.OnLightningStormActivated += OnLightningStormActivated;
		EventManager.OnBatteryRechargePackUsed += OnBatteryRechargePackUsed;
		EventManager.OnTutorialMessageShown += OnTutorialMessageShown;
		EventManager.OnTutorialMessageHidden += OnTutorialMessageHidden;
		// An aborted tutorial message goes through the same handler as a hidden one, so its timed
		// event is closed either way.
		EventManager.OnTutorialMessageAborted += OnTutorialMessageHidden;
		EventManager.OnLevelEnded += OnLevelEnded;
		EventManager.OnStoreOpened += OnStoreEntred;
		// A completed store transaction is logged as a coin purchase, but OnCoinsPurchased drops
		// it unless its success flag is set.
		EventManager.OnStoreItemTransactionComplete += OnCoinsPurchased;
		EventManager.OnStoreItemTransactionCancelled += OnCoinsPurchaseCancel;
		EventManager.OnUtilityItemPurchased += OnUtilityPurchased;
		EventManager.OnUpgradeItemPurchased += OnUpgradeItemPurchased;
	}
	
	
	public void OnDisable () 
	{
		EventManager.OnLevelStarted -= OnLevelStarted;
		EventManager.OnLevelWon -= OnLevelWon;
		EventManager.OnLightningStormActivated -= OnLightningStormActivated;
		EventManager.OnBatteryRechargePackUsed -= OnBatteryRechargePackUsed;
		EventManager.OnTutorialMessageShown -= OnTutorialMessageShown;
		EventManager.OnTutorialMessageHidden -= OnTutorialMessageHidden;
		EventManager.OnTutorialMessageAborted -= OnTutorialMessageHidden;
		EventManager.OnLevelEnded -= OnLevelEnded;
		EventManager.OnStoreOpened -= OnStoreEntred;
		EventManager.OnStoreItemTransactionComplete -= OnCoinsPurchased;
		EventManager.OnStoreItemTransactionCancelled -= OnCoinsPurchaseCancel;
		EventManager.OnUtilityItemPurchased -= OnUtilityPurchased;
		EventManager.OnUpgradeItemPurchased -= OnUpgradeItemPurchased;
	}

	void OnLevelStarted(Level level)
	{
		// Only level objects whose name contains "Level" are tracked, and OnLevelEnded uses the
		// same test, so each started event has a matching end.
		if(!level.gameObject.name.Contains("Level"))
			return;

		// This name must equal the one rebuilt in OnLevelEnded, or the timed event is never
		// closed.
		string		eventName="LevelComplete_"+GetCurrentLevelName();
		LogEvent(eventName,true);	//start level complete $level$
	}
	
	void OnLevelWon(Level level)
	{

	}

	void OnLevelEnded(Level level)
	{
		if(!level.gameObject.name.Contains("Level"))
			return;

		string 	eventName="LevelComplete_"+GetCurrentLevelName();
		LevelStats stats=level.stats;

		//Parameters for timed event
		Dictionary<string, string> timedEventParameters = new Dictionary<string, string>();
		
		// Battery use is bucketed once and the same value goes into both dictionaries.
		int energyUsed=RoundBatteryUseToRange(stats.batteryChargeUsed);

		timedEventParameters.Add("Energy used",energyUsed.ToString());
		timedEventParameters.Add("Coins earned",stats.coins.ToString());		
		timedEventParameters.Add("Light detectors activated",stats.lightDetectorsActivated.ToString());

		// The timed event is closed first, then a separate untimed event repeats the figures and
		// adds the level number and duration.
		EndTimedEvent(eventName,timedEventParameters);	//end level complete $level$


		//Parameters for general data
		Dictionary<string, string> levelEndParameters = new Dictionary<string, string>();

		levelEndParameters.Add("Level number",GetCurrentLevelName());
		levelEndParameters.Add("Energy used",energyUsed.ToString());
		levelEndParameters.Add("Coins earned",stats.coins.ToString());		
		levelEndParameters.Add("Light detectors activated",stats.lightDetectorsActivated.ToString());
		levelEndParameters.Add("Duration",stats.duration.ToString());

		LogEventWithParameters("Level end data",levelEndParameters,false);
	}
	
	void OnLightningStormActivated(LightningStormManager lightningStormManager)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		
		parameters.Add("Current level",GetCurrentLevelName());
		parameters.Add("Battery left",GetCurrentBatteryStatus());
		parameters.Add("Coins amount",Profile.Instance.player.coins.ToString());
		parameters.Add("LightningStorms left",Profile.Instance.lightningStorms.count.ToString());

		LogEventWithParameters("Lightning Storm used",parameters,false);
	}
	
	void OnBatteryRechargePackUsed()
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		
		parameters.Add("Current level",GetCurrentLevelName());
		parameters.Add("Battery left",GetCurrentBatteryStatus());
		parameters.Add("Coins amount",Profile.Instance.player.coins.ToString());	
		parameters.Add("Battery packs left",Profile.Instance.batteries.rechargePacks.ToString());

		LogEventWithParameters("Battery recharge",parameters,false);
	}

	void OnTutorialMessageShown(TutorialMessage message)
	{
		// Unlike the level handlers, this test uses the loaded scene's name rather than the
		// object's name.
		if(!Application.loadedLevelName.Contains("Level"))
			return;

		// Messages without the log flag are skipped, and the hidden handler uses the same test, so
		// starts and ends stay paired.
		if(!message.log)
			return;

		string 	eventName="Tutorial L"+GetCurrentLevelName();
				// The literal adds one backslash, so level name "5" and object "Intro" give
				// "Tutorial L5\TIntro".
				eventName+="\\T"+message.gameObject.name;

		LogEvent(eventName,true);
	}
	
	void OnTutorialMessageHidden(TutorialMessage message)
	{
		if(!Application.loadedLevelName.Contains("Level"))
			return;

		if(!message.log)
			return;

		string 	eventName="Tutorial L"+GetCurrentLevelName();
				// Rebuilt in the same way as in OnTutorialMessageShown so that it closes that
				// timed event.
				eventName+="\\T"+message.gameObject.name;

		EndTimedEvent(eventName);
	}

	void OnStoreEntred(string prevScreen)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		
		parameters.Add("Previous screen",prevScreen);
		parameters.Add("Coins amount",Profile.Instance.player.coins.ToString());
		parameters.Add("Battery left",GetCurrentBatteryStatus());
		parameters.Add("Current level",GetCurrentLevelName());
		
		LogEventWithParameters("Store entred",parameters,false);
	}
	
	void OnCoinsPurchased(string productIdentifier,string productTitle,int amount, string price, string currencyCode, bool success, string msg)
	{
		if(!success)
			return;

		Dictionary<string, string> parameters = new Dictionary<string, string>();
		
		parameters.Add("Product title",productTitle);
		parameters.Add("Product price",price);
		parameters.Add("Currec code",currencyCode);
		parameters.Add("User's coins amount",Profile.Instance.player.coins.ToString());
		parameters.Add("Current level",GetCurrentLevelName());
		
		LogEventWithParameters("Coins purchased",parameters,false);
		
	}
	
	void OnCoinsPurchaseCancel(string productIdentifier, string productTitle,string price, string currencyCode)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		
		parameters.Add("Product title",productTitle);
		parameters.Add("Product price",price);
		parameters.Add("Currec code",currencyCode);
		parameters.Add("User's coins amount",Profile.Instance.player.coins.ToString());
		parameters.Add("Current level",GetCurrentLevelName());
		
		LogEventWithParameters("Coins purchase Cancelled",parameters,false);
	}
	
	void OnUtilityPurchased(StoreScreen.StoreItem itemType, string productName,string price, string usersAmount)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		
		parameters.Add("Utility title",productName);
		parameters.Add("Utility price",price);
		parameters.Add("Utility Amount in Inventory",usersAmount);
		parameters.Add("User's coins amount",Profile.Instance.player.coins.ToString());
		parameters.Add("Current level",GetCurrentLevelName());
		
		// Battery status is added only for products whose name contains "Battery". The test is
		// case-sensitive.
		if(productName.Contains("Battery"))
			parameters.Add("Battery left",GetCurrentBatteryStatus());
		
		LogEventWithParameters("Utility product purchased",parameters,false);
	}
	
	void OnUpgradeItemPurchased(StoreScreen.StoreItem itemType, string productName, string price)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		
		parameters.Add("Upgrade title",productName);
		parameters.Add("Upgrade price",price);
		parameters.Add("User's coins amount",Profile.Instance.player.coins.ToString());
		parameters.Add("Current level",GetCurrentLevelName());
		
		LogEventWithParameters("Upgrade product purchased",parameters,false);
	}

	/// <summary>
	/// Buckets battery use. For example, 3.5 gives 0, 5 gives 4 and 9.9 gives 7. From 10 upward the
	/// value is truncated and then floored to tens, so 27.8 becomes 27, then 20. Values below 4,
	/// negatives included, give 0.
	/// </summary>
	private int RoundBatteryUseToRange(float batteryUsed)
	{
		int		batteryUsedRounded=0;

		if(batteryUsed<4)
			batteryUsedRounded=0;
		else if(batteryUsed<7)
			batteryUsedRounded=4;
		else if(batteryUsed<10)
			batteryUsedRounded=7;
		else
		{
			int		rounded=((int)batteryUsed)/10;
			batteryUsedRounded=rounded*10;
		}

		return batteryUsedRounded;
	}

	private int RoundMovesToRange(int moves)
	{
		return ((moves/10)*10);
	}

	private string GetCurrentLevelName()
	{
		// Searches the scene on every call and returns an empty string when no WorldManager
		// exists.
		WorldManager worldManager=FindObjectOfType(typeof(WorldManager)) as WorldManager;
	
		if(worldManager)
			return worldManager.GetFormattedLevelName(Application.loadedLevel);

		return string.Empty;
	}

	private string GetCurrentBatteryStatus()
	{
		string rangeSting = string.Empty;
		
		// The critical threshold is checked first, so a charge at or below both thresholds reports
		// CRITICAL.
		if(Profile.Instance.batteries.charge<=BatteryManager.CRITICAL_CHARGE_THRESHOLD)
			rangeSting = "CRITICAL";										
		else if(Profile.Instance.batteries.charge <= BatteryManager.LOW_CHARGE_THRESHOLD)					
			rangeSting = "LOW";										
		else
			rangeSting = "NORMAL";
	
		return rangeSting;
	}

	private void LogEvent(string eventName,bool isTimed)
	{
		FlurryAndroid.logEvent(eventName,isTimed);
	}

	private void LogEventWithParameters(string eventName,Dictionary<string, string> parameters,bool isTimed)
	{
		FlurryAndroid.logEvent(eventName,parameters,isTimed);
	}

	private void EndTimedEvent(string eventName)
	{
		FlurryAndroid.endTimedEvent(eventName);
	}

	private void EndTimedEvent(string eventName,Dictionary<string, string> parameters)
	{
		FlurryAndroid.endTimedEvent(eventName);
	}

}
