/*
 * Tracks a battery charge that drains while a powered energy source has neighbours and refills
 * over real time when the source is not powered with a positive degree. The charge and last update
 * time are written to Profile.Instance.batteries every frame. Capacity, recharge and discharge
 * come from four-entry tables that RetrieveBatteriesInfo builds from DataManagerBase values,
 * indexed by upgrade levels clamped from the profile; these tables hold only zeros until
 * InitBatteryManager runs. Start, data manager initialization, a profile reset and the store
 * opening all rebuild the tables and state, and a battery upgrade purchase re-reads the levels and
 * refills. An unlimited-battery mode, either timeless or with an expiry, suspends discharge.
 */
using UnityEngine;
using System;
public class BatteryManager : MonoBehaviour
{
    public const int CAPACITY_UPGRADES_MAX = 4;
    public const int DISCHARGE_RATE_UPGRADES_MAX = 4;
    public const int RECHARGE_RATE_UPGRADES_MAX = 4;
	public const float LOW_CHARGE_THRESHOLD = 20;
    public const float CRITICAL_CHARGE_THRESHOLD = 5;
    /// <summary>
    /// Minimum gap in seconds between two recharge packs; UseRechargePack requires the elapsed time
    /// to be strictly greater than this.
    /// </summary>
    private const float RECHARGE_PACK_USE_DELAY = 1.0f;

    /// <summary>
    /// Indices into CAPACITY, RECHARGE_RATE and DISCHARGE_RATE, clamped to 0 to 3 wherever they are
    /// loaded from the profile.
    /// </summary>
    private int m_capacityUpgrade, m_rechargeUpgrade, m_dischargeUpgrade;
    public AudioClip m_rechargeSound;
    public AudioClip m_criticalSound;
	private float m_charge;
    /// <summary>
    /// m_lastRechargePackUsed starts at creation time, so no pack can be used within the first
    /// second after the component is created.
    /// </summary>
    private DateTime m_lastUpdate = DateTime.Now, m_lastRechargePackUsed = DateTime.Now;
    private EnergySource m_energySource;

    private TimeSpan m_timeLeftForUnlimitedBattery;
    private DataManagerBase m_dataManager;

    /// <summary>
    /// Each index is an upgrade level, with index 0 as the base value; every entry is zero until
    /// RetrieveBatteriesInfo fills it.
    /// </summary>
    private readonly float[] CAPACITY = new float[CAPACITY_UPGRADES_MAX];
    private readonly float[] DISCHARGE_RATE = new float[DISCHARGE_RATE_UPGRADES_MAX];
    private readonly float[] RECHARGE_RATE = new float[RECHARGE_RATE_UPGRADES_MAX];

    private int m_UnlimitedBatteryTotalDays = 14;

    public void Awake()
    {
        if (gameObject.GetComponentInChildren<AudioSource>() == null)
            gameObject.AddComponent<AudioSource>();

        // Found in Awake so it is available before Start calls RetrieveBatteriesInfo, which reads
        // every table value from it.
        m_dataManager = (DataManagerBase)FindObjectOfType(typeof(DataManagerBase));
    }

    public void Start()
    {
        m_energySource = FindObjectOfType(typeof(EnergySource)) as EnergySource;
        InitBatteryManager();
    }

    public void InitParamaters()
    {
        // Because the saved timestamp is loaded, the first recharging UpdateRecharge credits all
        // the time since the last saved frame, including time the game was not running.
        m_lastUpdate = Profile.Instance.batteries.lastUpdate;

        m_capacityUpgrade = Mathf.Clamp(Profile.Instance.batteries.capacityUpgrade, 0, CAPACITY.Length - 1);
        m_rechargeUpgrade = Mathf.Clamp(Profile.Instance.batteries.rechargeUpgrade, 0, RECHARGE_RATE.Length - 1);
        m_dischargeUpgrade = Mathf.Clamp(Profile.Instance.batteries.dischargeUpgrade, 0, DISCHARGE_RATE.Length - 1);

        // Clamping against the current capacity cuts a saved charge down when the data manager now
        // gives a smaller capacity.
        m_charge = Mathf.Clamp(Profile.Instance.batteries.charge, 0, CAPACITY[m_capacityUpgrade]);

        m_timeLeftForUnlimitedBattery = GetTimeLeftForUnlimittedBattery();
    }

