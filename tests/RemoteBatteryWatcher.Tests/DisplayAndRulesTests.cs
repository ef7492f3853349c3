/*
 * Checks how shared reports become display rows and the rules BatteryInformation applies to them:
 * watch flags saved through WATCHING_LIST and read back, each row's interval, elapsed time and
 * icon path, and the bounds of the level code, expiry and low level. Each test writes reports into
 * a new share folder through Reach, and private steps are reached by reflection.
 */
using System;
using System.Collections.Generic;
using RemoteBatteryWatcher.Properties;
using Xunit;

namespace RemoteBatteryWatcher.Tests
{
	public class DisplayAndRulesTests
	{
		/// <summary>
		/// Display rows made from the share folder, as updateInformations makes them after the
		/// local reading.
		/// </summary>
		private static List<DispInformation> rowsOf(Informations informations)
		{
			// The Informations object's own BatteryInformation is reloaded from the share folder
			// alone. The row list is then emptied before makeInformations, so index 0 is the
			// report just read.
			BatteryInformation bi = (BatteryInformation)Reach.field(informations, "bi");
			Reach.readRemote(bi);
			informations.getInformations().Clear();
			Reach.call(informations, "makeInformations");
			return informations.getInformations();
		}

		[Fact]
		public void checkedRowIsSavedAsWatchedAndReadsBackWatched()
		{
			Reach.useShareFolder();
			Reach.shareReport("tablet", 42, 0, 300, DateTime.Now);
			Informations informations = new Informations();
			List<DispInformation> rows = rowsOf(informations);
			Assert.False(rows[0].Watching);

			// setWatchTarget reads the Watching flag of each row and saves the checked names as a
			// JSON array.
			rows[0].Watching = true;
			informations.setWatchTarget();
			Assert.Equal("[\"tablet\"]", Settings.Default.WATCHING_LIST);

			// A new BatteryInformation shows that the flag comes from the saved settings and not
			// from memory.
			BatteryInformation bi = new BatteryInformation();
			Reach.readRemote(bi);
			Assert.True(bi.isWatching("tablet"));
			Assert.Equal(new[] { "tablet" }, bi.getWatchDevNameList());
		}

		[Fact]
		public void rowShowsIntervalInMinutesElapsedTimeAndIconPath()
		{
			Reach.useShareFolder();
			// An interval of 300 s shows as 5 minutes, and 20 min 5 s shows as 20 minute(s). Level
			// 85 falls in the 80 code, and plugged 1 picks the ac folder.
			Reach.shareReport("tablet", 85, 1, 300, DateTime.Now.AddMinutes(-20).AddSeconds(-5));
			DispInformation row = rowsOf(new Informations())[0];

			Assert.Equal(5, row.Interval);
			Assert.Equal("20 minute(s)", row.LastUpdate);
			// Three intervals (15 minutes) have passed, so the report shows as expired.
			Assert.Equal(@"..\icons\expire\ac\bat080.png", row.Image);
		}

		[Fact]
		public void levelCodeExpiryAndLowLevelChangeAtTheirBounds()
		{
			BatteryInformation bi = new BatteryInformation();
			// The asserted points give these bands: below 10 gives 0, 10 to 29 gives 20, 30 starts
			// 40, 89 is still 80 and 90 gives 100.
			Assert.Equal(0, bi.getBatteryLevelCode(9));
			Assert.Equal(20, bi.getBatteryLevelCode(10));
			Assert.Equal(20, bi.getBatteryLevelCode(29));
			Assert.Equal(40, bi.getBatteryLevelCode(30));
			Assert.Equal(80, bi.getBatteryLevelCode(89));
			Assert.Equal(100, bi.getBatteryLevelCode(90));

			Assert.False(bi.isExpired(DateTime.Now.AddMinutes(-14), 300));
			// With a 300 s interval the cut is three intervals: 14 minutes is fresh and 16 is
			// expired. An unknown device counts as expired.
			Assert.True(bi.isExpired(DateTime.Now.AddMinutes(-16), 300));
			Assert.True(bi.isExpired("unknown"));

			// LOW_THRESHOLD is 20: a level under it is low, the threshold itself is not.
			Reach.useShareFolder();
			Reach.shareReport("tablet", 19, 0, 300, DateTime.Now);
			bi = new BatteryInformation();
			Reach.readRemote(bi);
			Assert.True(bi.isLowLevel("tablet"));
			// Rewriting the same device and reading again replaces its earlier level.
			Reach.shareReport("tablet", 20, 0, 300, DateTime.Now);
			Reach.readRemote(bi);
			Assert.False(bi.isLowLevel("tablet"));
		}
	}
}
