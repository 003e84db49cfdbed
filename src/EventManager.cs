/*
 * Works as a global, static publish-subscribe hub for the game. Other code subscribes to one of
 * the public static events and later calls the matching RaiseOn method. That method checks for at
 * least one subscriber and then invokes every subscribed handler with the arguments it was given.
 * Since everything is static, the hub keeps no state other than the subscriber lists held by each
 * event. A subscription lasts until that subscriber removes it, and handlers run synchronously
 * inside the Raise call.
 */
using UnityEngine;

/// <summary>
/// Although this derives from MonoBehaviour, every member is static, so no instance needs to exist
/// in a scene before code subscribes or raises. Static events keep references to their handlers'
/// targets, so a destroyed component that never unsubscribed can still be called.
/// </summary>
public class EventManager : MonoBehaviour
{
	/// <summary>
	/// Each event pairs a dedicated delegate type with a static event of that type. The delegate's
	/// parameter list is exactly what every handler receives, and changing it means changing its
	/// RaiseOn method and all subscribers together.
	/// </summary>
	public delegate void FileManagerReadyEventHandler( bool online, float transferTime, float filesLoadingTime, string transferError );
	/// <summary>
	/// Outside this class, code can only add or remove handlers with += and -=. Invocation is only
	/// possible from inside, which is why the RaiseOn methods exist.
	/// </summary>
	public static event FileManagerReadyEventHandler OnFileManagerReady;
	
	//Global game
	public delegate void GamePausedEventHandler();
	/// <summary>
	/// Paused and resumed carry no arguments, so handlers must read any game state they need from
	/// elsewhere.
	/// </summary>
	public static event GamePausedEventHandler OnGamePaused;
	public delegate void GameResumedEventHandler();
	public static event GameResumedEventHandler OnGameResumed;
	
	//Level
	public delegate void LevelLoadingStartedEventHandler(int index);
	/// <summary>
	/// The int passed to RaiseOnLevelLoadingStarted reaches handlers unchanged, and nothing here
	/// checks its range.
	/// </summary>
	public static event LevelLoadingStartedEventHandler OnLevelLoadingStarted;
	
	public delegate void LevelLoadingEndedEventHandler();
	public static event LevelLoadingEndedEventHandler OnLevelLoadingEnded;
	
	/// <summary>
	/// All the level events from here through OnLevelLost pass the same Level reference the raiser
	/// supplied, so handlers share that object rather than a copy.
	/// </summary>
	public delegate void LevelStartedEventHandler( Level level );
	public static event LevelStartedEventHandler OnLevelStarted;

	public delegate void LevelEndedEventHandler( Level level );
	public static event LevelEndedEventHandler OnLevelEnded;

	public delegate void LevelResetEventHandler( Level level );
	public static event LevelResetEventHandler OnLevelReset;
	
	public delegate void LevelAbortedEventHandler( Level level );
	public static event LevelAbortedEventHandler OnLevelAborted;
	
	public delegate void LevelIntroEndedEventHandler( Level level );
	public static event LevelIntroEndedEventHandler OnLevelIntroEnded;

	public delegate void LevelWonEventHandler( Level level );
	public static event LevelWonEventHandler OnLevelWon;

	public delegate void LevelLostEventHandler( Level level );
	public static event LevelLostEventHandler OnLevelLost;
	
	//Batteries
	public delegate void BatteriesDischargedEventHandler( float charge );
	/// <summary>
	/// The float charge is forwarded exactly as given, with no clamping or validation at this
	/// layer.
	/// </summary>
	public static event BatteriesDischargedEventHandler OnBatteriesDischarged;

	public delegate void BatteriesDepletedEventHandler();
	public static event BatteriesDepletedEventHandler OnBatteriesDepleted;
	
	public delegate void BatteryRechargePackUsedEventHandler();
	public static event BatteryRechargePackUsedEventHandler OnBatteryRechargePackUsed;
	
