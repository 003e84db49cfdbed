/*
 * Runs the in-game store screen, which has three tabs. Coin-priced utilities and upgrades are
 * bought through a confirmation dialog that changes the player profile directly. Coin packs and
 * unlimited-battery products are bought through a StoreManagerBase, and a status overlay stays up
 * until the EventManager transaction callbacks close it. Every store entry is identified by a
 * StoreItem value, which is also its index into STORE_ITEM_DEFINITIONS and m_storeItemButtons, so
 * the enum and the table must stay in the same order. m_currentMessage records which overlay is
 * open; OnClick routes clicks by it, and the overlays disable every cached button collider while
 * they are shown. Awake and Start cache widgets, and Show must run before any purchase, because
 * Show locates the store manager and loads remote prices.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class StoreScreen : MenuScreen
{
	/// <summary>
	/// Each value except NONE and NUM is an index into STORE_ITEM_DEFINITIONS and
	/// m_storeItemButtons. The code treats fixed ranges as groups: BATTERY_PACK_1 through
	/// LIGHTNING_STORM_PACK_3 are utilities, CAPACITY_UPGRADE_1 through DISCHARGE_UPGRADE_3 are
	/// upgrades, the two COIN_PACK values are coin packs, and the last four are unlimited-battery
	/// products.
	/// </summary>
	public enum StoreItem
	{
		/// <summary>
		/// Returned by both lookup methods when nothing matches. OnClick's range check excludes it
		/// before any array access.
		/// </summary>
		NONE = -1,
		BATTERY_PACK_1,
		BATTERY_PACK_2,
		BATTERY_PACK_3,
		LIGHTNING_STORM_PACK_1,
		LIGHTNING_STORM_PACK_2,
		LIGHTNING_STORM_PACK_3,
		CAPACITY_UPGRADE_1,
		CAPACITY_UPGRADE_2,
		CAPACITY_UPGRADE_3,
		RECHARGE_UPGRADE_1,
		RECHARGE_UPGRADE_2,
		RECHARGE_UPGRADE_3,
		DISCHARGE_UPGRADE_1,
		DISCHARGE_UPGRADE_2,
		DISCHARGE_UPGRADE_3,
		COIN_PACK_1,
		COIN_PACK_2,
		UNLIMITED_BATTERY_SHORT,
		UNLIMITED_BATTERY_MEDIUM,
		UNLIMITED_BATTERY_LONG,
		UNLIMITED_BATTERY_TIMELESS,
		/// <summary>
		/// Equals the number of definitions, 21, and bounds both lookup loops.
		/// </summary>
		NUM,
	}

	/// <summary>
	/// Values index m_tabs. SetTab activates exactly one of the three tab objects.
	/// </summary>
	public enum Tab
	{
		UTILITIES,
		UPGRADES,
		COINS,
		NUM,
	}

	/// <summary>
	/// The order must match COIN_PURCHASE_STATUS_MESSAGE_DEFINITIONS, because the value is cast to
	/// an index into that array.
	/// </summary>
	public enum CoinPurchseStatusMessageType
	{
		CONNECTING,
		NO_CONNECTION,
		PURCHASING,
		TRANSACTION_FAILED,
	}

	/// <summary>
	/// Cached widgets for one purchasable button. titleLabel is filled only when the button has a
	/// TitleLabel child, and timeDescriptorLabel only when it has a TimeDescriptorLabel child;
	/// otherwise they stay null.
	/// </summary>
	public class StoreItemButton
	{
		public GameObject container;
		public UILabel priceLabel;
		public UILabel amountLabel;
		public UILabel titleLabel;
		public UILabel timeDescriptorLabel;
	}

	/// <summary>
	/// type records which status is showing, so HandleCoinPurchaseStatusMessageClick knows how to
	/// react to a click.
	/// </summary>
	public class CoinPurchaseStatusMessage
	{
		public CoinPurchseStatusMessageType type;
		public GameObject container;
		public UILabel label;
		public UILabel titleLabel;
		public GameObject backButton;
	}

	/// <summary>
	/// Widgets of the modal dialog shown before spending coins on a utility or an upgrade.
	/// </summary>
	public class ItemPurchaseConfirmationMessage
	{
		/// <summary>
		/// The item currently on display in the dialog, read back by OnClick when the buy button is
		/// pressed.
		/// </summary>
		public StoreItem item;
		public GameObject container;
		public UISprite image;
		public UILabel priceLabel;
		public UILabel titleLabel;
		public UILabel descriptionLabel;
		public GameObject buyButton;
		public GameObject getMoreCoinsButton;
		public GameObject cancelButton;
	}

	/// <summary>
	/// One entry per CoinPurchseStatusMessageType, in the same order. An empty title ID makes
	/// ShowCoinPurchaseStatusMessage clear the title label instead of looking up a string.
	/// showButton decides whether the back button appears.
	/// </summary>
	private static readonly CoinPurchaseStatusMessageDefinition[] COIN_PURCHASE_STATUS_MESSAGE_DEFINITIONS =
	{
		new CoinPurchaseStatusMessageDefinition() // CONNECTING
		{
			titleStringID = string.Empty,
			textStringID = "STORE_COIN_PURCHASE_STATUS_MESSAGE_CONNECTING_TEXT"
		},
		new CoinPurchaseStatusMessageDefinition() // NO_CONNECTION
		{
			titleStringID = "STORE_COIN_PURCHASE_STATUS_MESSAGE_NO_CONNECTION_TITLE",
			textStringID = "STORE_COIN_PURCHASE_STATUS_MESSAGE_NO_CONNECTION_TEXT",
			showButton = true
		},
		new CoinPurchaseStatusMessageDefinition() // PURCHASING
		{
			titleStringID = string.Empty,
			textStringID = "STORE_COIN_PURCHASE_STATUS_MESSAGE_PURCHASING_TEXT"
		},
		new CoinPurchaseStatusMessageDefinition() // TRANSACTION_FAILED
		{
      titleStringID = "STORE_COIN_PURCHASE_STATUS_MESSAGE_TRANSACTION_FAILED_TITLE",
			textStringID = "STORE_COIN_PURCHASE_STATUS_MESSAGE_TRANSACTION_FAILED_TEXT",
			showButton = true
		},
	};

	/// <summary>
	/// Static and not readonly: RetrieveAllStoreParamaters overwrites price, amount, isSale and
	/// percent on every Show, so the values written here are only the starting state, shared by
	/// every instance. The entry order must follow StoreItem. The entries with price -1 are
	/// real-money products; their displayed price and amount come from the store manager's product
	/// looked up by productKey.
	/// </summary>
	private static StoreItemDefinition[] STORE_ITEM_DEFINITIONS =
	{
 
		// BatteryPack1Button
		new StoreScreen.StoreItemDefinition()
		{
			price = 900,
			amount = 3,
			buttonName = "BatteryPack1Button",
			captionStringID = string.Empty,
			titleStringID = "MENU_STORE_BATTERY_PACK_1_TITLE",
			descriptionStringID = "MENU_STORE_BATTERY_PACK_1_DESCRIPTION",
			imageName = "ConfirmationBatteryPackSmall"
		},
		
		// BatteryPack2Button
		new StoreScreen.StoreItemDefinition()
		{
			price = 1300,
			amount = 5,
			buttonName = "BatteryPack2Button",
			captionStringID = string.Empty,
			titleStringID = "MENU_STORE_BATTERY_PACK_2_TITLE",
			descriptionStringID = "MENU_STORE_BATTERY_PACK_2_DESCRIPTION",
			imageName = "ConfirmationBatteryPackMedium"
		},
		
		// BatteryPack3Button
		new StoreScreen.StoreItemDefinition()
		{
			price = 2500,
			amount = 10,
			buttonName = "BatteryPack3Button",
			captionStringID = string.Empty,
			titleStringID = "MENU_STORE_BATTERY_PACK_3_TITLE",
			descriptionStringID = "MENU_STORE_BATTERY_PACK_3_DESCRIPTION",
			imageName = "ConfirmationBatteryPackLarge"
		},
	
		// LightningPack1Button
		new StoreScreen.StoreItemDefinition()
		{
			price = 2000,
			amount = 1,
			buttonName = "LightningPack1Button",
			captionStringID = string.Empty,
			titleStringID = "MENU_STORE_LIGHTNING_STORM_PACK_1_TITLE",
			descriptionStringID = "MENU_STORE_LIGHTNING_STORM_PACK_1_DESCRIPTION",
			imageName = "ConfirmationLightningPackSmall"
		},
		
		// LightningPack2Button
		new StoreScreen.StoreItemDefinition()
		{
			price = 5000,
			amount = 3,
			buttonName = "LightningPack2Button",
			captionStringID = string.Empty,
			titleStringID = "MENU_STORE_LIGHTNING_STORM_PACK_2_TITLE",
			descriptionStringID = "MENU_STORE_LIGHTNING_STORM_PACK_2_DESCRIPTION",
			imageName = "ConfirmationLightningPackMedium"
		},
		
		// LightningPack3Button
		new StoreScreen.StoreItemDefinition()
		{
			price = 6000,
			amount = 5,
			buttonName = "LightningPack3Button",
			captionStringID = string.Empty,
			titleStringID = "MENU_STORE_LIGHTNING_STORM_PACK_3_TITLE",
			descriptionStringID = "MENU_STORE_LIGHTNING_STORM_PACK_3_DESCRIPTION",
			imageName = "ConfirmationLightningPackLarge"
		},
	
		// CapacityUpgrade1Button
		new StoreScreen.StoreItemDefinition()
		{
			price = 600,
			amount = 1,
			buttonName = "CapacityUpgrade1Button",
			captionStringID = "MENU_STORE_CAPACITY_1_CAPTION",
			titleStringID = "MENU_STORE_CAPACITY_1_TITLE",
			descriptionStringID = "MENU_STORE_CAPACITY_1_DESCRIPTION",
			imageName = "ConfirmationUpgradesCapacity1"
		},
		
		// CapacityUpgrade2Button
		new StoreScreen.StoreItemDefinition()
		{
			price = 1500,
			amount = 1,
			buttonName = "CapacityUpgrade2Button",
			captionStringID = "MENU_STORE_CAPACITY_2_CAPTION",
			titleStringID = "MENU_STORE_CAPACITY_2_TITLE",
			descriptionStringID = "MENU_STORE_CAPACITY_2_DESCRIPTION",
			imageName = "ConfirmationUpgradesCapacity2"
		},
		
		// CapacityUpgrade3Button
		new StoreScreen.StoreItemDefinition()
		{
			price = 2500,
			amount = 1,
			buttonName = "CapacityUpgrade3Button",
			captionStringID = "MENU_STORE_CAPACITY_3_CAPTION",
			titleStringID = "MENU_STORE_CAPACITY_3_TITLE",
			descriptionStringID = "MENU_STORE_CAPACITY_3_DESCRIPTION",
			imageName = "ConfirmationUpgradesCapacity3"
		},
	
		// RechargeUpgrade1Button
		new StoreScreen.StoreItemDefinition()
		{
			price = 800,
			amount = 1,
			buttonName = "RechargeUpgrade1Button",
			captionStringID = "MENU_STORE_RECHARGE_1_CAPTION",
			titleStringID = "MENU_STORE_RECHARGE_1_TITLE",
			descriptionStringID = "MENU_STORE_RECHARGE_1_DESCRIPTION",
			imageName = "ConfirmationUpgradesRecharge1"
		},
		
		// RechargeUpgrade2Button
		new StoreScreen.StoreItemDefinition()
		{
			price = 1500,
			amount = 1,
			buttonName = "RechargeUpgrade2Button",
			captionStringID = "MENU_STORE_RECHARGE_2_CAPTION",
			titleStringID = "MENU_STORE_RECHARGE_2_TITLE",
			descriptionStringID = "MENU_STORE_RECHARGE_2_DESCRIPTION",
			imageName = "ConfirmationUpgradesRecharge2"
		},
		
		// RechargeUpgrade3Button
		new StoreScreen.StoreItemDefinition()
		{
			price = 2200,
			amount = 1,
			buttonName = "RechargeUpgrade3Button",
			captionStringID = "MENU_STORE_RECHARGE_3_CAPTION",
			titleStringID = "MENU_STORE_RECHARGE_3_TITLE",
			descriptionStringID = "MENU_STORE_RECHARGE_3_DESCRIPTION",
			imageName = "ConfirmationUpgradesRecharge3"
		},
	
		// DischargeUpgrade1Button
		new StoreScreen.StoreItemDefinition()
		{
			price = 800,
			amount = 1,
			buttonName = "DischargeUpgrade1Button",
			captionStringID = "MENU_STORE_DISCHARGE_1_CAPTION",
			titleStringID = "MENU_STORE_DISCHARGE_1_TITLE",
			descriptionStringID = "MENU_STORE_DISCHARGE_1_DESCRIPTION",
			imageName = "ConfirmationUpgradesDischarge1"
		},
	
		// DischargeUpgrade2Button
		new StoreScreen.StoreItemDefinition()
		{
			price = 1500,
			amount = 1,
			buttonName = "DischargeUpgrade2Button",
			captionStringID = "MENU_STORE_DISCHARGE_2_CAPTION",
			titleStringID = "MENU_STORE_DISCHARGE_2_TITLE",
			descriptionStringID = "MENU_STORE_DISCHARGE_2_DESCRIPTION",
			imageName = "ConfirmationUpgradesDischarge2"
		},
		
		// DischargeUpgrade3Button
		new StoreScreen.StoreItemDefinition()
		{
			price = 2200,
			amount = 1,
			buttonName = "DischargeUpgrade3Button",
			captionStringID = "MENU_STORE_DISCHARGE_3_CAPTION",
			titleStringID = "MENU_STORE_DISCHARGE_3_TITLE",
			descriptionStringID = "MENU_STORE_DISCHARGE_3_DESCRIPTION",
			imageName = "ConfirmationUpgradesDischarge3"
		},
	
		// CoinPack1Button
		new StoreScreen.StoreItemDefinition()
		{
			price = -1,
			amount = 1,
			buttonName = "CoinPack1Button",
			productKey = "CoinsPack1",
			captionStringID = string.Empty,
			titleStringID = string.Empty,
			descriptionStringID = string.Empty,
			imageName = string.Empty
		},
		
		// CoinPack2Button
		new StoreScreen.StoreItemDefinition()
		{
			price = -1,
			amount = 1,
			buttonName = "CoinPack2Button",
			productKey = "CoinsPack2",
			captionStringID = string.Empty,
			titleStringID = string.Empty,
			descriptionStringID = string.Empty,
			imageName = string.Empty
		},
	
		// UnlimitedBatteryShortTimeButton
		new StoreScreen.StoreItemDefinition()
		{
			price = -1,
			amount = 1,
			buttonName = "UnlimitedBatteryShortTimeButton",
			productKey = "UnlimitedBattery1",
			captionStringID = string.Empty,
			titleStringID = string.Empty,
			descriptionStringID = string.Empty,
			imageName = string.Empty
		},
		
		// UnlimitedBatteryMediumTimeButton
		new StoreScreen.StoreItemDefinition()
		{
			price = -1,
			amount = 1,
			buttonName = "UnlimitedBatteryMediumTimeButton",
			productKey = "UnlimitedBattery2",
			captionStringID = string.Empty,
			titleStringID = string.Empty,
			descriptionStringID = string.Empty,
			imageName = string.Empty
		},
		
		// UnlimitedBatteryLongTimeButton
		new StoreScreen.StoreItemDefinition()
		{
			price = -1,
			amount = 1,
			buttonName = "UnlimitedBatteryLongTimeButton",
			productKey = "UnlimitedBattery3",
			captionStringID = string.Empty,
			titleStringID = string.Empty,
			descriptionStringID = string.Empty,
			imageName = string.Empty
		},
		
		// UnlimitedBatteryTimelessButton
		new StoreScreen.StoreItemDefinition()
		{
			price = -1,
			amount = 1,
			buttonName = "UnlimitedBatteryTimelessButton",
			productKey = "UnlimitedBatteryTimeless",
			captionStringID = string.Empty,
			titleStringID = string.Empty,
			descriptionStringID = string.Empty,
			imageName = string.Empty
		},
	};

	/// <summary>
	/// Mutable data for one store entry. buttonName links the entry to its widget in Start and in
	/// GetStoreItemForButton, and productKey links it to the store manager and to transaction
	/// callbacks.
	/// </summary>
	public class StoreItemDefinition
	{
		/// <summary>
		/// Coin cost for the coin-priced items. It is deducted in PurchaseItem and compared with
		/// the player's coins to choose between the buy and get-more-coins buttons.
		/// </summary>
		public int price = 0;
		/// <summary>
		/// Filled only for upgrades, from BatteryManager. It is shown as caption plus percent and
		/// "%" on the upgrade button, and passed as argument {0} to the description format string.
		/// </summary>
		public int percent = 0;
		public int amount = 0;
		public string buttonName = null;
		public string captionStringID = null;
		/// <summary>
		/// Set only on real-money entries. The others keep null, so they never match in
		/// GetStoreItemForProductKey.
		/// </summary>
		public string productKey = null;
		public string titleStringID = null;
		public string descriptionStringID = null;
		public string imageName = null;
		public bool isSale = false;
	}

	/// <summary>
	/// Localisation keys and button visibility for one coin-purchase status overlay.
	/// </summary>
	public class CoinPurchaseStatusMessageDefinition
	{
		public string titleStringID = null;
		public string textStringID = null;
		public bool showButton = false;
	}

	/// <summary>
	/// Covers StoreItem indices 0 through 16, ending at COIN_PACK_2. The unlimited-battery entries
	/// have no slot here, because their buttons exist once per coins-tab layout and are kept in
	/// m_LayoutDependentStoreItemButtons.
	/// </summary>
	private const int NUM_OF_REGULAR_BUTTONS = 17;

	/// <summary>
	/// The tab currently shown. Show with no parameter reopens it.
	/// </summary>
	private Tab m_tab;
	/// <summary>
	/// Updated on every SetTab call. Closing a CONNECTING or NO_CONNECTION overlay returns to
	/// UPGRADES if this is UPGRADES, and to UTILITIES otherwise.
	/// </summary>
	private Tab m_prevTab;
	private GameObject[] m_tabs = new GameObject[(int)Tab.NUM];

	/// <summary>
	/// Created here so Start can fill its fields; the container is found by name in Start.
	/// </summary>
	private ItemPurchaseConfirmationMessage m_itemPurchaseConfirmationMessage = new ItemPurchaseConfirmationMessage();

	private CoinPurchaseStatusMessage m_coinPurchaseStatusMessage = new CoinPurchaseStatusMessage();

	/// <summary>
	/// Each slot is filled in Start from the definition with the same index. A slot whose button is
	/// missing from the hierarchy keeps a null container and null labels.
	/// </summary>
	private StoreItemButton[] m_storeItemButtons = new StoreItemButton[NUM_OF_REGULAR_BUTTONS];

	/// <summary>
	/// Found lazily on the first Show and kept from then on.
	/// </summary>
	private StoreManagerBase m_storeManager;

	/// <summary>
	/// Which overlay is open. Show, Hide and SetTab change it, and OnClick dispatches on it.
	/// </summary>
	private MessageType m_currentMessage;
	/// <summary>
	/// Colliders of every UIButton and UIImageButton under this screen, inactive ones included. The
	/// overlays disable all of them to block input and re-enable all of them on close.
	/// </summary>
	private List<Collider> m_buttonColliders = new List<Collider>();

	/// <summary>
	/// Objects that UpdateUpgradesTab shows once a category reaches level 3 or higher.
	/// </summary>
	private GameObject m_capacityUpgradeMaxLabel;
	private GameObject m_rechargeUpgradeMaxLabel;
	private GameObject m_dischargeUpgradeMaxLabel;

	/// <summary>
	/// Size of m_coinsTabLayoutContainers and the exclusive upper bound for the layout value read
	/// in RetrieveAllStoreParamaters.
	/// </summary>
	private const int NUM_OF_COINS_TAB_LAYOUTS = 3;
  /// <summary>
  /// Selects which container of unlimited-battery buttons the coins tab shows. Each value is an
  /// index into m_coinsTabLayoutContainers.
  /// </summary>
  public enum CoinsTabLayout
	{
		ONE_UNLIMITED_BATTERY_OPTION = 0,
		TWO_UNLIIMITED_BATTERY_OPTIONS = 1,
		THREE_UNLIIMITED_BATTERY_OPTIONS = 2,
	};
	/// <summary>
	/// Set from data-manager key COINS_TAB_LAYOUT on every Show and applied when SetTab switches to
	/// COINS.
	/// </summary>
	private CoinsTabLayout m_CoinsTabLayout;

	/// <summary>
	/// Source of remote store parameters, found once in Awake.
	/// </summary>
	private DataManagerBase m_dataManager;
	private BatteryManager m_batteryManager;

  /// <summary>
  /// One slot per unlimited-battery button as it appears in a given layout. The same button name
  /// occurs in several layout containers, so each copy is tracked separately.
  /// </summary>
  public enum LayoutDependentStoreItem
	{
		UNLIMITED_BATTERY_TIMELESS_LAYOUT1,
		UNLIMITED_BATTERY_TIMELESS_LAYOUT2,
		UNLIMITED_BATTERY_SHORT_TIME_LAYOUT2,
		UNLIMITED_BATTERY_SHORT_TIME_LAYOUT3,
		UNLIMITED_BATTERY_MEDIUM_TIME_LAYOUT3,
		UNLIMITED_BATTERY_LONG_TIME_LAYOUT3,
		NUM
	};
	/// <summary>
	/// Filled in Start by searching each layout container for the named button.
	/// </summary>
	private StoreItemButton[] m_LayoutDependentStoreItemButtons = new StoreItemButton[(int)LayoutDependentStoreItem.NUM];
	/// <summary>
	/// Index by CoinsTabLayout. SetTab activates at most one of these containers.
	/// </summary>
	private GameObject[] m_coinsTabLayoutContainers = new GameObject[NUM_OF_COINS_TAB_LAYOUTS];

	//Should match the items in the store code enum
	private string[] inAppPurchaseList = 
	{
		"CoinsPack1", "CoinsPack2", "UnlimitedBattery1", "UnlimitedBattery2", "UnlimitedBattery3", "UnlimitedBatteryTimeless"
	};

	/// <summary>
	/// Which overlay is open: none, the coin-purchase status message, or the item purchase
	/// confirmation.
	/// </summary>
	private enum MessageType
	{
		NONE,
		COIN_PURCHASE_STATUS,
		CONFIRMATION,
	};

	/// <summary>
	/// Resolves the tab objects and the two managers before base.Awake runs. Show and SetTab rely
	/// on these references later.
	/// </summary>
	public override void Awake()
	{
		m_tabs[(int)Tab.UTILITIES] = Utils.FindGameObject(this.transform, "UtilitiesTab");
		m_tabs[(int)Tab.UPGRADES] = Utils.FindGameObject(this.transform, "UpgradesTab");
		m_tabs[(int)Tab.COINS] = Utils.FindGameObject(this.transform, "CoinsTab");

		m_dataManager = FindObjectOfType(typeof(DataManagerBase)) as DataManagerBase;
		m_batteryManager = FindObjectOfType(typeof(BatteryManager)) as BatteryManager;

		// Called last, after this class has found its own references.
		base.Awake();
	}

	/// <summary>
	/// Caches widget references for every store button and both overlays, and collects the button
	/// colliders used to make the overlays modal.
	/// </summary>
	public override void Start()
	{	

		// Finds each regular button by the buttonName of the definition at the same index, so this
		// depends on STORE_ITEM_DEFINITIONS following StoreItem order.
		for (int i = 0; i < NUM_OF_REGULAR_BUTTONS; i++)
		{
			m_storeItemButtons[i] = new StoreItemButton();
			m_storeItemButtons[i].container = Utils.FindGameObject(this.transform, STORE_ITEM_DEFINITIONS[i].buttonName);
			// A button that is absent is skipped, and its labels stay null. InitUtilitiesTab and
			// UpdateCoinsTab still write labels for indices 0–5 and 15–16 without a null check, so
			// those buttons must exist.
			if (m_storeItemButtons[i].container)
			{
				m_storeItemButtons[i].amountLabel = (Utils.FindGameObject(m_storeItemButtons[i].container.transform, "AmountLabel")).GetComponent<UILabel>();
				m_storeItemButtons[i].priceLabel = (Utils.FindGameObject(m_storeItemButtons[i].container.transform, "PriceLabel")).GetComponent<UILabel>();
				// Only some buttons have a TitleLabel child; InitUpgradesTab checks for it before
				// writing.
				if (Utils.FindGameObject(m_storeItemButtons[i].container.transform, "TitleLabel") != null)
				{
					m_storeItemButtons[i].titleLabel = (Utils.FindGameObject(m_storeItemButtons[i].container.transform, "TitleLabel")).GetComponent<UILabel>();
				}
			}
		}

		// Order follows CoinsTabLayout, so a layout value can index this array directly.
		m_coinsTabLayoutContainers[(int)CoinsTabLayout.ONE_UNLIMITED_BATTERY_OPTION] = Utils.FindGameObject(this.transform, "UnlimitedLayout1Container");
		m_coinsTabLayoutContainers[(int)CoinsTabLayout.TWO_UNLIIMITED_BATTERY_OPTIONS] = Utils.FindGameObject(this.transform, "UnlimitedLayout2Container");
		m_coinsTabLayoutContainers[(int)CoinsTabLayout.THREE_UNLIIMITED_BATTERY_OPTIONS] = Utils.FindGameObject(this.transform, "UnlimitedLayout3Container");

		// Every slot gets an object even if its button is not found. UpdateCoinsTab reads
		// button.container.name for every slot, so all six containers must exist.
		for (int i = 0; i < (int)LayoutDependentStoreItem.NUM; ++i)
		{
			m_LayoutDependentStoreItemButtons[i] = new StoreItemButton();
		}
		// Each assignment searches only inside the matching layout container. For example, the
		// timeless button of layout 1 and the one of layout 2 are different objects with the same
		// name.
		m_LayoutDependentStoreItemButtons[(int)LayoutDependentStoreItem.UNLIMITED_BATTERY_TIMELESS_LAYOUT1].container = Utils.FindGameObject(m_coinsTabLayoutContainers[(int)CoinsTabLayout.ONE_UNLIMITED_BATTERY_OPTION].transform, "UnlimitedBatteryTimelessButton");
		m_LayoutDependentStoreItemButtons[(int)LayoutDependentStoreItem.UNLIMITED_BATTERY_TIMELESS_LAYOUT2].container = Utils.FindGameObject(m_coinsTabLayoutContainers[(int)CoinsTabLayout.TWO_UNLIIMITED_BATTERY_OPTIONS].transform, "UnlimitedBatteryTimelessButton");
		m_LayoutDependentStoreItemButtons[(int)LayoutDependentStoreItem.UNLIMITED_BATTERY_SHORT_TIME_LAYOUT2].container = Utils.FindGameObject(m_coinsTabLayoutContainers[(int)CoinsTabLayout.TWO_UNLIIMITED_BATTERY_OPTIONS].transform, "UnlimitedBatteryShortTimeButton");
		m_LayoutDependentStoreItemButtons[(int)LayoutDependentStoreItem.UNLIMITED_BATTERY_SHORT_TIME_LAYOUT3].container = Utils.FindGameObject(m_coinsTabLayoutContainers[(int)CoinsTabLayout.THREE_UNLIIMITED_BATTERY_OPTIONS].transform, "UnlimitedBatteryShortTimeButton");
		m_LayoutDependentStoreItemButtons[(int)LayoutDependentStoreItem.UNLIMITED_BATTERY_MEDIUM_TIME_LAYOUT3].container = Utils.FindGameObject(m_coinsTabLayoutContainers[(int)CoinsTabLayout.THREE_UNLIIMITED_BATTERY_OPTIONS].transform, "UnlimitedBatteryMediumTimeButton");
		m_LayoutDependentStoreItemButtons[(int)LayoutDependentStoreItem.UNLIMITED_BATTERY_LONG_TIME_LAYOUT3].container = Utils.FindGameObject(m_coinsTabLayoutContainers[(int)CoinsTabLayout.THREE_UNLIIMITED_BATTERY_OPTIONS].transform, "UnlimitedBatteryLongTimeButton");
		// Labels are cached only for buttons that were found. TimeDescriptorLabel is optional,
		// which fits the timeless buttons.
		for (int i = 0; i < (int)LayoutDependentStoreItem.NUM; ++i)
		{
			if (m_LayoutDependentStoreItemButtons[i].container)
			{
				m_LayoutDependentStoreItemButtons[i].amountLabel = (Utils.FindGameObject(m_LayoutDependentStoreItemButtons[i].container.transform, "AmountLabel")).GetComponent<UILabel>();
				m_LayoutDependentStoreItemButtons[i].priceLabel = (Utils.FindGameObject(m_LayoutDependentStoreItemButtons[i].container.transform, "PriceLabel")).GetComponent<UILabel>();
				// UpdateCoinsTab writes the time descriptor without a null check for timed
				// products, so timed buttons need this child.
				if (Utils.FindGameObject(m_LayoutDependentStoreItemButtons[i].container.transform, "TimeDescriptorLabel") != null)
				{
					m_LayoutDependentStoreItemButtons[i].timeDescriptorLabel = (Utils.FindGameObject(m_LayoutDependentStoreItemButtons[i].container.transform, "TimeDescriptorLabel")).GetComponent<UILabel>();
				}
			}
		}

		// Both overlays are located by name under this screen. A missing child here would fail
		// when its transform is read.
		m_itemPurchaseConfirmationMessage.container = Utils.FindGameObject(this.transform, "ItemPurchaseConfirmationMessage");
		m_itemPurchaseConfirmationMessage.image = (Utils.FindGameObject(m_itemPurchaseConfirmationMessage.container.transform, "ItemImage")).GetComponent<UISprite>();
		m_itemPurchaseConfirmationMessage.priceLabel = (Utils.FindGameObject(m_itemPurchaseConfirmationMessage.container.transform, "ItemPrice")).GetComponent<UILabel>();
		m_itemPurchaseConfirmationMessage.titleLabel = (Utils.FindGameObject(m_itemPurchaseConfirmationMessage.container.transform, "ItemTitle")).GetComponent<UILabel>();
		m_itemPurchaseConfirmationMessage.descriptionLabel = (Utils.FindGameObject(m_itemPurchaseConfirmationMessage.container.transform, "ItemDescription")).GetComponent<UILabel>();
		m_itemPurchaseConfirmationMessage.buyButton = Utils.FindGameObject(m_itemPurchaseConfirmationMessage.container.transform, "PurchaseBuyButton");
		m_itemPurchaseConfirmationMessage.getMoreCoinsButton = Utils.FindGameObject(m_itemPurchaseConfirmationMessage.container.transform, "PurchaseGetMoreCoinsButton");
		m_itemPurchaseConfirmationMessage.cancelButton = Utils.FindGameObject(m_itemPurchaseConfirmationMessage.container.transform, "PurchaseCancelButton");

		m_coinPurchaseStatusMessage.container = Utils.FindGameObject(this.transform, "CoinPurchaseStatusMessage");
		m_coinPurchaseStatusMessage.label = (Utils.FindGameObject(m_coinPurchaseStatusMessage.container.transform, "MessageLabel")).GetComponent<UILabel>();
		m_coinPurchaseStatusMessage.titleLabel = (Utils.FindGameObject(m_coinPurchaseStatusMessage.container.transform, "MessageTitleLabel")).GetComponent<UILabel>();
		m_coinPurchaseStatusMessage.backButton = Utils.FindGameObject(m_coinPurchaseStatusMessage.container.transform, "MessageBackButton");

		// Refreshes the panel after the widget lookups above.
		m_panel.Refresh();

		m_capacityUpgradeMaxLabel = Utils.FindGameObject(this.transform, "CapacityUpgradeMaxLabel");
		m_rechargeUpgradeMaxLabel = Utils.FindGameObject(this.transform, "RechargeUpgradeMaxLabel");
		m_dischargeUpgradeMaxLabel = Utils.FindGameObject(this.transform, "DischargeUpgradeMaxLabel");

		// Passing true includes inactive children, so colliders on tabs that are currently hidden
		// are also collected.
		UIButton[] uiButtons = transform.gameObject.GetComponentsInChildren<UIButton>(true);
		foreach (UIButton uiButton in uiButtons)
		{
			m_buttonColliders.Add(uiButton.collider);
		}

		UIImageButton[] uiImageButtons = transform.gameObject.GetComponentsInChildren<UIImageButton>(true);
		foreach (UIImageButton uiImageButton in uiImageButtons)
		{
			m_buttonColliders.Add(uiImageButton.collider);
		}

		// base.Start runs after every cache is built.
		base.Start();
	}

	/// <summary>
	/// Subscribes to store manager results while enabled. OnDisable removes the same three
	/// handlers, so a disabled screen receives no callbacks.
	/// </summary>
	public override void OnEnable()
	{
		EventManager.OnStoreRefresh += OnStoreRefresh;
		EventManager.OnStoreItemTransactionComplete += OnStoreItemTransactionComplete;
		EventManager.OnStoreItemTransactionCancelled += OnStoreItemTransactionCancelled;
	}

	/// <summary>
	/// Mirrors OnEnable exactly; a handler left subscribed would be called again on every later
	/// enable.
	/// </summary>
	public override void OnDisable()
	{
		EventManager.OnStoreRefresh -= OnStoreRefresh;
		EventManager.OnStoreItemTransactionComplete -= OnStoreItemTransactionComplete;
		EventManager.OnStoreItemTransactionCancelled -= OnStoreItemTransactionCancelled;
	}

	/// <summary>
	/// Escape acts as a back action regardless of which overlay is open.
	/// </summary>
	public override void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			m_panel.Refresh();
			m_menuManager.Back();
		}
	}

	/*
	 * Convert the inAppPurchaseList -- which has all the correct capitilization for iTunes and Unity ID's,
	 * and convert it into all lower case. This way, it should be able to match whatever StreeProductIdentifier.
	 * Unity brings back and should make things more backwards compatible.
	 */
	public void InitializeInAppPurchaseStore(){
		// Store identifiers are lower-cased here, and GetStoreItemForProductKey compares ignoring
		// case. An identifier returned in either case, such as "coinspack1", still maps to
		// COIN_PACK_1.
		List<String> newList = new List<String>();
		foreach(string s in inAppPurchaseList){
			newList.Add(s.ToLower());
		}
		// Starts the store manager with the lower-cased list. This runs only once, when Show first
		// finds the manager.
		m_storeManager.ManualStart(newList);
	}

	/// <summary>
	/// Prepares the screen each time it opens: it finds the store manager, reloads remote
	/// parameters, refreshes all tab labels, closes any overlay, and selects a tab from param.
	/// </summary>
	public override void Show(string param = null)
	{
		base.Show(param);

		// The manager is looked up and initialised only on the first Show; later calls reuse the
		// cached reference.
		if (m_storeManager == null)
		{
			m_storeManager = FindObjectOfType(typeof(StoreManagerBase)) as StoreManagerBase;

			if (m_storeManager == null)
			{
				Debug.LogError("StoreManger should be included in scene");
			}
			else
			{
				InitializeInAppPurchaseStore();
			}
		}

		// Must run before the Init and Update calls below, because those calls read the prices,
		// amounts and percents it writes into STORE_ITEM_DEFINITIONS.
		RetrieveAllStoreParamaters();
		m_storeManager.Refresh();

		// InitUpgradesTab writes labels, and UpdateUpgradesTab then chooses which tier of each
		// upgrade is visible.
		InitUtilitiesTab();
		InitUpgradesTab();
		UpdateUpgradesTab();
		UpdateCoinsTab();

		// Clears any overlay left from the previous visit and sets m_currentMessage back to NONE.
		HideItemPurchaseConfirmationMessage();
		HideCoinPurchaseStatusMessage();

		// A null or empty param reopens the last tab. Other values are compared
		// case-insensitively, so "coins" selects COINS. Anything else only logs an error and
		// leaves the tab objects as they were.
		if (param == null || param == string.Empty)
		{
			SetTab(m_tab);
		}
		else if (param.ToUpper() == "UTILITIES")
		{
			SetTab(Tab.UTILITIES);
		}
		else if (param.ToUpper() == "UPGRADES")
		{
			SetTab(Tab.UPGRADES);
		}
		else if (param.ToUpper() == "COINS")
		{
			SetTab(Tab.COINS);
		}
		else
		{
			Debug.LogError(string.Format("Invalid param: '{0}'", param));
		}

		// Writes the profile's coin total into the counter label.
		UpdateCoinsCount();
	}

	/// <summary>
	/// Routes clicks by the open overlay. With no overlay open, clicks handle navigation and
	/// purchases; otherwise they go only to the overlay's own buttons.
	/// </summary>
	public override void OnClick(GameObject button)
	{
		base.OnClick(button);

		// The overlays disable every collider except their own buttons, so in the overlay cases
		// only those buttons can normally raise a click.
		switch (m_currentMessage)
		{
		case MessageType.NONE:
			if (button.name == "BackButton")
			{
				m_menuManager.Back();
			}
			else if (button.name == "UtilitiesButton")
			{
				SetTab(Tab.UTILITIES);
			}
			else if (button.name == "UpgradesButton")
			{
				SetTab(Tab.UPGRADES);
			}
			else if (button.name == "CoinsButton")
			{
				SetTab(Tab.COINS);
			}
			else if (m_tab == Tab.COINS)
			{
				// Any other button clicked on the coins tab is treated as a real-money purchase
				// and resolved by name in PurchaseCoinsPack.
				PurchaseCoinsPack(button.name);
			}
			else
			{
				// On the utilities and upgrades tabs, the button name is mapped back to its
				// StoreItem.
				StoreItem item = GetStoreItemForButton(button.name);
        // Only indices 0 to 14 (utilities and upgrades) open the coin-priced confirmation. NONE
        // and the real-money entries are ignored here.
        if (item > StoreItem.NONE && item < StoreItem.COIN_PACK_1)
				{
					ShowItemPurchaseConfirmationMessage(item);
				}
			}
			break;
		// Only the status message's back button is enabled, so its handling depends only on the
		// status type.
		case MessageType.COIN_PURCHASE_STATUS:
			HandleCoinPurchaseStatusMessageClick(button.name);
			break;
		// Buy spends coins and closes the dialog, get-more-coins closes the dialog and jumps to
		// COINS, and any other click (cancel) just closes the dialog.
		case MessageType.CONFIRMATION:
			if (button.name == "PurchaseBuyButton")
			{
				// The item is read before the dialog is hidden. PurchaseItem does not check the
				// balance itself; it relies on the buy button being shown only when coins cover
				// the price.
				PurchaseItem(m_itemPurchaseConfirmationMessage.item);
				HideItemPurchaseConfirmationMessage();
			}
			else if (button.name == "PurchaseGetMoreCoinsButton")
			{
				HideItemPurchaseConfirmationMessage();
				SetTab(Tab.COINS);
			}
			else
			{
				HideItemPurchaseConfirmationMessage();
			}
			break;
		}
	}

	/// <summary>
	/// Lets other code switch tabs through the same SetTab logic, including the status-overlay
	/// checks for COINS.
	/// </summary>
	public void SetTabPublic(Tab tab)
	{
		SetTab(tab);
	}

	/// <summary>
	/// Handles a store manager refresh. On success, product prices are redrawn and a pending
	/// CONNECTING style overlay is closed.
	/// </summary>
	private void OnStoreRefresh(bool success, string msg)
	{
		// Ignored while the screen's object is inactive.
		if (!gameObject.activeSelf)
		{
			return;
		}

		if (success)
		{
			if (m_currentMessage == MessageType.COIN_PURCHASE_STATUS)
			{
				HideCoinPurchaseStatusMessage();
			}
			UpdateCoinsTab();
		}
		else
		{
			// On failure the current tab is applied again, so SetTab re-reads the manager's state
			// and may show NO_CONNECTION or CONNECTING. This also sets m_prevTab to the current
			// tab; on COINS, a later close of the overlay then falls back to UTILITIES.
			SetTab(m_tab);
		}
	}

	/// <summary>
	/// Applies a completed real-money purchase to the profile. Unlike OnStoreRefresh, it has no
	/// active-object check.
	/// </summary>
	private void OnStoreItemTransactionComplete(
		string productIdentifier, string productTitle, int amount, string price, string currencyCode, bool success, string msg)
	{
    
		// Both outcomes change the overlay. Success closes the PURCHASING message; failure
		// replaces it with TRANSACTION_FAILED.
		if (success)
		{
			Debug.Log("Item ID of purchase after transaction complete: " + productIdentifier);
			// Case-insensitive match against productKey. An identifier that matches no entry gives
			// NONE and falls through every branch below.
			StoreItem item = GetStoreItemForProductKey(productIdentifier);
			Debug.Log("Item ID of purchase: " + productIdentifier + ", item Enum: " + item);

			// amount comes from the transaction callback, not from the definition, which holds 1
			// for these entries. A callback amount of 500 adds 500 to both coins and
			// totalCoinsPurchased.
			if (item == StoreItem.COIN_PACK_1 || item == StoreItem.COIN_PACK_2)
			{
				Profile.Instance.player.coins += amount;
				Profile.Instance.player.totalCoinsPurchased += amount;
				EventManager.RaiseOnCoinsAmountChanged(amount);
			}
			else if (item == StoreItem.UNLIMITED_BATTERY_SHORT || item == StoreItem.UNLIMITED_BATTERY_MEDIUM || item == StoreItem.UNLIMITED_BATTERY_LONG)
			{
				// Timed products pass false together with the callback amount to the battery
				// manager.
				BatteryManager batteryManager = FindObjectOfType(typeof(BatteryManager)) as BatteryManager;
				batteryManager.setUnlimitedBatteryOn(false, amount);
			}
			else if (item == StoreItem.UNLIMITED_BATTERY_TIMELESS)
			{
				// The timeless product passes true together with the callback amount.
				BatteryManager batteryManager = FindObjectOfType(typeof(BatteryManager)) as BatteryManager;
				batteryManager.setUnlimitedBatteryOn(true, amount);
			}

			// Reached by every successful transaction, including an unmatched NONE item, and the
			// profile is saved once here.
			Profile.Instance.player.showAds = false;
			Profile.Instance.Save();

			HideCoinPurchaseStatusMessage();
			UpdateCoinsCount();
		}
		else
		{
			// Shows TRANSACTION_FAILED, whose definition includes a back button to close it.
			ShowCoinPurchaseStatusMessage(CoinPurchseStatusMessageType.TRANSACTION_FAILED);
		}
	}

	/// <summary>
	/// Cancelling only removes the overlay, so the screen is usable again. The profile is not
	/// changed.
	/// </summary>
	private void OnStoreItemTransactionCancelled(string productIdentifier, string productTitle, string price, string currencyCode)
	{
		HideCoinPurchaseStatusMessage();
	}

	/// <summary>
	/// Decides what a click on the status overlay does, based on the status currently shown.
	/// </summary>
	private void HandleCoinPurchaseStatusMessageClick(string buttonName)
	{
		switch (m_coinPurchaseStatusMessage.type)
		{
		// CONNECTING and NO_CONNECTION leave the coins tab. UPGRADES is restored if it was the
		// previous tab; any other previous tab, COINS included, leads to UTILITIES.
		case CoinPurchseStatusMessageType.CONNECTING:
			HideCoinPurchaseStatusMessage();
			if (m_prevTab == Tab.UPGRADES)
			{
				SetTab(Tab.UPGRADES);
			}
			else
			{
				SetTab(Tab.UTILITIES);
			}
			break;
		// Clicks are ignored, so the PURCHASING overlay stays until a transaction complete or
		// cancelled event closes it.
		case CoinPurchseStatusMessageType.PURCHASING:
			break;
		case CoinPurchseStatusMessageType.NO_CONNECTION:
			HideCoinPurchaseStatusMessage();
			if (m_prevTab == Tab.UPGRADES)
			{
				SetTab(Tab.UPGRADES);
			}
			else
			{
				SetTab(Tab.UTILITIES);
			}
			break;
		// The overlay closes, and the player stays on the coins tab and can try again.
		case CoinPurchseStatusMessageType.TRANSACTION_FAILED:
			HideCoinPurchaseStatusMessage();
			break;
		}
	}

	/// <summary>
	/// Resolves the clicked button to its definition and asks the store manager to buy that entry's
	/// productKey.
	/// </summary>
	private void PurchaseCoinsPack(string buttonName)
	{
		StoreItem item = GetStoreItemForButton(buttonName);
		// The overlay is shown before Purchase is called, so input is blocked even if the result
		// arrives at once.
		ShowCoinPurchaseStatusMessage(CoinPurchseStatusMessageType.PURCHASING);
		m_storeManager.Purchase(STORE_ITEM_DEFINITIONS[(int)item].productKey);
	}

	/// <summary>
	/// Spends coins on a utility or upgrade, updates the profile, raises analytics and coin events,
	/// then saves. Items outside the three ranges below change nothing except the save and the
	/// counter refresh.
	/// </summary>
	private void PurchaseItem(StoreItem item)
	{
    string itemIdentifier = string.Empty;
		int itemAmount = 0;
		// price and amount are the values last loaded by RetrieveAllStoreParamaters.
		StoreItemDefinition definition = STORE_ITEM_DEFINITIONS[(int)item];

    // Packs add their amount to the stock. With the default table, BATTERY_PACK_1 adds 3 packs and
    // costs 900, so 1000 coins become 100 and the identifier is "BatteryPackOf3".
    if (item >= StoreItem.BATTERY_PACK_1 && item <= StoreItem.BATTERY_PACK_3)
		{
			// itemAmount below is the new total after this addition, not the pack size.
			Profile.Instance.batteries.rechargePacks += definition.amount;
			Profile.Instance.player.coins -= definition.price;

			// The identifier carries the pack size, so different sizes report different
			// identifiers.
			itemIdentifier = "BatteryPackOf" + definition.amount.ToString();
			itemAmount = Profile.Instance.batteries.rechargePacks;

			EventManager.RaiseOnUtilityItemPurchased(item, itemIdentifier, definition.price.ToString(), itemAmount.ToString());
			EventManager.RaiseOnCoinsAmountChanged(-definition.price);
		}
    else if (item >= StoreItem.LIGHTNING_STORM_PACK_1 && item <= StoreItem.LIGHTNING_STORM_PACK_3)
		{
			Profile.Instance.lightningStorms.count += definition.amount;
			Profile.Instance.player.coins -= definition.price;

			itemIdentifier = "LightningPackOf" + definition.amount.ToString();
			itemAmount = Profile.Instance.lightningStorms.count;

			EventManager.RaiseOnUtilityItemPurchased(item, itemIdentifier, definition.price.ToString(), itemAmount.ToString());
			EventManager.RaiseOnCoinsAmountChanged(-definition.price);
		}
    else if (item >= StoreItem.DISCHARGE_UPGRADE_1 && item <= StoreItem.DISCHARGE_UPGRADE_3)
		{
			// Each upgrade purchase raises the level by one, whichever tier was bought. The tier
			// number in the identifier is its offset in the range plus one; for example,
			// DISCHARGE_UPGRADE_2 gives "DischargeRateUpgrade2".
			Profile.Instance.batteries.dischargeUpgrade += 1;
			Profile.Instance.player.coins -= definition.price;
			// UpdateUpgradesTab then shows the next tier's button, or the max label once the level
			// reaches 3.
			itemIdentifier = "DischargeRateUpgrade" + ((int)(item - StoreItem.DISCHARGE_UPGRADE_1) + 1).ToString();

			EventManager.RaiseOnUpgradeItemPurchased(item, itemIdentifier, definition.price.ToString());
			EventManager.RaiseOnCoinsAmountChanged(-definition.price);

			UpdateUpgradesTab();
			m_panel.Refresh();
		}
    else if (item >= StoreItem.RECHARGE_UPGRADE_1 && item <= StoreItem.RECHARGE_UPGRADE_3)
		{
			Profile.Instance.batteries.rechargeUpgrade += 1;
			Profile.Instance.player.coins -= definition.price;
			itemIdentifier = "RechargeRateUpgrade" + ((int)(item - StoreItem.RECHARGE_UPGRADE_1) + 1).ToString();

			EventManager.RaiseOnUpgradeItemPurchased(item, itemIdentifier, definition.price.ToString());
			EventManager.RaiseOnCoinsAmountChanged(-definition.price);

			UpdateUpgradesTab();
			m_panel.Refresh();
		}
    else if (item >= StoreItem.CAPACITY_UPGRADE_1 && item <= StoreItem.CAPACITY_UPGRADE_3)
		{
			Profile.Instance.batteries.capacityUpgrade += 1;
			Profile.Instance.player.coins -= definition.price;
			itemIdentifier = "CapacityUpgrade" + ((int)(item - StoreItem.CAPACITY_UPGRADE_1) + 1).ToString();

			EventManager.RaiseOnUpgradeItemPurchased(item, itemIdentifier, definition.price.ToString());
			EventManager.RaiseOnCoinsAmountChanged(-definition.price);

			UpdateUpgradesTab();
			m_panel.Refresh();
		}

		// Saved once after whichever branch ran.
		Profile.Instance.Save();
		UpdateCoinsCount();
	}

	/// <summary>
	/// Opens the modal dialog for a coin-priced item. All button colliders are disabled, and then
	/// only the dialog's three buttons are enabled again.
	/// </summary>
	private void ShowItemPurchaseConfirmationMessage(StoreItem item)
	{
		// The collider list also holds the dialog's own buttons, which is why they are re-enabled
		// explicitly below.
		foreach (Collider buttonCollider in m_buttonColliders)
		{
			buttonCollider.enabled = false;
		}

		NGUITools.SetActive(m_itemPurchaseConfirmationMessage.container, true);
		StoreItemDefinition definition = STORE_ITEM_DEFINITIONS[(int)item];
		m_itemPurchaseConfirmationMessage.item = item;
		m_itemPurchaseConfirmationMessage.image.spriteName = definition.imageName;
		m_itemPurchaseConfirmationMessage.image.MakePixelPerfect();
		m_itemPurchaseConfirmationMessage.priceLabel.text = string.Format("{0:n0}", definition.price);
		m_itemPurchaseConfirmationMessage.titleLabel.text = StringManager.Instance.GetString(definition.titleStringID);
		m_itemPurchaseConfirmationMessage.descriptionLabel.text = string.Format(StringManager.Instance.GetString(definition.descriptionStringID), definition.percent);

		// Must follow the loop above, or the dialog's buttons would stay disabled.
		m_itemPurchaseConfirmationMessage.buyButton.collider.enabled = true;
		m_itemPurchaseConfirmationMessage.getMoreCoinsButton.collider.enabled = true;
		m_itemPurchaseConfirmationMessage.cancelButton.collider.enabled = true;

		// Exactly one of buy or get-more-coins is active. With 1400 coins and a price of 1500,
		// only get-more-coins appears; with 1500 coins, only buy appears.
		NGUITools.SetActive(m_itemPurchaseConfirmationMessage.buyButton, Profile.Instance.player.coins >= definition.price);
		NGUITools.SetActive(m_itemPurchaseConfirmationMessage.getMoreCoinsButton, Profile.Instance.player.coins < definition.price);

		// OnClick now routes clicks to the CONFIRMATION branch.
		m_currentMessage = MessageType.CONFIRMATION;

		m_panel.Refresh();
	}

	/// <summary>
	/// Re-enables every collected collider and closes the dialog. It is also called when no dialog
	/// is open (from Show and SetTab), which then just resets input.
	/// </summary>
	private void HideItemPurchaseConfirmationMessage()
	{
		foreach (Collider buttonCollider in m_buttonColliders)
		{
			buttonCollider.enabled = true;
		}

		NGUITools.SetActive(m_itemPurchaseConfirmationMessage.container, false);
		m_currentMessage = MessageType.NONE;
	}

	/// <summary>
	/// Shows a status overlay for the given type. It blocks all buttons and re-enables only the
	/// overlay's back button when the definition asks for one.
	/// </summary>
	private void ShowCoinPurchaseStatusMessage(CoinPurchseStatusMessageType type)
	{
		foreach (Collider buttonCollider in m_buttonColliders)
		{
			buttonCollider.enabled = false;
		}

		m_coinPurchaseStatusMessage.type = type;

		// CONNECTING and PURCHASING have showButton false, so no back button is shown for them.
		if (COIN_PURCHASE_STATUS_MESSAGE_DEFINITIONS[(int)type].showButton)
		{
			m_coinPurchaseStatusMessage.backButton.SetActive(true);
			m_coinPurchaseStatusMessage.backButton.collider.enabled = true;
		}
		else
		{
			m_coinPurchaseStatusMessage.backButton.SetActive(false);
		}

		// Empty string IDs give empty text instead of a lookup, which is how CONNECTING and
		// PURCHASING end up with no title.
		m_coinPurchaseStatusMessage.label.text = COIN_PURCHASE_STATUS_MESSAGE_DEFINITIONS[(int)type].textStringID == string.Empty ? string.Empty :
			StringManager.Instance.GetString(COIN_PURCHASE_STATUS_MESSAGE_DEFINITIONS[(int)type].textStringID);
		m_coinPurchaseStatusMessage.titleLabel.text = COIN_PURCHASE_STATUS_MESSAGE_DEFINITIONS[(int)type].titleStringID == string.Empty ? string.Empty :
			StringManager.Instance.GetString(COIN_PURCHASE_STATUS_MESSAGE_DEFINITIONS[(int)type].titleStringID);

		m_coinPurchaseStatusMessage.container.SetActive(true);
		m_coinPurchaseStatusMessage.label.gameObject.SetActive(true);

		m_panel.Refresh();
		// Set last, after the overlay is visible.
		m_currentMessage = MessageType.COIN_PURCHASE_STATUS;
	}

	/// <summary>
	/// Re-enables every collected collider, hides the overlay and clears m_currentMessage, even if
	/// the confirmation dialog was the overlay that was open.
	/// </summary>
	private void HideCoinPurchaseStatusMessage()
	{
		foreach (Collider buttonCollider in m_buttonColliders)
		{
			buttonCollider.enabled = true;
		}

		m_coinPurchaseStatusMessage.container.SetActive(false);
		m_currentMessage = MessageType.NONE;
	}

	/// <summary>
	/// Switches the visible tab and applies tab-specific side effects. The old tab is recorded
	/// first, so m_prevTab always holds the tab before this call, even if it is the same tab.
	/// </summary>
	private void SetTab(Tab tab)
	{
		m_prevTab = m_tab;
		m_tab = tab;

		switch (tab)
		{
		case Tab.UTILITIES:
			// Leaving for UTILITIES closes any confirmation dialog.
			HideItemPurchaseConfirmationMessage();
			NGUITools.SetActive(m_tabs[(int)Tab.UTILITIES], true);
			NGUITools.SetActive(m_tabs[(int)Tab.UPGRADES], false);
			NGUITools.SetActive(m_tabs[(int)Tab.COINS], false);
			break;
		case Tab.UPGRADES:
			// UPGRADES closes any status overlay and redraws which upgrade tiers are visible.
			HideCoinPurchaseStatusMessage();
			NGUITools.SetActive(m_tabs[(int)Tab.UTILITIES], false);
			NGUITools.SetActive(m_tabs[(int)Tab.UPGRADES], true);
			NGUITools.SetActive(m_tabs[(int)Tab.COINS], false);
			UpdateUpgradesTab();
			break;
		case Tab.COINS:
			NGUITools.SetActive(m_tabs[(int)Tab.UTILITIES], false);
			NGUITools.SetActive(m_tabs[(int)Tab.UPGRADES], false);
			NGUITools.SetActive(m_tabs[(int)Tab.COINS], true);

			// With timeless unlimited battery active, every layout container is hidden. Otherwise
			// only the container at index m_CoinsTabLayout is shown; with layout 2, only the third
			// container is shown.
			for (int i = 0; i < NUM_OF_COINS_TAB_LAYOUTS; ++i)
			{
				// The battery manager's current state is read for each container.
				if (m_batteryManager.UnlimitedBatteryCurrentState != BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_TIMELESS)
				{
					m_coinsTabLayoutContainers[i].SetActive(i == (int)m_CoinsTabLayout);
					m_panel.Refresh();
				}
				else
				{
					m_coinsTabLayoutContainers[i].SetActive(false);
					m_panel.Refresh();
				}
			}
			// A store that is not supported shows NO_CONNECTION, and one that is still refreshing
			// shows CONNECTING. Any other state opens the tab with no overlay.
			if (m_storeManager.state == StoreManagerBase.State.NOT_SUPPORTED)
			{
				ShowCoinPurchaseStatusMessage(CoinPurchseStatusMessageType.NO_CONNECTION);
			}
			else if (m_storeManager.state == StoreManagerBase.State.REFRESHING)
			{
				ShowCoinPurchaseStatusMessage(CoinPurchseStatusMessageType.CONNECTING);
			}
			break;
		}
	}

	/// <summary>
	/// Shows the coin total with group separators from the current culture; 12500 becomes "12,500"
	/// under an English culture.
	/// </summary>
	private void UpdateCoinsCount()
	{
		SetLabelText("CoinCounterValue", string.Format("{0:n0}", Profile.Instance.player.coins));
	}

	/// <summary>
	/// Writes price and amount labels for the six utility buttons, indices 0 to 5.
	/// </summary>
	private void InitUtilitiesTab()
	{
    for (int i = (int)StoreItem.BATTERY_PACK_1; i <= (int)StoreItem.LIGHTNING_STORM_PACK_3; i++)
		{
			m_storeItemButtons[i].priceLabel.text = string.Format("{0:n0}", STORE_ITEM_DEFINITIONS[i].price);
			// The amount has an "x" prefix, so an amount of 3 is shown as "x3".
			m_storeItemButtons[i].amountLabel.text = string.Format("x{0}", STORE_ITEM_DEFINITIONS[i].amount);
		}

	}

	/// <summary>
	/// Writes the caption-and-percent title and the price on each upgrade button that has a title
	/// label.
	/// </summary>
	private void InitUpgradesTab()
	{
    for (int i = (int)StoreItem.CAPACITY_UPGRADE_1; i <= (int)StoreItem.DISCHARGE_UPGRADE_3; i++)
		{
			// Buttons without a cached title label are skipped entirely, price included.
			if (m_storeItemButtons[i] != null && m_storeItemButtons[i].titleLabel != null)
			{
				string caption = StringManager.Instance.GetString(STORE_ITEM_DEFINITIONS[i].captionStringID);
				// The title is the localised caption followed directly by percent and "%". A
				// percent of 10 appends "10%" to the caption.
				m_storeItemButtons[i].titleLabel.text = (caption + STORE_ITEM_DEFINITIONS[i].percent + "%");
				m_storeItemButtons[i].priceLabel.text = (string.Format("{0:n0}", STORE_ITEM_DEFINITIONS[i].price));
			}
		}
	}

	/// <summary>
	/// For each upgrade category, shows only the button for the next tier to buy, and the max label
	/// from level 3 up.
	/// </summary>
	private void UpdateUpgradesTab()
	{
    for (int i = (int)StoreItem.CAPACITY_UPGRADE_1; i <= (int)StoreItem.CAPACITY_UPGRADE_3; i++)
		{
      int upgradeIndex = (i - (int)StoreItem.CAPACITY_UPGRADE_1);
			// Tier i is visible only when the profile level equals its offset. With
			// capacityUpgrade at 1, only CAPACITY_UPGRADE_2 is shown; at 3, no capacity tier
			// matches and the max label appears instead.
			NGUITools.SetActive(m_storeItemButtons[i].container, Profile.Instance.batteries.capacityUpgrade == upgradeIndex);
		}

		// The same pattern repeats below for recharge and discharge, each driven by its own
		// profile level.
		NGUITools.SetActive(m_capacityUpgradeMaxLabel, Profile.Instance.batteries.capacityUpgrade >= 3);

    for (int i = (int)StoreItem.RECHARGE_UPGRADE_1; i <= (int)StoreItem.RECHARGE_UPGRADE_3; i++)
		{
      int upgradeIndex = (i - (int)StoreItem.RECHARGE_UPGRADE_1);
			NGUITools.SetActive(m_storeItemButtons[i].container, Profile.Instance.batteries.rechargeUpgrade == upgradeIndex);
		}

		NGUITools.SetActive(m_rechargeUpgradeMaxLabel, Profile.Instance.batteries.rechargeUpgrade >= 3);

    for (int i = (int)StoreItem.DISCHARGE_UPGRADE_1; i <= (int)StoreItem.DISCHARGE_UPGRADE_3; i++)
		{
      int upgradeIndex = (i - (int)StoreItem.DISCHARGE_UPGRADE_1);
			NGUITools.SetActive(m_storeItemButtons[i].container, Profile.Instance.batteries.dischargeUpgrade == upgradeIndex);
		}

		NGUITools.SetActive(m_dischargeUpgradeMaxLabel, Profile.Instance.batteries.dischargeUpgrade >= 3);
	}

	/// <summary>
	/// Fills real-money prices and amounts from the store manager's products, showing "?" for any
	/// product not loaded yet.
	/// </summary>
	private void UpdateCoinsTab()
	{
    for (int i = (int)StoreItem.COIN_PACK_1; i <= (int)StoreItem.COIN_PACK_2; i++)
		{
			StoreItemButton button = m_storeItemButtons[i];
			StoreProduct product = m_storeManager.GetProduct(STORE_ITEM_DEFINITIONS[i].productKey);

			// GetProduct can return null, for example before a refresh has succeeded.
			// OnStoreRefresh calls this method again after a successful refresh.
			if (product == null)
			{
				button.priceLabel.text = "?";
				button.amountLabel.text = "?";
			}
			else
			{
				button.priceLabel.text = product.formattedPrice;
				button.amountLabel.text = "x" + string.Format("{0:n0}", product.amount);
			}
		}

		// Every layout copy is updated, including copies in hidden layouts, so switching layouts
		// needs no redraw.
		for (int i = 0; i < (int)LayoutDependentStoreItem.NUM; ++i)
		{
			StoreItemButton button = m_LayoutDependentStoreItemButtons[i];
			StoreProduct product = null;
			
			// The products that are dependent on the layout follow the regular buttons in STORE_ITEM_DEFINITIONS.
			// The product is picked by the name of the button.
			switch (button.container.name)
			{
				case "UnlimitedBatteryShortTimeButton":
					product = m_storeManager.GetProduct(STORE_ITEM_DEFINITIONS[(int)StoreItem.UNLIMITED_BATTERY_SHORT].productKey);
					break;
				case "UnlimitedBatteryMediumTimeButton":
					product = m_storeManager.GetProduct(STORE_ITEM_DEFINITIONS[(int)StoreItem.UNLIMITED_BATTERY_MEDIUM].productKey);
					break;
				case "UnlimitedBatteryLongTimeButton":
					product = m_storeManager.GetProduct(STORE_ITEM_DEFINITIONS[(int)StoreItem.UNLIMITED_BATTERY_LONG].productKey);
					break;
				case "UnlimitedBatteryTimelessButton":
					product = m_storeManager.GetProduct(STORE_ITEM_DEFINITIONS[(int)StoreItem.UNLIMITED_BATTERY_TIMELESS].productKey);
					break;
			}
			
			if (product == null)
			{
				button.priceLabel.text = "?";
				button.amountLabel.text = "?";
				// Only this null path checks the time descriptor label. Timeless buttons may lack
				// one.
				if (button.timeDescriptorLabel)
				{
					button.timeDescriptorLabel.text = string.Empty;
				}
			}
			else
			{
				button.priceLabel.text = product.formattedPrice;
				// The timeless product shows a localised "unlimited" text in place of a number and
				// leaves the time descriptor unchanged.
				if (button.container.name == "UnlimitedBatteryTimelessButton")
				{
					button.amountLabel.text = StringManager.Instance.GetString("MENU_STORE_UNLIMITED_BATTERY_AMOUNT_UNLIMITED");
				}
				else
				{
					button.amountLabel.text = product.amount.ToString();
					// An amount of 1 uses the singular day string; any other amount, such as 7,
					// uses the plural.
					if (product.amount == 1)
					{
						button.timeDescriptorLabel.text = StringManager.Instance.GetString("MENU_STORE_UNLIMITED_BATTERY_TIME_DESCRIPTOR_DAY");
					}
					else
					{
						button.timeDescriptorLabel.text = StringManager.Instance.GetString("MENU_STORE_UNLIMITED_BATTERY_TIME_DESCRIPTOR_DAYS");
					}
				}
			}
		}
	}

	/// <summary>
	/// Linear search through STORE_ITEM_DEFINITIONS by buttonName. The first match wins, and a name
	/// that matches no entry, such as a tab button, gives NONE.
	/// </summary>
	private StoreItem GetStoreItemForButton(string buttonName)
	{
    // Starts at index 0, which is BATTERY_PACK_1, and runs up to NUM, so every definition is
    // checked.
    for (int i = (int)StoreItem.BATTERY_PACK_1; i < (int)StoreItem.NUM; i++)
		{
			if (buttonName == STORE_ITEM_DEFINITIONS[i].buttonName)
			{
        return (StoreItem)i;
			}
		}

		// Callers must handle NONE; OnClick does so with its range check.
		return StoreItem.NONE;
	}

	/// <summary>
	/// Maps a store identifier back to its StoreItem, ignoring case, because the identifiers were
	/// registered lower-cased in InitializeInAppPurchaseStore.
	/// </summary>
	private StoreItem GetStoreItemForProductKey(string productKey)
	{
    for (int i = (int)StoreItem.BATTERY_PACK_1; i < (int)StoreItem.NUM; ++i)
		{
			// Entries whose productKey is null never match, so only the six real-money entries can
			// be found.
			if (productKey.Equals(STORE_ITEM_DEFINITIONS[i].productKey, System.StringComparison.InvariantCultureIgnoreCase))
			{
				return (StoreItem)i;
			}
		}
		
		return StoreItem.NONE;
	}

	/// <summary>
	/// Refreshes the coins-tab layout and the coin-priced item parameters from the data manager on
	/// every Show. The defaults passed in are the same as the static initial values. The hard-coded
	/// indices 0 to 14 follow StoreItem order.
	/// </summary>
	private void RetrieveAllStoreParamaters()
	{
		BatteryManager batteryManager = FindObjectOfType(typeof(BatteryManager)) as BatteryManager;

		// Layout to use in the coins tab 
		int coinsTabLayoutFromSharedPrefs = m_dataManager.GetInt("COINS_TAB_LAYOUT", 0);
		// Only values 0, 1 and 2 are accepted. A stored value of 5 or -1 falls back to
		// ONE_UNLIMITED_BATTERY_OPTION.
		if (coinsTabLayoutFromSharedPrefs >= ((int)CoinsTabLayout.ONE_UNLIMITED_BATTERY_OPTION) && coinsTabLayoutFromSharedPrefs < NUM_OF_COINS_TAB_LAYOUTS)
		{
			m_CoinsTabLayout = (CoinsTabLayout)coinsTabLayoutFromSharedPrefs;
		}
		else
		{
			m_CoinsTabLayout = CoinsTabLayout.ONE_UNLIMITED_BATTERY_OPTION;
		}

		// Battery Pack
		STORE_ITEM_DEFINITIONS[0].price = m_dataManager.GetInt("BATTERY_PACK_1_PRICE", 900);
		// Amounts are read only for utilities. Upgrades keep amount 1, and PurchaseItem raises an
		// upgrade level by one whatever the amount is.
		STORE_ITEM_DEFINITIONS[0].amount = m_dataManager.GetInt("BATTERY_PACK_1_AMOUNT", 3);
		STORE_ITEM_DEFINITIONS[0].isSale = m_dataManager.GetBool("BATTERY_PACK_1_ISSALE", false);

		STORE_ITEM_DEFINITIONS[1].price = m_dataManager.GetInt("BATTERY_PACK_2_PRICE", 1300);
		STORE_ITEM_DEFINITIONS[1].amount = m_dataManager.GetInt("BATTERY_PACK_2_AMOUNT", 5);
		STORE_ITEM_DEFINITIONS[1].isSale = m_dataManager.GetBool("BATTERY_PACK_2_ISSALE", false);

		STORE_ITEM_DEFINITIONS[2].price = m_dataManager.GetInt("BATTERY_PACK_3_PRICE", 2500);
		STORE_ITEM_DEFINITIONS[2].amount = m_dataManager.GetInt("BATTERY_PACK_3_AMOUNT", 10);
		STORE_ITEM_DEFINITIONS[2].isSale = m_dataManager.GetBool("BATTERY_PACK_3_ISSALE", false);

		// Lightning Pack
		STORE_ITEM_DEFINITIONS[2].price = m_dataManager.GetInt("BATTERY_PACK_3_PRICE", 2500);
		STORE_ITEM_DEFINITIONS[2].amount = m_dataManager.GetInt("BATTERY_PACK_3_AMOUNT", 10);
		STORE_ITEM_DEFINITIONS[2].isSale = m_dataManager.GetBool("BATTERY_PACK_3_ISSALE", false);

		STORE_ITEM_DEFINITIONS[3].price = m_dataManager.GetInt("LIGHTNING_STORM_PACK_1_PRICE", 2000);
		STORE_ITEM_DEFINITIONS[3].amount = m_dataManager.GetInt("LIGHTNING_STORM_PACK_1_AMOUNT", 1);
		STORE_ITEM_DEFINITIONS[3].isSale = m_dataManager.GetBool("LIGHTNING_STORM_PACK_1_ISSALE", false);

		STORE_ITEM_DEFINITIONS[4].price = m_dataManager.GetInt("LIGHTNING_STORM_PACK_2_PRICE", 5000);
		STORE_ITEM_DEFINITIONS[4].amount = m_dataManager.GetInt("LIGHTNING_STORM_PACK_2_AMOUNT", 3);
		STORE_ITEM_DEFINITIONS[4].isSale = m_dataManager.GetBool("LIGHTNING_STORM_PACK_2_ISSALE", false);

		STORE_ITEM_DEFINITIONS[5].price = m_dataManager.GetInt("LIGHTNING_STORM_PACK_3_PRICE", 6000);
		STORE_ITEM_DEFINITIONS[5].amount = m_dataManager.GetInt("LIGHTNING_STORM_PACK_3_AMOUNT", 5);
		STORE_ITEM_DEFINITIONS[5].isSale = m_dataManager.GetBool("LIGHTNING_STORM_PACK_3_ISSALE", false);

		// Upgrades Tab
		STORE_ITEM_DEFINITIONS[6].price = m_dataManager.GetInt("CAPACITY_UPGRADE_1_PRICE", 600);
		STORE_ITEM_DEFINITIONS[6].isSale = m_dataManager.GetBool("CAPACITY_UPGRADE_1_ISSALE", false);
		// Upgrade percents come from the battery manager for levels 1, 2 and 3 and are not
		// configurable through the data manager.
		STORE_ITEM_DEFINITIONS[6].percent = batteryManager.capacityUpgradeLevelPercernt(1);

		STORE_ITEM_DEFINITIONS[7].price = m_dataManager.GetInt("CAPACITY_UPGRADE_2_PRICE", 1500);
		STORE_ITEM_DEFINITIONS[7].isSale = m_dataManager.GetBool("CAPACITY_UPGRADE_2_ISSALE", false);
		STORE_ITEM_DEFINITIONS[7].percent = batteryManager.capacityUpgradeLevelPercernt(2);

		STORE_ITEM_DEFINITIONS[8].price = m_dataManager.GetInt("CAPACITY_UPGRADE_3_PRICE", 2500);
		STORE_ITEM_DEFINITIONS[8].isSale = m_dataManager.GetBool("CAPACITY_UPGRADE_3_ISSALE", false);
		STORE_ITEM_DEFINITIONS[8].percent = batteryManager.capacityUpgradeLevelPercernt(3);

		STORE_ITEM_DEFINITIONS[9].price = m_dataManager.GetInt("RECHARGE_UPGRADE_1_PRICE", 800);
		STORE_ITEM_DEFINITIONS[9].isSale = m_dataManager.GetBool("RECHARGE_UPGRADE_1_ISSALE", false);
		STORE_ITEM_DEFINITIONS[9].percent = batteryManager.rechargeUpgradeLevelPercent(1);

		STORE_ITEM_DEFINITIONS[10].price = m_dataManager.GetInt("RECHARGE_UPGRADE_2_PRICE", 1500);
		STORE_ITEM_DEFINITIONS[10].isSale = m_dataManager.GetBool("RECHARGE_UPGRADE_2_ISSALE", false);
		STORE_ITEM_DEFINITIONS[10].percent = batteryManager.rechargeUpgradeLevelPercent(2);

		STORE_ITEM_DEFINITIONS[11].price = m_dataManager.GetInt("RECHARGE_UPGRADE_3_PRICE", 2200);
		STORE_ITEM_DEFINITIONS[11].isSale = m_dataManager.GetBool("RECHARGE_UPGRADE_3_ISSALE", false);
		STORE_ITEM_DEFINITIONS[11].percent = batteryManager.rechargeUpgradeLevelPercent(3);

		STORE_ITEM_DEFINITIONS[12].price = m_dataManager.GetInt("DISCHARGE_UPGRADE_1_PRICE", 800);
		STORE_ITEM_DEFINITIONS[12].isSale = m_dataManager.GetBool("DISCHARGE_UPGRADE_1_ISSALE", false);
		STORE_ITEM_DEFINITIONS[12].percent = batteryManager.dischargeUpgradeLevelPercent(1);

		STORE_ITEM_DEFINITIONS[13].price = m_dataManager.GetInt("DISCHARGE_UPGRADE_2_PRICE", 1500);
		STORE_ITEM_DEFINITIONS[13].isSale = m_dataManager.GetBool("DISCHARGE_UPGRADE_2_ISSALE", false);
		STORE_ITEM_DEFINITIONS[13].percent = batteryManager.dischargeUpgradeLevelPercent(2);

		STORE_ITEM_DEFINITIONS[14].price = m_dataManager.GetInt("DISCHARGE_UPGRADE_3_PRICE", 2200);
		STORE_ITEM_DEFINITIONS[14].isSale = m_dataManager.GetBool("DISCHARGE_UPGRADE_3_ISSALE", false);
		STORE_ITEM_DEFINITIONS[14].percent = batteryManager.dischargeUpgradeLevelPercent(3);
    }
}
