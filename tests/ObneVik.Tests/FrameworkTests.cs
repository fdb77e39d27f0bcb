/*
 * Tests the program's shared settings store, map serialization, input validators and localization.
 * The settings test works in a section of the current user's registry area named with a new GUID
 * below RegistryHelper.ProgramKey, so no other run's values can satisfy its asserts. Its finally
 * block deletes that section and the two Config values it also touches. The map and validator
 * tests build all their inputs themselves. The localization test raises language changes on
 * TranslationManager's shared instance and watches what a Localizable raises.
 */
using System;
using System.IO;
using DotNetCommon.Utils;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.Utils;
using Microsoft.Win32;
using Xunit;

namespace ObneVik.Tests
{
	/// <summary>
	/// xUnit runs tests of one collection one after another; NetworkTests is also in "start", so
	/// these tests never run alongside it.
	/// </summary>
	[Collection("start")]
	public class FrameworkTests
	{
		/// <summary>Removes a value the test wrote into the program's store.</summary>
		internal static void DeleteValue(string section, string name)
		{
			// OpenSubKey with true opens the key for writing and gives null when the section does
			// not exist, hence key?; DeleteValue with false does not throw when the value is
			// absent, so cleanup works even if a test failed before writing.
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryHelper.ProgramKey + "\\" + section, true))
				key?.DeleteValue(name, false);
		}

		[Fact]
		public void SettingsSavedThroughOneApiAreReadThroughTheOthers()
		{
			// The "N" format is 32 hex digits with no dashes, so the section name is unique to
			// this run and left-over values from an earlier failed run cannot pass the asserts.
			string section = "FrameworkTests\\" + Guid.NewGuid().ToString("N");
			var store = new SettingsStore();
			try
			{
				// Older wizard API (section first) -> BaseApp.settings (name first) and back.
				Settings.SetValue(section, "VHDSizeMeasure", 3u);
				// The value was written as 3u through the section-first API, and the name-first
				// GetInt must return 3 for it, which shows both APIs reach the same value.
				Assert.Equal(3, store.GetInt("VHDSizeMeasure", section, 0));
				store.SetString("VHDLabel", section, "Backup");
				Assert.Equal("Backup", Settings.GetString(section, "VHDLabel", "NewVHD"));
				// A name never written yields the caller's default.
				Assert.Equal("NewVHD", Settings.GetString(section, "Missing", "NewVHD"));

				// RegistryHelper writes a flag as a number that both other APIs read.
				RegistryHelper.SetValue(section, "MountType", true);
				// The flag written as true reads back as true through GetBool and as 1 through
				// GetInt.
				Assert.True(Settings.GetBool("MountType", section, false));
				Assert.Equal(1, store.GetInt("MountType", section, 0));

				// Encrypted values come back only with their key.
				store.SetEncryptedString("Proxy", section, "Login=aPassw=b", "key1");
				// The stored text must differ from the plain text, so SetEncryptedString cannot
				// have written it as given.
				Assert.NotEqual("Login=aPassw=b", store.GetString("Proxy", section));
				Assert.Equal("Login=aPassw=b", store.GetDecryptedString("Proxy", section, "", "key1"));
				// With the wrong key the call returns the default "none" instead of throwing.
				Assert.Equal("none", store.GetDecryptedString("Proxy", section, "none", "key2"));

				// The preference pages' options land where the program reads them.
				Settings.SetBool(SettingsOption.AutoUpdate, false);
				// AutoUpdate lands under the value name CheckForUpdate in Config, with false
				// stored as 0; the default 1 makes the assert fail if nothing was written.
				Assert.Equal(0, store.GetInt("CheckForUpdate", "Config", 1));
				Settings.SetBool(SettingsOption.IsTransparencyEffects, false);
				Assert.Equal(0, RegistryHelper.GetValue("Config", "IsTransparencyEffects", 1));
			}
			finally
			{
				// The two Config values lie outside the per-run section, so deleting the section
				// does not reach them and each is removed by name.
				RegistryHelper.DeleteKey(section);
				DeleteValue("Config", "CheckForUpdate");
				DeleteValue("Config", "IsTransparencyEffects");
			}
		}

		[Fact]
		public void SerializableMapRoundTripsNestedAndEscapedValues()
		{
			var inner = new SerializableMap();
			inner.AddPair("name", "a=b;c\\d");
			inner.AddPair("tal", "1");
			string innerText;
			// The inner value holds '=', ';' and '\' so that nesting its saved text inside the
			// outer map tests escaping.
			inner.SaveMap(out innerText);

			var outer = new SerializableMap();
			outer.AddPair("count", "2");
			outer.AddPair("0", innerText);
			// Adding "count" again replaces its value but keeps its first place: the reloaded map
			// has "count" = "1" and the key order "count", "0".
			outer.AddPair("count", "1");
			string text;
			outer.SaveMap(out text);

			var read = new SerializableMap();
			read.LoadMap(text);
			string value;
			Assert.True(read.GetValue("count", out value));
			Assert.Equal("1", value);
			Assert.True(read.GetValue("0", out value));
			var readInner = new SerializableMap();
			readInner.LoadMap(value);
			Assert.True(readInner.GetValue("name", out value));
			Assert.Equal("a=b;c\\d", value);
			// A key that is not present gives false.
			Assert.False(readInner.GetValue("bal", out value));
			Assert.Equal(new[] { "count", "0" }, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(read.GetMap(), p => p.Key)));

			// A pair without '=' and an unfinished last pair are skipped.
			read.LoadMap("broken;1=x;2=y");
			// LoadMap on a map that already holds pairs leaves only the newly read ones: "count"
			// and "0" are gone and "1" alone remains.
			Assert.Equal(new[] { "1" }, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(read.GetMap(), p => p.Key)));
		}

		[Fact]
		public void ValidatorsRules()
		{
			Assert.Null(Validators.ValidateIP("192.168.0.255"));
			// ValidateIP returns null when valid and a message otherwise: 256 is too large for a
			// part, and three parts are too few.
			Assert.NotNull(Validators.ValidateIP("192.168.0.256"));
			Assert.NotNull(Validators.ValidateIP("192.168.0"));
			Assert.Null(Validators.ValidateComputerName("nas-01.local"));
			// A bare IPv4 address and a name starting with '-' are both refused as computer names.
			Assert.NotNull(Validators.ValidateComputerName("10.0.0.1"));
			Assert.NotNull(Validators.ValidateComputerName("-nas"));
			Assert.Null(Validators.ValidateProxyPort("65535"));
			// Ports pass at 65535 and fail at 0 and 65536, and any non-digit fails.
			Assert.NotNull(Validators.ValidateProxyPort("0"));
			Assert.NotNull(Validators.ValidateProxyPort("65536"));
			Assert.NotNull(Validators.ValidateProxyPort("80a"));
			Assert.NotNull(Validators.ValidateNumeric(""));
			Assert.False(Validators.ValidateNameInIC("a:b"));
			// Labels of 32 characters pass with 0; at 33 the code 8715 is returned.
			Assert.Equal(8715, Validators.ValidateVHDLabel(new string('L', 33)));
			Assert.Equal(0, Validators.ValidateVHDLabel(new string('L', 32)));

			// GetTempFileName creates an empty file, so this path exists for the success case.
			string file = Path.GetTempFileName();
			try
			{
				string full = null;
				// A blank path and a path that does not exist return different codes; on success
				// full receives Path.GetFullPath of the given path.
				Assert.Equal(8727, Validators.ValidateExistingImagePath(" ", ref full, true));
				Assert.Equal(4650, Validators.ValidateExistingImagePath(file + ".missing", ref full, true));
				Assert.Equal(0, Validators.ValidateExistingImagePath(file, ref full, true));
				Assert.Equal(Path.GetFullPath(file), full);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void LocalizationAnswersTheIdAndFollowsTheLanguage()
		{
			// No DTCommonRes.dll here: each id comes back as its own text.
			Assert.Equal("4056", DTLocalization.GetString(4056));
			// Numeric ids come back as their decimal text and named ids as their name.
			Assert.Equal("COMMON_NO", DTLocalization.GetString("COMMON_NO"));

			// A text on screen reads its id again when the UI language changes.
			var text = new Localizable(5124);
			string changed = null;
			text.PropertyChanged += (s, e) => changed = e.PropertyName;
			// The Localizable must raise PropertyChanged for "Value" when the shared manager
			// reports a language change, which is what lets bound text refresh.
			TranslationManager.Instance.OnLanguageChanged();
			Assert.Equal("Value", changed);
			Assert.Equal("5124", text.Value);

			// A named id (no number in the repo) goes by name until a numeric id replaces it; {0} takes FormatString.
			var named = new Localizable(DTLocalization.msgID.Finish) { IsUpperCase = true };
			// IsUpperCase turns the name text Finish into "FINISH".
			Assert.Equal("FINISH", named.Value);
			named.TranslationId = 8734;
			Assert.Equal("8734", named.Value);
			// "{0}" is filled from FormatString: "{0} free" with "4 GB" gives "4 GB free".
			Assert.Equal("4 GB free", new Localizable("{0} free") { FormatString = "4 GB" }.Value);
			Assert.Equal("", new Localizable().Value);
		}
	}
}