	//LightningStorm 
	public delegate void LightningStormArmedEventHandler( LightningStormManager lightningStormManager );
	/// <summary>
	/// The three storm events hand subscribers the LightningStormManager instance that raised them,
	/// letting one handler tell apart several managers.
	/// </summary>
	public static event LightningStormArmedEventHandler OnLightningStormArmed;

	public delegate void LightningStormDisarmedEventHandler( LightningStormManager lightningStormManager );
	public static event LightningStormDisarmedEventHandler OnLightningStormDisarmed;

	public delegate void LightningStormActivatedEventHandler( LightningStormManager lightningStormManager );
	public static event LightningStormActivatedEventHandler OnLightningStormActivated;

	//EnergySource 
	public delegate void EnergySourceActivatedEventHandler( EnergySource source );
	public static event EnergySourceActivatedEventHandler OnEnergySourceActivated;

	public delegate void EnergySourceDeactivatedEventHandler( EnergySource source );
	public static event EnergySourceDeactivatedEventHandler OnEnergySourceDeactivated;
	
	public delegate void EnergySourceFizzleEventHandler( EnergySource source );
	public static event EnergySourceFizzleEventHandler OnEnergySourceFizzle;

	//GameElement 
	public delegate void GameElementActivatedEventHandler( GameElement element );
	public static event GameElementActivatedEventHandler OnGameElementActivated;

	public delegate void GameElementDeactivatedEventHandler( GameElement element );
	public static event GameElementDeactivatedEventHandler OnGameElementDeactivated;
	
	public delegate void GameElementGrabbedEventHandler( GameElement element );
	public static event GameElementGrabbedEventHandler OnGameElementGrabbed;

	public delegate void GameElementReleasedEventHandler( GameElement element );
	public static event GameElementReleasedEventHandler OnGameElementReleased;

	/// <summary>
	/// Vector3 is a struct, so each handler gets its own copy of delta. Changing it inside a
	/// handler does not affect the raiser or other handlers.
	/// </summary>
	public delegate void GameElementMovedEventHandler( GameElement element, Vector3 delta );
	public static event GameElementMovedEventHandler OnGameElementMoved;

	// Camera 
	public delegate void CameraZoomedEventHandler( CameraController camera, float zoomValue );
	/// <summary>
	/// zoomValue is forwarded untouched alongside the CameraController that raised it.
	/// </summary>
	public static event CameraZoomedEventHandler OnCameraZoomed;

	public delegate void CameraPannedEventHandler( CameraController camera );
	public static event CameraPannedEventHandler OnCameraPanned;

	//Tutorial
	public delegate void TutorialMessageShownEventHandler( TutorialMessage message );
	public static event TutorialMessageShownEventHandler OnTutorialMessageShown;

	public delegate void TutorialMessageHiddenEventHandler( TutorialMessage message );
	public static event TutorialMessageHiddenEventHandler OnTutorialMessageHidden;

	public delegate void TutorialMessageAbortedEventHandler( TutorialMessage message );
	public static event TutorialMessageAbortedEventHandler OnTutorialMessageAborted;

	//GameMenu
	public delegate void MenuScreenShownEventHandler( MenuScreen screen );
	public static event MenuScreenShownEventHandler OnMenuScreenShown;

	public delegate void MenuScreenHiddenEventHandler( MenuScreen screen );
	public static event MenuScreenHiddenEventHandler OnMenuScreenHidden;

	public delegate void MenuButtonPressedEventHandler( MenuScreen screen, string buttonName );
	/// <summary>
	/// The button is identified by a plain string, so subscribers must compare names exactly as the
	/// raiser spells them.
	/// </summary>
	public static event MenuButtonPressedEventHandler OnMenuButtonPressed;

