/*
 * Unit tests for the helpers that the game's jobs rest on: easing curves, Perlin noise, saving and
 * loading the profile, the string tables with label localization, the XML readers and their
 * fallbacks, and the Utils parsers and child search. The easing, noise and XML tests need no
 * scene. The other tests first call Play.Fresh, and the profile test later calls
 * Play.ForgetProfile so that Profile.Instance must be read back from its file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Example;
using UnityEngine;
using Xunit;

/// <summary>
/// The helpers the jobs rest on: easing and noise, the profile file, the string tables, XML and
/// text parsing.
/// </summary>
public class HelperTests
{
	[Fact]
	public void Easing_EveryCurveRunsFromStartToEndAndClampsTheTime()
	{
		foreach (EasingType type in Enum.GetValues(typeof(EasingType)))
		{
			// The fourth argument is the duration, 0.5. At time 0 every curve gives the start
			// value, 2.
			Assert.Equal(2.0f, Easing.Apply(2.0f, 6.0f, 0.0f, 0.5f, type), 4);
			// At time equal to the duration, every curve reaches the end value, 6.
			Assert.Equal(6.0f, Easing.Apply(2.0f, 6.0f, 0.5f, 0.5f, type), 4);
			// A time past the duration (3.0 against 0.5) is clamped, so the result stays at the
			// end value.
			Assert.Equal(6.0f, Easing.Apply(2.0f, 6.0f, 3.0f, 0.5f, type), 4);
			// A negative time is clamped to the start value.
			Assert.Equal(2.0f, Easing.Apply(2.0f, 6.0f, -1.0f, 0.5f, type), 4);
			float middle = Easing.Apply(2.0f, 6.0f, 0.25f, 0.5f, type);
			// Halfway in time, every curve must stay inside the start-to-end range, so no curve
			// tested here overshoots.
			Assert.InRange(middle, 2.0f, 6.0f);
		}
		// Linear: 2 + (6 - 2) * 0.25 / 1 = 3.
		Assert.Equal(3.0f, Easing.Apply(2.0f, 6.0f, 0.25f, 1.0f, EasingType.LINEAR), 4);
		// Quadratic ease-in squares the fraction: 2 + 4 * 0.25² = 2.25.
		Assert.Equal(2.25f, Easing.Apply(2.0f, 6.0f, 0.25f, 1.0f, EasingType.IN_QUADRATIC), 4);
		// In-out cubic is symmetric, so at half time it is at the midpoint: 2 + 4 * 0.5 = 4.
		Assert.Equal(4.0f, Easing.Apply(2.0f, 6.0f, 0.5f, 1.0f, EasingType.IN_OUT_CUBIC), 4);
		// The Vector3 overload eases each component, so half of (2, 4, 0) is (1, 2, 0).
		Assert.Equal(new Vector3(1, 2, 0), Easing.Apply(Vector3.zero, new Vector3(2, 4, 0), 0.5f, 1.0f, EasingType.LINEAR));
	}

	[Fact]
	public void Perlin_IsRepeatableSmoothAndWithinRange()
	{
		Perlin a = new Perlin(), b = new Perlin();
		// 500 samples along a slanted line through noise space, with a different step on each
		// axis.
		float[] values = Enumerable.Range(0, 500).Select(i => a.Noise(i * 0.37f, i * 0.11f, i * 0.05f)).ToArray();
		// The 1.1 bound leaves a little room beyond the nominal -1 to 1 range.
		Assert.All(values, v => Assert.InRange(v, -1.1f, 1.1f));
		// A spread above 0.5 rules out a flat or constant output.
		Assert.True(values.Max() - values.Min() > 0.5f);
		// Two separate instances agree on the same point, so the output depends on the coordinates
		// alone and not on the instance.
		Assert.Equal(a.Noise(3.3f, 1.2f, 7.7f), b.Noise(3.3f, 1.2f, 7.7f));
		// A 0.01 step in x changes the value by less than 0.05, which shows the noise is
		// continuous.
		Assert.True(Math.Abs(a.Noise(3.3f, 1.2f, 7.7f) - a.Noise(3.31f, 1.2f, 7.7f)) < 0.05f);
	}

	[Fact]
	public void Profile_ComesBackFromItsFileAndResetsToANewProfile()
	{
		Play.Fresh();
		Profile profile = Profile.Instance;
		// A new profile has the first level unlocked, the second locked, and no third level
		// (null).
		Assert.Equal(ProfileLevel.State.UNLOCKED, profile.levels.GetLevel(0).state);
		Assert.Equal(ProfileLevel.State.LOCKED, profile.levels.GetLevel(1).state);
		Assert.Null(profile.levels.GetLevel(2));
		// The milliseconds make the round trip prove that the saved expiry keeps sub-second
		// precision.
		DateTime expires = new DateTime(2030, 1, 2, 3, 4, 5, 678);
		profile.player.coins = 321;
		profile.levels.GetLevel(0).state = ProfileLevel.State.PERFECTED;
		profile.levels.GetLevel(0).lightDetectorsActivated = 3;
		profile.batteries.charge = 42.5f;
		profile.batteries.capacityUpgrade = 2;
		profile.batteries.rechargePacks = 4;
		profile.batteries.unlimitedBatteryState = BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_TIME_RESTRICTED;
		profile.batteries.timeUnlimitedBatteryExpires = expires;
		profile.settings.effectsVolume = 0.0f;
		// The file reads the same whatever the device locale.
		CultureInfo culture = CultureInfo.CurrentCulture;
		// Under de-DE, 42.5 would be written as 42,5. The culture is restored before the reload,
		// so a culture-bound number format would fail the reads below.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		profile.Save();
		CultureInfo.CurrentCulture = culture;

		// Dropping the cached instance makes Profile.Instance load the file that Save just wrote.
		Play.ForgetProfile();
		profile = Profile.Instance;
		Assert.Equal(321, profile.player.coins);
		Assert.Equal(ProfileLevel.State.PERFECTED, profile.levels.GetLevel(0).state);
		Assert.Equal(3, profile.levels.GetLevel(0).lightDetectorsActivated);
		Assert.Equal(42.5f, profile.batteries.charge);
		Assert.Equal(2, profile.batteries.capacityUpgrade);
		Assert.Equal(4, profile.batteries.rechargePacks);
		Assert.Equal(BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_TIME_RESTRICTED, profile.batteries.unlimitedBatteryState);
		Assert.Equal(expires, profile.batteries.timeUnlimitedBatteryExpires);
		Assert.Equal(0.0f, profile.settings.effectsVolume);
		// musicVolume was never changed, so 1.0 is the default, and it survives the round trip.
		Assert.Equal(1.0f, profile.settings.musicVolume);

		// Reset puts back a new profile's values: 0 coins, a full charge of 100, no unlimited
		// battery, and the first level unlocked.
		profile.Reset();
		Assert.Equal(0, profile.player.coins);
		Assert.Equal(100.0f, profile.batteries.charge);
		Assert.Equal(BatteryManager.UnlimitedBatteryState.UNLIMITED_BATTERY_OFF, profile.batteries.unlimitedBatteryState);
		Assert.Equal(ProfileLevel.State.UNLOCKED, profile.levels.GetLevel(0).state);
		Assert.Equal(1.0f, profile.settings.effectsVolume);
	}

	[Fact]
	public void Strings_BreakLinesAndMenuLocalizationMarksMissingIds()
	{
		Play.Fresh();
		StringManager.Instance.Load("Strings/English/Menu", false);
		// After loading, this message holds a real newline character.
		Assert.Contains("\n", StringManager.Instance.GetString("STORE_COIN_PURCHASE_STATUS_MESSAGE_NO_CONNECTION_TEXT"));
		Assert.Null(StringManager.Instance.GetString("TUTORIAL_LIGHTNING_STORM"));

		GameObject known = new GameObject("Known"), missing = new GameObject("Missing"), empty = new GameObject("Empty");
		// MenuLocalization treats the label's current text as a string id and replaces it with the
		// looked-up string on the next frame.
		known.AddComponent<MenuLocalization>().GetComponent<UILabel>().text = "MENU_MAIN_PLAY";
		missing.AddComponent<MenuLocalization>().GetComponent<UILabel>().text = "NO_SUCH_ID";
		empty.AddComponent<MenuLocalization>();
		// One 0.1 s frame lets the added components run and relabel.
		Host.Step(0.1f);
		Assert.Equal("Play", known.GetComponent<UILabel>().text);
		// An id missing from the table is shown wrapped in square brackets, and an empty label
		// stays empty.
		Assert.Equal("[NO_SUCH_ID]", missing.GetComponent<UILabel>().text);
		Assert.Equal(string.Empty, empty.GetComponent<UILabel>().text);
		StringManager.Instance.Load("Strings/English/Tutorial", true);
	}

	[Fact]
	public void XMLHelper_ReadsValuesAndFallsBackOnMissingOrMalformedOnes()
	{
		// A GUID name keeps runs from clashing over the same temporary file.
		string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
		// pos has only two numbers, and hue uses a 0–255 scale with a fractional middle value, to
		// exercise the fallback and the scaling below.
		File.WriteAllText(file, "<root size=\"3\" pos=\"1,2\" on=\"true\" hue=\"0,127.5,255\"><!-- note --><speed>2.5</speed><at>1,2,3</at><tint>255,0,0</tint></root>");
		XmlNode root = XMLHelper.Load(file).DocumentElement;
		// Data files use dot decimals, also on a device whose locale writes a comma.
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");

		Assert.Equal(3, XMLHelper.GetAttributeInt(root, "size"));
		Assert.Equal(7, XMLHelper.GetAttributeInt(root, "missing", 7));
		Assert.True(XMLHelper.GetAttributeBool(root, "on"));
		// "1,2" lacks a third number, so the given default (9, 9, 9) comes back.
		Assert.Equal(new Vector3(9, 9, 9), XMLHelper.GetAttributeVector3(root, "pos", new Vector3(9, 9, 9)));
		Assert.Equal(2.5f, XMLHelper.GetChildFloat(root, "speed"));
		Assert.Equal(new Vector3(1, 2, 3), XMLHelper.GetChildVector3(root, "at"));
		Assert.Equal(Color.red, XMLHelper.GetChildColor(root, "tint"));
		// Each channel is divided by 255: 0 → 0, 127.5 → 0.5, 255 → 1.
		Assert.Equal(new Color(0, 0.5f, 1), XMLHelper.GetAttributeColor(root, "hue"));
		Assert.Equal("none", XMLHelper.GetChildString(root, "missing", "none"));
		// The text holds three elements and one comment, yet only three child nodes appear, so
		// Load drops comments.
		Assert.Equal(3, root.ChildNodes.Count);
		CultureInfo.CurrentCulture = culture;
	}

	[Fact]
	public void Utils_ParseNumbersAndFindChildrenByName()
	{
		// A string with no digits gives 0.
		Assert.Equal(0, Utils.GetIntFromString("none"));
		// A description with no number gives -1, and so does one that is too short.
		Assert.Equal(-1, Utils.ExtractItemAmountFromProductDescription("Coins"));
		Assert.Equal(-1, Utils.ExstractCoinsAmountFromProdcutDescription("short"));
		Assert.Equal("SGVsbG8=", Utils.EncodeToBase64("Hello"));
		Assert.Equal("Hello", Utils.DecodeFromBase64("SGVsbG8="));

		Play.Fresh();
		// Builds Root with Panel/Button and Hidden below it, so Button sits two levels down.
		GameObject root = Scenes.UI(new GameObject("Root"), "Panel/Button#", "Hidden");
		root.transform.FindChild("Hidden").gameObject.SetActive(false);
		// With the third argument true, the search finds the nested "Button" when asked for
		// "BUTTON". Without that argument it finds nothing.
		Assert.Equal("Button", Utils.FindTransform(root.transform, "BUTTON", true).name);
		Assert.Null(Utils.FindTransform(root.transform, "BUTTON"));
		// An inactive object is not returned by FindGameObject.
		Assert.Null(Utils.FindGameObject(root.transform, "Hidden"));
		SphereCollider ball = new GameObject("Ball").AddComponent<SphereCollider>();
		Assert.True(Utils.IsPointInCollider(new Vector3(0.1f, 0.1f, 0.1f), ball));
		// Each coordinate of (0.45, 0.45, 0.45) is under 0.5, but the point lies about 0.78 from
		// the centre, so the test is spherical rather than box-shaped.
		Assert.False(Utils.IsPointInCollider(new Vector3(0.45f, 0.45f, 0.45f), ball));
		Assert.False(Utils.IsPointInCollider(new Vector3(2, 0, 0), ball));
	}
}