    public void OnEnable()
    {
        // Unity calls OnEnable before Start, so on the first enable the tables are still zero and
        // the charge clamps to 0. Start then calls InitBatteryManager, which rebuilds the tables
        // and reloads the charge from the profile.
        m_lastUpdate = Profile.Instance.batteries.lastUpdate;

        m_capacityUpgrade = Mathf.Clamp(Profile.Instance.batteries.capacityUpgrade, 0, CAPACITY.Length - 1);
        m_rechargeUpgrade = Mathf.Clamp(Profile.Instance.batteries.rechargeUpgrade, 0, RECHARGE_RATE.Length - 1);
        m_dischargeUpgrade = Mathf.Clamp(Profile.Instance.batteries.dischargeUpgrade, 0, DISCHARGE_RATE.Length - 1);

        m_charge = Mathf.Clamp(Profile.Instance.batteries.charge, 0, CAPACITY[m_capacityUpgrade]);
        m_timeLeftForUnlimitedBattery = GetTimeLeftForUnlimittedBattery();

        // Registered here and released in OnDisable, so the two calls stay paired across enable
        // cycles; audio is this object's AudioSource.
        SoundManager.Instance.RegisterEffectSource(audio);

        EventManager.OnUpgradeItemPurchased += OnUpgradeItemPurchased;
        EventManager.OnStoreOpened += OnStoreOpened;
        EventManager.OnResetProfileWasCalled += OnProfileReset;
        EventManager.OnDataManagerInitialized += OnDataManagerInitialized;
    }

    public void OnDisable()
    {
        SoundManager.Instance.ReleaseEffectSource(audio);

        EventManager.OnUpgradeItemPurchased -= OnUpgradeItemPurchased;
        EventManager.OnStoreOpened -= OnStoreOpened;
        EventManager.OnResetProfileWasCalled -= OnProfileReset;
        EventManager.OnDataManagerInitialized -= OnDataManagerInitialized;
    }

    public void Update()
    {
        // Recharge runs before discharge. Both results go into the profile fields every frame,
        // while Profile.Save is called elsewhere, for example in UseRechargePack.
        UpdateRecharge();
        UpdateDischarge();

        Profile.Instance.batteries.lastUpdate = m_lastUpdate;
        Profile.Instance.batteries.charge = m_charge;
    }

    public void UseRechargePack()
    {
        // A pack is spent only when at least one is owned and the battery is below full capacity.
        if (Profile.Instance.batteries.rechargePacks > 0 && m_charge < CAPACITY[m_capacityUpgrade])
        {
            // Elapsed seconds are the tick difference divided by TicksPerSecond; for example,
            // 12,000,000 ticks is 1.2 s, which passes the 1.0 s delay.
            if ((DateTime.Now.Ticks - m_lastRechargePackUsed.Ticks) / (float)TimeSpan.TicksPerSecond > RECHARGE_PACK_USE_DELAY)
            {
                m_lastRechargePackUsed = DateTime.Now;
                Profile.Instance.batteries.rechargePacks--;
                FillBattery();
                // Saved at once so the decremented pack count persists.
                Profile.Instance.Save();

                if (m_rechargeSound)
                    audio.PlayOneShot(m_rechargeSound);

                EventManager.RaiseOnBatteryRechargePackUsed();
            }
        }
    }

    public void FillBattery()
    {
        m_charge = CAPACITY[m_capacityUpgrade];
    }

    public float charge
    {
        get { return m_charge; }
        // The setter clamps to the range 0 to current capacity, whereas writes to m_charge inside
        // this class bypass that clamp.
        set { m_charge = Mathf.Clamp(value, 0, CAPACITY[m_capacityUpgrade]); }
    }

    public float capacity
    {
        get { return CAPACITY[m_capacityUpgrade]; }
    }