	//StoreScreen
	public delegate void StoreRefreshEventHandler( bool success, string msg );
	public static event StoreRefreshEventHandler OnStoreRefresh;
	/// <summary>
	/// A single event reports both outcomes through the success flag and msg, and price and
	/// currencyCode are passed as strings rather than numbers.
	/// </summary>
	public delegate void StoreItemTransactionCompleteEventHandler( string productIdentifier, string productTitle, int amount, string price, string currencyCode, bool success, string msg );
	public static event StoreItemTransactionCompleteEventHandler OnStoreItemTransactionComplete;
	public delegate void StoreItemTransactionCancelledEventHandler( string productIdentifier, string productTitle, string price, string currencyCode );
	public static event StoreItemTransactionCancelledEventHandler OnStoreItemTransactionCancelled;
	public delegate void StoreOpenedEventHandler( string prevScreen );
	public static event StoreOpenedEventHandler OnStoreOpened;
	/// <summary>
	/// Prices and owned amounts travel as strings, so a subscriber that needs arithmetic must parse
	/// them itself.
	/// </summary>
	public delegate void UtilityItemPurchasedEventHandler( StoreScreen.StoreItem itemType, string itemTitle, string itemCoinsPrice, string usersItemAmount );
	public static event UtilityItemPurchasedEventHandler OnUtilityItemPurchased;
	public delegate void UpgradeItemPurchasedEventHandler( StoreScreen.StoreItem itemType, string itemTitle, string itemCoinsPrice );
	public static event UpgradeItemPurchasedEventHandler OnUpgradeItemPurchased;

	//StatsScreen
	public delegate void CriticalEnergyMessageShownEventHandler();
	public static event CriticalEnergyMessageShownEventHandler OnCriticalEnergyMessageShown;
	public delegate void CriticalEnergyMessageHiddenEventHandler();
	public static event CriticalEnergyMessageHiddenEventHandler OnCriticalEnergyMessageHidden;
	public delegate void StatsScreenAnimationFinishedEventHandler();
	public static event StatsScreenAnimationFinishedEventHandler OnStatsScreenAnimationFinished;

	//MainMenu
	public delegate void ResetProfileWasCalledEventHandler();
	public static event ResetProfileWasCalledEventHandler OnResetProfileWasCalled;

	//DataManager
	public delegate void DataManagerInitializedEventHandler();
	public static event DataManagerInitializedEventHandler OnDataManagerInitialized;

	//Coins
	public delegate void CoinsAmountChangedEventHandler( int amountToAdd );
	public static event CoinsAmountChangedEventHandler OnCoinsAmountChanged;
	
	/// <summary>
	/// Every RaiseOn method follows the same shape, shown here: test the event for null, then
	/// invoke it with the arguments passed straight through.
	/// </summary>
	public static void RaiseOnFileManagerReady( bool online, float transferTime, float filesLoadingTime, string transferError ) {
		// The null test is needed because an event with no subscribers is null, and invoking it
		// would throw a NullReferenceException. With several subscribers, handlers run in the
		// order they were added. If one throws, the rest are skipped and the exception propagates
		// to whoever called RaiseOn.
		if ( OnFileManagerReady != null ) { OnFileManagerReady( online, transferTime, filesLoadingTime, transferError ); }
	}

	public static void RaiseOnGamePaused() {
		if ( OnGamePaused != null ) { OnGamePaused(); }
	}

	public static void RaiseOnGameResumed() {
		if ( OnGameResumed != null ) { OnGameResumed(); }
	}

	public static void RaiseOnLevelLoadingStarted( int index ) {
		// The index is relayed as is, so a caller passing a wrong value is not caught here.
		if ( OnLevelLoadingStarted != null ) { OnLevelLoadingStarted( index ); }
	}

	public static void RaiseOnLevelLoadingEnded() {
		if ( OnLevelLoadingEnded != null ) { OnLevelLoadingEnded(); }
	}

	public static void RaiseOnLevelStarted( Level level ) {
		// Handlers run before this call returns, so a raiser's code after the call sees any
		// changes the handlers made.
		if ( OnLevelStarted != null ) { OnLevelStarted( level ); }
	}

	public static void RaiseOnLevelEnded( Level level ) {
		if ( OnLevelEnded != null ) { OnLevelEnded( level ); }
	}

	public static void RaiseOnLevelReset( Level level ) {
		if ( OnLevelReset != null ) { OnLevelReset( level ); }
	}

	public static void RaiseOnLevelAborted( Level level ) {
		if ( OnLevelAborted != null ) { OnLevelAborted( level ); }
	}

