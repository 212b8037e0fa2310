/*
 * Tests for sunburst chart rules: how zero, negative or missing data is drawn, how the hole,
 * visible depth, start angle and sweep direction place sectors, how a bad layout stream is
 * rejected, and how a flat adapter follows its bound list. Charts come from the statically
 * imported Sunburst helpers. Each test probes a point by radius and angle, then compares the hit
 * label, tooltip, exported pixel colour or adapter description. The TreeMap collection keeps these
 * tests from running in parallel with others in the same collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using DevExpress.Utils;
using DevExpress.XtraTreeMap;
using Xunit;
using static Syderex.Tests.TreeMap.Sunburst;

namespace Syderex.Tests.TreeMap {
	/// <summary>
	/// Row type bound by the flat and hierarchical adapters below.
	/// </summary>
	public class Sale {
		public string Region { get; set; }
		public double Amount { get; set; }
	}

	[Collection("TreeMap")]
	public class SunburstRuleTests {
		[Fact]
		public void ZeroAndNegativeValuesGetNoSectorAndNoColourRange() {
			// B is the only positive value, so it fills the whole inner ring; G and its child g1
			// are both zero and get no sector.
			SunburstItemStorage storage = Storage(Item(0, "Z"), Item(-3, "N"), Item(2, "B"), Item(0, "G", Item(0, "g1")));
			using(SunburstControl chart = Chart(storage)) {
				Assert.All(new[] { 10, 120, 200, 300 }, angle => Assert.Equal("B", HitLabel(chart, Polar(40, angle))));
				// Nothing is drawn in the second ring, since B has no children.
				Assert.Null(HitLabel(chart, Polar(80, 10)));
				Assert.Equal("B: 2", ((IToolTipControlClient)chart).GetObjectInfo(Polar(40, 10)).Text);
			}
			TreeMapItem zero = new TreeMapItem(0, null, null, null);
			ITreeMapColorizer gradient = new TreeMapGradientColorizer { StartColor = Color.White, EndColor = Color.Black };
			// A zero item still gets the start colour rather than failing.
			AssertColor(Color.White, gradient.GetItemColor(zero, new TreeMapItemGroupInfo()));
			ITreeMapColorizer groupGradient = new TreeMapGroupGradientColorizer { Palette = RedLimeBlue, GradientColor = Color.White, Max = 1 };
			AssertColor(Color.Red, groupGradient.GetItemColor(zero, new TreeMapItemGroupInfo { ItemCount = 1 }));
		}

		[Fact]
		public void EmptyDataOrNoRoomDrawsNoSectorsAndHitsNothing() {
			DataTable table = new DataTable();
			table.Columns.Add("Amount", typeof(double));
			table.Rows.Add(5.0);
			// Cases: no adapter, an empty storage, only zero items, a flat adapter with no value
			// member, a flat adapter with no source, and a hierarchical adapter given only a
			// source.
			ISunburstDataAdapter[] adapters = { null, new SunburstItemStorage(), Storage(Item(0, "Z", Item(0, "z"))),
				new SunburstFlatDataAdapter { DataSource = table }, new SunburstFlatDataAdapter { ValueDataMember = "Amount" },
				new SunburstHierarchicalDataAdapter { DataSource = new List<Sale> { new Sale { Amount = 5 } } } };
			foreach(ISunburstDataAdapter adapter in adapters)
				using(SunburstControl chart = Chart(adapter))
				using(Bitmap bitmap = Export(chart)) {
					AssertColor(Color.White, bitmap, Polar(60, 45));
					Assert.Null(HitLabel(chart, Polar(60, 45)));
					Assert.Null(((IToolTipControlClient)chart).GetObjectInfo(Polar(60, 45)));
				}
			using(SunburstControl chart = Chart(Tree())) {
				// A 3×3 control leaves no room for rings; the export must still succeed.
				chart.Size = new Size(3, 3);
				Export(chart).Dispose();
				Assert.Null(HitLabel(chart, new Point(1, 1)));
			}
		}

		[Fact]
		public void HoleRadiusAndMaxVisibleLevelShapeTheRings() {
			using(SunburstControl chart = Chart(Tree())) {
				chart.MaxVisibleLevel = 1;
				// With one visible level, the top level stretches outward, so radius 80 falls on
				// A.
				Assert.Equal("A", HitLabel(chart, Polar(80, 10)));
				// At 50 percent, radius 40 lies inside the hole, which reports the centre label
				// instead of a sector.
				chart.HoleRadiusPercent = 50;
				Assert.True(chart.CalcHitInfo(Polar(40, 30)).InCenterLabel);
				Assert.Null(HitLabel(chart, Polar(40, 30)));
				chart.MaxVisibleLevel = 0;
				Assert.Equal("A", HitLabel(chart, Polar(60, 10)));
				// a1 is 1 of A's 4, so it spans the first 45 degrees and 10 degrees falls inside
				// it.
				Assert.Equal("a1", HitLabel(chart, Polar(90, 10)));
				chart.CenterLabel.Visible = false;
				Assert.False(chart.CalcHitInfo(Polar(40, 30)).InCenterLabel);
			}
		}

		[Fact]
		public void StartAngleAndSweepDirectionPlaceTheFirstSector() {
			using(SunburstControl chart = Chart(Storage(Item(1, "C"), Item(3, "D")))) {
				// C is 1 of 4, so it spans 90 degrees and its middle is 45 degrees from the start.
				// For example, starting at 90 clockwise gives 90 to 180 with a middle of 135. D's
				// middle is always 180 degrees further on.
				var cases = new[] {
					new { Start = 0.0, Direction = SunburstSweepDirection.Clockwise, Middle = 45 },
					new { Start = 0.0, Direction = SunburstSweepDirection.Counterclockwise, Middle = 315 },
					new { Start = 90.0, Direction = SunburstSweepDirection.Clockwise, Middle = 135 },
					new { Start = 90.0, Direction = SunburstSweepDirection.Counterclockwise, Middle = 225 } };
				foreach(var c in cases) {
					chart.StartAngle = c.Start;
					chart.SweepDirection = c.Direction;
					Assert.Equal("C", HitLabel(chart, Polar(60, c.Middle)));
					Assert.Equal("D", HitLabel(chart, Polar(60, c.Middle + 180)));
				}
			}
		}

		[Fact]
		public void InvalidLayoutStreamThrowsAndLeavesTheChart() {
			using(SunburstControl chart = Chart(Tree())) {
				chart.HoleRadiusPercent = 35;
				foreach(string text in new[] { "", "not xml", "<Layout><HoleRadiusPercent>50</HoleRadiusPercent>" })
					Assert.ThrowsAny<Exception>(() => chart.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(text))));
				// A failed load leaves earlier properties and data unchanged.
				Assert.Equal(35, chart.HoleRadiusPercent);
				Assert.Equal("A=4(a1=1,a2=3),B=4", Describe(chart.DataAdapter));
			}
		}

		[Fact]
		public void FlatDataFollowsOnlyTheListItIsBoundTo() {
			BindingList<Sale> first = new BindingList<Sale> { new Sale { Region = "East", Amount = 1 } };
			BindingList<Sale> second = new BindingList<Sale> { new Sale { Region = "West", Amount = 2 } };
			SunburstFlatDataAdapter adapter = new SunburstFlatDataAdapter { ValueDataMember = "Amount", LabelDataMember = "Region", DataSource = first };
			Assert.Equal("East=1", Describe(adapter));
			adapter.DataSource = second;
			// Changes to the old list must be ignored once the source has moved on.
			first.Add(new Sale { Region = "North", Amount = 3 });
			Assert.Equal("West=2", Describe(adapter));
			second.Add(new Sale { Region = "South", Amount = 4 });
			Assert.Equal("West=2,South=4", Describe(adapter));
			// Members are split on ';' and trimmed; repeating Region adds two group levels above
			// each leaf.
			adapter.GroupDataMembersSerializable = " Region ; Region ";
			Assert.Equal("West=2(West=2(West=2)),South=4(South=4(South=4))", Describe(adapter));
			adapter.DataSource = null;
			Assert.Equal("", Describe(adapter));
		}
	}
}