    /// <summary>
    /// Returns the percentage bonus for capacity levels 1 to 3; any other level, including 0, gives
    /// 0. The float is truncated, so 12.9 becomes 12.
    /// </summary>
    public int capacityUpgradeLevelPercernt(int upgradeLevel)
    {
        int returnValue = 0;

        switch (upgradeLevel)
        {
            case 1:
                returnValue = (int)m_dataManager.GetFloat("CAPACITY_UPGRADE_1_PERCENT", 20);
                break;
            case 2:
                returnValue = (int)m_dataManager.GetFloat("CAPACITY_UPGRADE_2_PERCENT", 60);
                break;
            case 3:
                returnValue = (int)m_dataManager.GetFloat("CAPACITY_UPGRADE_3_PERCENT", 100);
                break;
        }

        return returnValue;
    }

    public float rechargeRate
    {
        get { return RECHARGE_RATE[m_rechargeUpgrade]; }
    }

    /// <summary>
    /// Same pattern for the recharge-rate bonus; levels outside 1 to 3 give 0.
    /// </summary>
    public int rechargeUpgradeLevelPercent(int upgradeLevel)
    {
        int returnValue = 0;

        switch (upgradeLevel)
        {
            case 1:
                returnValue = (int)m_dataManager.GetFloat("RECHARGE_RATE_LEVEL_1", 10);
                break;
            case 2:
                returnValue = (int)m_dataManager.GetFloat("RECHARGE_RATE_LEVEL_2", 20);
                break;
            case 3:
                returnValue = (int)m_dataManager.GetFloat("RECHARGE_RATE_LEVEL_3", 30);
                break;
        }

        return returnValue;
    }

    public float dischargeRate
    {
        get { return DISCHARGE_RATE[m_dischargeUpgrade]; }
    }

    /// <summary>
    /// Percentage by which each level lowers the discharge rate; RetrieveBatteriesInfo subtracts it
    /// instead of adding it.
    /// </summary>
    public int dischargeUpgradeLevelPercent(int upgradeLevel)
    {
        int returnValue = 0;

        switch (upgradeLevel)
        {
            case 1:
                returnValue = (int)m_dataManager.GetFloat("DISCHARGE_RATE_LEVEL_1", 10);
                break;
            case 2:
                returnValue = (int)m_dataManager.GetFloat("DISCHARGE_RATE_LEVEL_2", 20);
                break;
            case 3:
                returnValue = (int)m_dataManager.GetFloat("DISCHARGE_RATE_LEVEL_3", 30);
                break;
        }

        return returnValue;
    }

    public UnlimitedBatteryState UnlimitedBatteryCurrentState
    {
        get { return Profile.Instance.batteries.unlimitedBatteryState; }
    }

    /// <summary>
    /// A timeless grant ignores days. Otherwise the expiry is now plus days, so a value of 0 or
    /// less is already expired, and UpdateDischarge turns the mode off on the next frame.
    /// </summary>
    public void setUnlimitedBatteryOn(bool UnlimitedTime, int days)
    {
        if (UnlimitedTime)
        {
            Profile.Instance.batteries.unlimitedBatteryState = UnlimitedBatteryState.UNLIMITED_BATTERY_TIMELESS;
        }
        else
        {
            m_UnlimitedBatteryTotalDays = days;
            Profile.Instance.batteries.timeUnlimitedBatteryExpires = DateTime.Now.AddDays(days);
            Profile.Instance.batteries.unlimitedBatteryState = UnlimitedBatteryState.UNLIMITED_BATTERY_TIME_RESTRICTED;
        }

        Profile.Instance.Save();
    }

    public void SetUnlimitedBatteryOff()
    {
        Profile.Instance.batteries.unlimitedBatteryState = UnlimitedBatteryState.UNLIMITED_BATTERY_OFF;

        Profile.Instance.Save();
    }

    public TimeSpan GetTimeLeftForUnlimittedBattery()
    {
        // Returns zero unless the mode is time-restricted. It returns the remaining time, which is
        // negative once the expiry has passed, and zero if reading or subtracting throws.
        if (Profile.Instance.batteries.unlimitedBatteryState != UnlimitedBatteryState.UNLIMITED_BATTERY_TIME_RESTRICTED)
            return TimeSpan.Zero;

        try
        {
            return Profile.Instance.batteries.timeUnlimitedBatteryExpires - DateTime.Now;
        }
        catch
        {
            return TimeSpan.Zero;
        }
    }

