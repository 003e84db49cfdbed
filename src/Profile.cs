/*
 * Holds the saved profile as plain classes grouped under one lazily created Profile. The first
 * read of Instance builds the defaults through Reset, then Load overwrites them from profile.xml
 * in persistentDataPath. Save writes the same elements back. Floats and dates are written and read
 * in invariant and round-trip forms, so they survive any locale.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class ProfileSettings
{
	public float effectsVolume = 1.0f;
	public float musicVolume = 1.0f;
}

public class ProfilePlayer
{
	public int coins;
	public int totalCoinsPurchased;
	public int lastPlayedLevel;
	public bool showAds = true;
	public bool lightningStormTutorialShown;
}

public class ProfileBatteries
{
	/// <summary>
	/// A new profile starts full at the base capacity, BatteryManager's default.
	/// </summary>
	public float charge = 100.0f;
	/// <summary>
	/// Taken from the local clock when a new profile is built.
	/// </summary>
	public DateTime lastUpdate = DateTime.Now;
	public int capacityUpgrade;
	public int rechargeUpgrade;
	public int dischargeUpgrade;
	public int rechargePacks;
	public BatteryManager.UnlimitedBatteryState unlimitedBatteryState = BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_OFF;
	public DateTime timeUnlimitedBatteryExpires = DateTime.Now;
}

public class ProfileLightningStorms
{
	public int count;
}

public class ProfileLevel
{
	public enum State
	{
		HIDDEN,
		LOCKED,
		UNLOCKED,
		COMPLETED,
		PERFECTED
	}

	/// <summary>
	/// Levels start locked. ProfileLevels unlocks only the first one.
	/// </summary>
	public State state = State.LOCKED;
	public int lightDetectorsActivated;
	public int coinsAwarded;
}

/// <summary>
/// One level per level scene: profile level i is scene i + 1. The first level starts unlocked.
/// </summary>
public class ProfileLevels
{
	private List<ProfileLevel> m_levels = new List<ProfileLevel>();

	public ProfileLevels(int count)
	{
		for (int i = 0; i < count; i++)
		{
			m_levels.Add(new ProfileLevel());
		}

		// With a count of zero the list stays empty and nothing is unlocked.
		if (count > 0)
		{
			m_levels[0].state = ProfileLevel.State.UNLOCKED;
		}
	}

	/// <summary>
	/// Null outside the range.
	/// </summary>
	public ProfileLevel GetLevel(int index)
	{
		// For example, GetLevel(-1) or GetLevel(GetLevelNum()) returns null.
		return index >= 0 && index < m_levels.Count ? m_levels[index] : null;
	}

	public int GetLevelNum()
	{
		return m_levels.Count;
	}
}

/// <summary>
/// The player's saved progress, settings and battery, loaded from its file on first use.
/// </summary>
public class Profile
{
	private const string FILE_NAME = "profile.xml";

	private static Profile m_instance;

	public ProfileSettings settings;
	public ProfilePlayer player;
	public ProfileBatteries batteries;
	public ProfileLightningStorms lightningStorms;
	public ProfileLevels levels;

	private Profile()
	{
		Reset();
	}

	public static Profile Instance
	{
		get
		{
			if (m_instance == null)
			{
				// Reset runs in the constructor while m_instance is still null, so building a new
				// profile raises no reset event.
				m_instance = new Profile();
				// Load runs after m_instance is set, so a file overwrites the defaults that Reset
				// just made.
				m_instance.Load();
			}
			return m_instance;
		}
	}

	private static string path
	{
		get { return Path.Combine(Application.persistentDataPath, FILE_NAME); }
	}

	/// <summary>
	/// Back to a new profile's values; one level per level scene (the first and last scenes are not
	/// levels). Resetting the loaded profile tells its listeners; building a new one doesn't.
	/// </summary>
	public void Reset()
	{
		settings = new ProfileSettings();
		player = new ProfilePlayer();
		batteries = new ProfileBatteries();
		lightningStorms = new ProfileLightningStorms();
		// The level count is derived from the scene count. For example, 5 scenes give 3 levels.
		// Max keeps the count at 0 when there are fewer than 2 scenes.
		levels = new ProfileLevels(Mathf.Max(Application.levelCount - 2, 0));

		if (m_instance == this)
		{
			EventManager.RaiseOnResetProfileWasCalled();
		}
	}

	public void Save()
	{
		// The folder is created first so that XmlWriter.Create has somewhere to write the file.
		Directory.CreateDirectory(Application.persistentDataPath);

		XmlWriterSettings writerSettings = new XmlWriterSettings();
		writerSettings.Indent = true;

		using (XmlWriter writer = XmlWriter.Create(path, writerSettings))
		{
			writer.WriteStartElement("profile");

			writer.WriteStartElement("settings");
			// Invariant culture writes a '.' decimal point in every locale, matching how the float
			// values are read back.
			writer.WriteElementString("effectsVolume", settings.effectsVolume.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("musicVolume", settings.musicVolume.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteEndElement();

			writer.WriteStartElement("player");
			writer.WriteElementString("coins", player.coins.ToString());
			writer.WriteElementString("totalCoinsPurchased", player.totalCoinsPurchased.ToString());
			writer.WriteElementString("lastPlayedLevel", player.lastPlayedLevel.ToString());
			writer.WriteElementString("showAds", player.showAds.ToString());
			writer.WriteElementString("lightningStormTutorialShown", player.lightningStormTutorialShown.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("batteries");
			writer.WriteElementString("charge", batteries.charge.ToString(System.Globalization.CultureInfo.InvariantCulture));
			// The "o" format keeps the date's kind, which ReadDate restores with RoundtripKind.
			writer.WriteElementString("lastUpdate", batteries.lastUpdate.ToString("o"));
			writer.WriteElementString("capacityUpgrade", batteries.capacityUpgrade.ToString());
			writer.WriteElementString("rechargeUpgrade", batteries.rechargeUpgrade.ToString());
			writer.WriteElementString("dischargeUpgrade", batteries.dischargeUpgrade.ToString());
			writer.WriteElementString("rechargePacks", batteries.rechargePacks.ToString());
			// The unlimited battery state is saved as its number, while level states below are
			// saved by name.
			writer.WriteElementString("unlimitedBatteryState", ((int)batteries.unlimitedBatteryState).ToString());
			writer.WriteElementString("timeUnlimitedBatteryExpires", batteries.timeUnlimitedBatteryExpires.ToString("o"));
			writer.WriteEndElement();

			writer.WriteStartElement("lightningStorms");
			writer.WriteElementString("count", lightningStorms.count.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("levels");
			for (int i = 0; i < levels.GetLevelNum(); i++)
			{
				ProfileLevel level = levels.GetLevel(i);
				writer.WriteStartElement("level");
				// Saved as the enum's name. Load turns the name back into a value with Enum.Parse.
				writer.WriteAttributeString("state", level.state.ToString());
				writer.WriteAttributeString("lightDetectorsActivated", level.lightDetectorsActivated.ToString());
				writer.WriteAttributeString("coinsAwarded", level.coinsAwarded.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Keeps a new profile's values when there is no file yet.
	/// </summary>
	private void Load()
	{
		if (!File.Exists(path))
		{
			return;
		}

		XmlNode root = XMLHelper.Load(path).DocumentElement;

		XmlNode node = root.SelectSingleNode("settings");
		settings.effectsVolume = XMLHelper.GetChildFloat(node, "effectsVolume", settings.effectsVolume);
		settings.musicVolume = XMLHelper.GetChildFloat(node, "musicVolume", settings.musicVolume);

		node = root.SelectSingleNode("player");
		player.coins = XMLHelper.GetChildInt(node, "coins");
		player.totalCoinsPurchased = XMLHelper.GetChildInt(node, "totalCoinsPurchased");
		player.lastPlayedLevel = XMLHelper.GetChildInt(node, "lastPlayedLevel");
		player.showAds = XMLHelper.GetChildBool(node, "showAds", player.showAds);
		player.lightningStormTutorialShown = XMLHelper.GetChildBool(node, "lightningStormTutorialShown");

		node = root.SelectSingleNode("batteries");
		batteries.charge = XMLHelper.GetChildFloat(node, "charge", batteries.charge);
		batteries.lastUpdate = ReadDate(node, "lastUpdate", batteries.lastUpdate);
		batteries.capacityUpgrade = XMLHelper.GetChildInt(node, "capacityUpgrade");
		batteries.rechargeUpgrade = XMLHelper.GetChildInt(node, "rechargeUpgrade");
		batteries.dischargeUpgrade = XMLHelper.GetChildInt(node, "dischargeUpgrade");
		batteries.rechargePacks = XMLHelper.GetChildInt(node, "rechargePacks");
		batteries.unlimitedBatteryState = (BatteryManager.UnlimitedBatteryState)XMLHelper.GetChildInt(node, "unlimitedBatteryState", (int)batteries.unlimitedBatteryState);
		batteries.timeUnlimitedBatteryExpires = ReadDate(node, "timeUnlimitedBatteryExpires", batteries.timeUnlimitedBatteryExpires);

		lightningStorms.count = XMLHelper.GetChildInt(root.SelectSingleNode("lightningStorms"), "count");

		XmlNodeList levelNodes = root.SelectNodes("levels/level");
		// Only as many levels as both the file and the current count hold are read. Extra saved
		// levels are ignored, and new ones keep their defaults.
		for (int i = 0; i < levelNodes.Count && i < levels.GetLevelNum(); i++)
		{
			ProfileLevel level = levels.GetLevel(i);
			// Enum.Parse throws an ArgumentException on a name that State doesn't define.
			level.state = (ProfileLevel.State)Enum.Parse(typeof(ProfileLevel.State), XMLHelper.GetAttributeString(levelNodes[i], "state", level.state.ToString()));
			level.lightDetectorsActivated = XMLHelper.GetAttributeInt(levelNodes[i], "lightDetectorsActivated");
			level.coinsAwarded = XMLHelper.GetAttributeInt(levelNodes[i], "coinsAwarded");
		}
	}

	private static DateTime ReadDate(XmlNode node, string name, DateTime defaultValue)
	{
		string value = XMLHelper.GetChildString(node, name);
		// An empty value keeps the given default. Otherwise the text is parsed back with the kind
		// that Save's "o" format recorded.
		return value == string.Empty ? defaultValue : DateTime.Parse(value, null, System.Globalization.DateTimeStyles.RoundtripKind);
	}
}
