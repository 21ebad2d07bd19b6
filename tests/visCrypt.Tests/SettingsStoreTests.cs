/*
 * Checks that the registry-backed store dorlatoConfig reads back each value type it writes, and
 * that visCrypt.Config maps shutdown codes to minutes. Every test stores under its own subkey, and
 * Dispose removes that subkey afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using dorlato;
using Xunit;

namespace visCrypt.Tests
{
	public class SettingsStoreTests : IDisposable
	{
		private const string KEY = "visCryptTest";

		public void Dispose()
		{
			// The false argument lets cleanup pass quietly when a test stored nothing.
			Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\DORLATO GmbH\" + KEY, false);
		}

		[Fact]
		public void EachValueTypeIsReadBackAndMissingValuesGiveTheirDefaults()
		{
			dorlatoConfig xConf = new dorlatoConfig(KEY);
			DateTime dt = new DateTime(2007, 3, 4, 5, 6, 7);

			// Nothing is stored yet, so each read returns the default passed in.
			Assert.Equal("none", xConf.GetValue("s", "none"));
			Assert.Equal(-4, xConf.GetValue("n", -4));
			Assert.True(xConf.GetValue("y", true));
			Assert.Equal(dt, xConf.GetValue("dt", dt));
			Assert.Equal(new Point(1, 2), xConf.GetValue("pt", new Point(1, 2)));

			Assert.True(xConf.SetValue("s", "text"));
			xConf.SetValue("n", 42);
			xConf.SetValue("y", false);
			xConf.SetValue("dt", dt.AddDays(1));
			xConf.SetValue("pt", new Point(12, -5));

			// A second instance reads the values back, which shows they reached the registry
			// rather than staying in xConf.
			dorlatoConfig xOther = new dorlatoConfig(KEY);
			Assert.Equal("text", xOther.GetValue("s", "none"));
			Assert.Equal(42, xOther.GetValue("n", -4));
			Assert.False(xOther.GetValue("y", true));
			Assert.Equal(dt.AddDays(1), xOther.GetValue("dt", dt));
			Assert.Equal(new Point(12, -5), xOther.GetValue("pt", new Point(1, 2)));

			// A three-part string cannot be read as a Point, so the read falls back to its default
			// of (7, 8).
			xConf.SetValue("pt", "1,2,3");
			Assert.Equal(new Point(7, 8), xOther.GetValue("pt", new Point(7, 8)));
		}

		[Fact]
		public void ShutdownCodesMapToMinutes()
		{
			// Config is static and shared between tests, so the old code is kept and restored in
			// finally even when an assertion fails.
			int nSaved = visCrypt.Config.ShutdownAfterTime;
			try
			{
				int[] anMinutes = new int[5];
				for (int n = 0; n < 5; n++)
				{
					visCrypt.Config.ShutdownAfterTime = n;
					anMinutes[n] = visCrypt.Config.ShutdownAfterTimeMinutes;
				}
				Assert.Equal(new[] { 0, 1, 5, 15, 60 }, anMinutes);
			}
			finally
			{
				visCrypt.Config.ShutdownAfterTime = nSaved;
			}
		}
	}
}