    private void OnUpgradeItemPurchased(StoreScreen.StoreItem itemType, string itemTitle, string itemCoinsPrice)
    {
        // Relies on the store enum keeping CAPACITY_UPGRADE_1 through DISCHARGE_UPGRADE_3
        // contiguous; any battery upgrade also refills the battery.
        if (itemType >= StoreScreen.StoreItem.CAPACITY_UPGRADE_1 && itemType <= StoreScreen.StoreItem.DISCHARGE_UPGRADE_3)
        {
            // Levels are read back from the profile, so the purchase must already be recorded
            // there when this event is raised.
            m_capacityUpgrade = Mathf.Clamp(Profile.Instance.batteries.capacityUpgrade, 0, CAPACITY.Length - 1);
            m_rechargeUpgrade = Mathf.Clamp(Profile.Instance.batteries.rechargeUpgrade, 0, RECHARGE_RATE.Length - 1);
            m_dischargeUpgrade = Mathf.Clamp(Profile.Instance.batteries.dischargeUpgrade, 0, DISCHARGE_RATE.Length - 1);

            FillBattery();
        }
    }

    private void UpdateRecharge()
    {
        // No recharge accrues while the source is powered with a positive degree or any unlimited
        // mode is on. The timestamp still advances so that this time is not credited later.
        if ((m_energySource != null && m_energySource.powered && m_energySource.degree > 0) || Profile.Instance.batteries.unlimitedBatteryState != UnlimitedBatteryState.UNLIMITED_BATTERY_OFF)
        {
            m_lastUpdate = DateTime.Now;
        }
        else
        {
            // RECHARGE_RATE is per hour: with a rate of 600 and 6 seconds elapsed, the charge
            // rises by 600 * 6 / 3600 = 1.
            float timeOnBatteryInSeconds = (DateTime.Now.Ticks - m_lastUpdate.Ticks) / (float)TimeSpan.TicksPerSecond;
            m_charge += RECHARGE_RATE[m_rechargeUpgrade] * timeOnBatteryInSeconds / 3600;
            if (m_charge > CAPACITY[m_capacityUpgrade])
                m_charge = CAPACITY[m_capacityUpgrade];
            m_lastUpdate = DateTime.Now;
        }
    }

    private void UpdateDischarge()
    {
        if (Profile.Instance.batteries.unlimitedBatteryState == UnlimitedBatteryState.UNLIMITED_BATTERY_TIMELESS)
            return;

        // While the mode is time-restricted and unexpired, nothing drains. Once it expires the
        // mode is switched off and saved, and draining resumes in the same frame.
        if (Profile.Instance.batteries.unlimitedBatteryState == UnlimitedBatteryState.UNLIMITED_BATTERY_TIME_RESTRICTED)
        {                                                                                                                           
            m_timeLeftForUnlimitedBattery = GetTimeLeftForUnlimittedBattery();  
            if (m_timeLeftForUnlimitedBattery <= TimeSpan.Zero)
                SetUnlimitedBatteryOff();
            else
                return;
        }

        // Drains only while the source is powered with at least one neighbour and some charge
        // remains, so the depletion event fires once per emptying rather than every frame.
        if (m_energySource == null || !m_energySource.powered || m_energySource.neighbors.Count <= 0 || m_charge <= 0)
            return;

        // Discharge is per second of scaled game time; at 3.33 per second, a capacity of 100
        // empties in about 30 s.
        float discharge = Time.deltaTime * DISCHARGE_RATE[m_dischargeUpgrade];
        m_charge -= discharge;

        if (m_charge <= 0)
        {
            m_charge = 0;
            EventManager.RaiseOnBatteriesDepleted();
        }

        // Plays only on the frame the charge crosses below 5 from at or above it; for example,
        // 5.02 minus 0.05 gives 4.97.
        if (m_charge < CRITICAL_CHARGE_THRESHOLD && m_charge + discharge >= CRITICAL_CHARGE_THRESHOLD)
        {
            if (m_criticalSound)
                audio.PlayOneShot(m_criticalSound);   
        }

        // Reports the full computed amount, even when the charge was clamped to zero.
        EventManager.RaiseOnBatteriesDischarged(discharge);
    }

