/*
 * Switches the text language at run time and checks that forms and text lookups follow it. The
 * system choice, under a culture that is neither German nor English, falls back to English.
 */
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using dorlato;
using Xunit;

namespace visCrypt.Tests
{
	public class LocalizationTests : ProgramTest
	{
		private static void ReloadTexts(string sLanguage)
		{
			// The private load flag is cleared first, so LoadTextResources loads again instead of
			// keeping the earlier texts.
			typeof(dorlatoLocalization).GetField("gyTextsLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			dorlatoLocalization.LoadTextResources(new Config(), sLanguage);
		}

		[Fact]
		public void TheFormsShowTheTextsOfTheChosenLanguage()
		{
			string sRaw = Config.LanguageRaw;
			CultureInfo xCulture = Thread.CurrentThread.CurrentCulture;
			try
			{
				// The culture is neither German nor English, so the system choice has to fall back
				// to English.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
				foreach (string[] asCase in new[] { new[] { "de", "Einstellungen", "Falsches Passwort!" },
					new[] { "en", "Settings", "Wrong password!" }, new[] { Config.LANGUAGE_SYSTEM, "Settings", "Wrong password!" } })
				{
					Config.Language = asCase[0];
					ReloadTexts(Config.Language);
					frmSettings frm = new frmSettings();
					Assert.Equal(asCase[1], Field<Label>(frm, "lblTitle").Text);
					// The shutdown choices have the same count in each language.
					Assert.Equal(5, Field<ComboBox>(frm, "cboShutdown").Items.Count);
					Assert.Equal(asCase[2], dorlatoLocalization.Get("frmLogin", "WrongPassword"));
				}
			}
			finally
			{
				// The culture, the stored language and the English texts are restored for the
				// following tests.
				Thread.CurrentThread.CurrentCulture = xCulture;
				Config.Language = sRaw;
				ReloadTexts("en");
			}
		}
	}
}