	public static void RaiseOnLevelIntroEnded( Level level ) {
		if ( OnLevelIntroEnded != null ) { OnLevelIntroEnded( level ); }
	}

	public static void RaiseOnLevelWon( Level level ) {
		if ( OnLevelWon != null ) { OnLevelWon( level ); }
	}

	public static void RaiseOnLevelLost( Level level ) {
		if ( OnLevelLost != null ) { OnLevelLost( level ); }
	}

	public static void RaiseOnBatteriesDischarged( float charge ) {
		// Called once per discharge report, each call notifies all current subscribers with the
		// same charge value.
		if ( OnBatteriesDischarged != null ) { OnBatteriesDischarged( charge ); }
	}

	public static void RaiseOnBatteriesDepleted() {
		if ( OnBatteriesDepleted != null ) { OnBatteriesDepleted(); }
	}

	public static void RaiseOnBatteryRechargePackUsed() {
		if ( OnBatteryRechargePackUsed != null ) { OnBatteryRechargePackUsed(); }
	}

	public static void RaiseOnLightningStormArmed( LightningStormManager lightningStormManager ) {
		// Because delivery is synchronous, a handler that raises another event here nests that
		// dispatch inside this one.
		if ( OnLightningStormArmed != null ) { OnLightningStormArmed( lightningStormManager ); }
	}

	public static void RaiseOnLightningStormDisarmed( LightningStormManager lightningStormManager ) {
		if ( OnLightningStormDisarmed != null ) { OnLightningStormDisarmed( lightningStormManager ); }
	}

	public static void RaiseOnLightningStormActivated( LightningStormManager lightningStormManager ) {
		if ( OnLightningStormActivated != null ) { OnLightningStormActivated( lightningStormManager ); }
	}

	public static void RaiseOnEnergySourceActivated( EnergySource source ) {
		// A handler added or removed during this invocation does not change the set of handlers
		// already being called for this raise, because delegates are immutable.
		if ( OnEnergySourceActivated != null ) { OnEnergySourceActivated( source ); }
	}

	public static void RaiseOnEnergySourceDeactivated( EnergySource source ) {
		if ( OnEnergySourceDeactivated != null ) { OnEnergySourceDeactivated( source ); }
	}

	public static void RaiseOnEnergySourceFizzle( EnergySource source ) {
		if ( OnEnergySourceFizzle != null ) { OnEnergySourceFizzle( source ); }
	}

	public static void RaiseOnGameElementActivated( GameElement element ) {
		if ( OnGameElementActivated != null ) { OnGameElementActivated( element ); }
	}

	public static void RaiseOnGameElementDeactivated( GameElement element ) {
		if ( OnGameElementDeactivated != null ) { OnGameElementDeactivated( element ); }
	}

	public static void RaiseOnGameElementGrabbed( GameElement element ) {
		if ( OnGameElementGrabbed != null ) { OnGameElementGrabbed( element ); }
	}

	public static void RaiseOnGameElementReleased( GameElement element ) {
		if ( OnGameElementReleased != null ) { OnGameElementReleased( element ); }
	}

	public static void RaiseOnGameElementMoved( GameElement element, Vector3 delta ) {
		// Invoked as often as the caller raises it, so per-frame movement reporting means
		// per-frame handler calls.
		if ( OnGameElementMoved != null ) { OnGameElementMoved( element, delta ); }
	}

	public static void RaiseOnCameraZoomed( CameraController camera, float zoomValue ) {
		if ( OnCameraZoomed != null ) { OnCameraZoomed( camera, zoomValue ); }
	}

	public static void RaiseOnCameraPanned( CameraController camera ) {
		if ( OnCameraPanned != null ) { OnCameraPanned( camera ); }
	}

	public static void RaiseOnTutorialMessageShown( TutorialMessage message ) {
		if ( OnTutorialMessageShown != null ) { OnTutorialMessageShown( message ); }
	}

	public static void RaiseOnTutorialMessageHidden( TutorialMessage message ) {
		if ( OnTutorialMessageHidden != null ) { OnTutorialMessageHidden( message ); }
	}