    private void OnStoreOpened(string lastScreen)
    {
        // Same steps as InitBatteryManager: rebuild the tables, then reload all state from the
        // profile.
        RetrieveBatteriesInfo();
        InitParamaters();
    }
    private void OnDataManagerInitialized()
    {
        InitBatteryManager();
    }
    /// <summary>
    /// Tables must be rebuilt before InitParamaters, because it clamps the loaded charge against
    /// CAPACITY.
    /// </summary>
    public void InitBatteryManager()
    {
        RetrieveBatteriesInfo();
        InitParamaters();
    }

    private void OnProfileReset()
    {
        InitBatteryManager();
    }

    private void RetrieveBatteriesInfo()
    {
        // Capacity rises by a percentage of the base; with the literal arguments as the values,
        // capacity is 100, 120, 160 and 200.
        CAPACITY[0] = m_dataManager.GetFloat("CAPACITY_BASE", 100);
        CAPACITY[1] = CAPACITY[0] + CAPACITY[0] * (capacityUpgradeLevelPercernt(1) / 100f);
        CAPACITY[2] = CAPACITY[0] + CAPACITY[0] * (capacityUpgradeLevelPercernt(2) / 100f);
        CAPACITY[3] = CAPACITY[0] + CAPACITY[0] * (capacityUpgradeLevelPercernt(3) / 100f);


        // Recharge rises the same way: 600, 660, 720 and 780 per hour with the literal arguments.
        RECHARGE_RATE[0] = m_dataManager.GetFloat("RECHARGE_RATE_BASE", 600);
        RECHARGE_RATE[1] = RECHARGE_RATE[0] + RECHARGE_RATE[0] * (rechargeUpgradeLevelPercent(1) / 100f);
        RECHARGE_RATE[2] = RECHARGE_RATE[0] + RECHARGE_RATE[0] * (rechargeUpgradeLevelPercent(2) / 100f);
        RECHARGE_RATE[3] = RECHARGE_RATE[0] + RECHARGE_RATE[0] * (rechargeUpgradeLevelPercent(3) / 100f);


        // Discharge falls by a percentage of the base: 3.33 with 10, 20 and 30 percent gives about
        // 3.00, 2.66 and 2.33 per second.
        DISCHARGE_RATE[0] = m_dataManager.GetFloat("DISCHARGE_RATE_BASE", 3.33f);
        DISCHARGE_RATE[1] = DISCHARGE_RATE[0] - DISCHARGE_RATE[0] * (dischargeUpgradeLevelPercent(1) / 100f);
        DISCHARGE_RATE[2] = DISCHARGE_RATE[0] - DISCHARGE_RATE[0] * (dischargeUpgradeLevelPercent(2) / 100f);
        DISCHARGE_RATE[3] = DISCHARGE_RATE[0] - DISCHARGE_RATE[0] * (dischargeUpgradeLevelPercent(3) / 100f);
    }

    /// <summary>
    /// These setters store values without clamping, so values must stay within 0 to 3 for the table
    /// lookups to succeed.
    /// </summary>
    public int capacityUpgrade { get { return m_capacityUpgrade; } set { m_capacityUpgrade = value; } }
    public int dischargeUpgrade { get { return m_dischargeUpgrade; } set { m_dischargeUpgrade = value; } }
    public int rechargeUpgrade { get { return m_rechargeUpgrade; } set { m_rechargeUpgrade = value; } }

    /// <summary>
    /// Numbering starts at 1, so the enum's default value 0 matches none of these states.
    /// </summary>
    public enum UnlimitedBatteryState { UNLIMITED_BATTERY_OFF = 1, UNLIMITED_BATTERY_TIME_RESTRICTED, UNLIMITED_BATTERY_TIMELESS };
}