	public static void RaiseOnTutorialMessageAborted( TutorialMessage message ) {
		if ( OnTutorialMessageAborted != null ) { OnTutorialMessageAborted( message ); }
	}

	public static void RaiseOnMenuScreenShown( MenuScreen screen ) {
		if ( OnMenuScreenShown != null ) { OnMenuScreenShown( screen ); }
	}

	public static void RaiseOnMenuScreenHidden( MenuScreen screen ) {
		if ( OnMenuScreenHidden != null ) { OnMenuScreenHidden( screen ); }
	}

	public static void RaiseOnMenuButtonPressed( MenuScreen screen, string buttonName ) {
		// Nothing here checks for a null screen or buttonName, so handlers receive whatever the
		// caller passed.
		if ( OnMenuButtonPressed != null ) { OnMenuButtonPressed( screen, buttonName ); }
	}

	public static void RaiseOnStoreRefresh( bool success, string msg ) {
		if ( OnStoreRefresh != null ) { OnStoreRefresh( success, msg ); }
	}

	public static void RaiseOnStoreItemTransactionComplete( string productIdentifier, string productTitle, int amount, string price, string currencyCode, bool success, string msg ) {
		// All seven values are forwarded in their declared order, so the argument order must match
		// the delegate signature.
		if ( OnStoreItemTransactionComplete != null ) { OnStoreItemTransactionComplete( productIdentifier, productTitle, amount, price, currencyCode, success, msg ); }
	}

	public static void RaiseOnStoreItemTransactionCancelled( string productIdentifier, string productTitle, string price, string currencyCode ) {
		if ( OnStoreItemTransactionCancelled != null ) { OnStoreItemTransactionCancelled( productIdentifier, productTitle, price, currencyCode ); }
	}

	public static void RaiseOnStoreOpened( string prevScreen ) {
		if ( OnStoreOpened != null ) { OnStoreOpened( prevScreen ); }
	}

	public static void RaiseOnUtilityItemPurchased( StoreScreen.StoreItem itemType, string itemTitle, string itemCoinsPrice, string usersItemAmount ) {
		// The StoreScreen.StoreItem value is passed straight through, so subscribers decide how to
		// react to each item kind.
		if ( OnUtilityItemPurchased != null ) { OnUtilityItemPurchased( itemType, itemTitle, itemCoinsPrice, usersItemAmount ); }
	}

	public static void RaiseOnUpgradeItemPurchased( StoreScreen.StoreItem itemType, string itemTitle, string itemCoinsPrice ) {
		if ( OnUpgradeItemPurchased != null ) { OnUpgradeItemPurchased( itemType, itemTitle, itemCoinsPrice ); }
	}

	public static void RaiseOnCriticalEnergyMessageShown() {
		// The shown and hidden notifications are separate events, so a subscriber that tracks
		// visibility must listen to both.
		if ( OnCriticalEnergyMessageShown != null ) { OnCriticalEnergyMessageShown(); }
	}

	public static void RaiseOnCriticalEnergyMessageHidden() {
		if ( OnCriticalEnergyMessageHidden != null ) { OnCriticalEnergyMessageHidden(); }
	}

	public static void RaiseOnStatsScreenAnimationFinished() {
		if ( OnStatsScreenAnimationFinished != null ) { OnStatsScreenAnimationFinished(); }
	}

	public static void RaiseOnResetProfileWasCalled() {
		if ( OnResetProfileWasCalled != null ) { OnResetProfileWasCalled(); }
	}

	public static void RaiseOnDataManagerInitialized() {
		// Raising this when nobody has subscribed yet does nothing, so subscribers added later
		// miss it; the event is not replayed.
		if ( OnDataManagerInitialized != null ) { OnDataManagerInitialized(); }
	}

	public static void RaiseOnCoinsAmountChanged( int amountToAdd ) {
		// amountToAdd reaches handlers exactly as given, and this method neither stores nor totals
		// it.
		if ( OnCoinsAmountChanged != null ) { OnCoinsAmountChanged( amountToAdd ); }
	}
}
