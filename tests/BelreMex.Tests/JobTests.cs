using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BelreMex;
using Rage;
using Xunit;

// The plugin and the game stand-in keep static state, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelreMex.Tests
{
    /// <summary>
    /// Each test runs the plugin as the host does: writes the settings, starts Time_Scale.Main
    /// with the frame hook playing the game's side, and stops it through Time_Scale.Stop.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// A relative path, so the file lands under the test run's working folder, which Play
        /// creates first.
        /// </summary>
        private const string SettingsPath = "C#Plugins/BelreMex.ini";
        /// <summary>
        /// The same moment Game.Start puts the clock at, so expected times are built from it.
        /// </summary>
        private static readonly DateTime Start = new DateTime(1899, 6, 1, 8, 0, 0);

        /// <summary>
        /// Plays frames of 1/60 s, calling game with each frame's number, and stops the plugin
        /// at the given second; returns what the plugin printed. Null settings: no settings file.
        /// </summary>
        private static string Play(string settings, double seconds, Action<int> game)
        {
            Directory.CreateDirectory("C#Plugins");
            // Deleting before writing makes null settings mean a missing file, whatever an earlier
            // test left there.
            File.Delete(SettingsPath);
            if (settings != null)
            {
                File.WriteAllText(SettingsPath, settings);
            }
            // Resets the static clock, weather, player and flags that the previous test changed.
            Game.Start();
            int frame = 0;
            GameFiber.FrameStarting = () =>
            {
                // Stop is requested from inside frame (int)(seconds * 60), for example frame 600
                // for 10 s, and the callback still plays that frame.
                if (++frame == (int)(seconds * 60))
                {
                    Time_Scale.Stop();
                }
                game(frame);
            };
            StringWriter output = new StringWriter();
            // Set before Main so every Display and Log line, including the unload line after Stop,
            // is captured.
            Console.SetOut(output);
            // The flag is static and outlives each test, so every run sets it again before Main.
            Time_Scale.running = true;
            Time_Scale.Main();
            return output.ToString();
        }

        private static void AssertClock(DateTime expected)
        {
            // A second each way, because the stub clock moves in half-second steps a frame at the
            // game's rate and the plugin's switches fall on frame edges; 10:26:15 computed passes
            // against 10:26:16.
            Assert.InRange(World.DateTime, expected.AddSeconds(-1), expected.AddSeconds(1));
        }

        /// <summary>
        /// A first natural change to Clouds at 1 s, then at 3 s the game starts a change to Rain.
        /// </summary>
        private static void ChangeWeatherTwice(int frame)
        {
            // Frame 60 is 1 s in; the stub completes a started change on a later frame unless a
            // weather is persisted.
            if (frame == 60)
            {
                World.Weather.StartChange(WeatherTypeIndex.Clouds);
            }
            if (frame == 120)
            {
                // By 2 s the first change must have gone through untouched.
                Assert.Equal(WeatherTypeIndex.Clouds, World.Weather.ProminentType);
                Assert.Equal(WeatherTypeIndex.Null, World.Weather.PersistentType);
            }
            if (frame == 180)
            {
                // The other tests expect this second change to be held, with Clouds persisted by
                // frame 240.
                World.Weather.StartChange(WeatherTypeIndex.Rain);
            }
        }

        [Fact]
        public void LoadCreatesMissingSettingsAndShowsLoaded()
        {
            // The callback checks on every frame, so the file must already exist when the first
            // frame starts.
            string output = Play(null, 1, frame => Assert.True(File.Exists(SettingsPath)));
            Assert.StartsWith("[DisplayHelp] BelreMex v0.4 Loaded.", output);
        }

        /// <summary>
        /// By default 10 s gives 150 game seconds, 15 per real second, half the stub's 30;
        /// SecondsPerMinute=2 gives 300, the game's own rate. A jump to 15:00 at 1 s adds 9 × 15 =
        /// 135 s to reach 15:02:15, a jump to 08:30 is ignored, and 23:59 plus about 136 s rolls
        /// into the next day.
        /// </summary>
        [Theory]
        [InlineData("", null, "08:02:30")]
        [InlineData("[TimeSettings]\nSecondsPerMinute=2", null, "08:05:00")]
        [InlineData("", "15:00", "15:02:15")]
        [InlineData("", "08:30", "08:02:30")]
        [InlineData("", "23:59", "1.00:01:16")]
        public void ClockRunsSlowedAdoptingHourJumpsButNotMinuteDrift(string settings, string setAtOneSecond, string expectedAtTen)
        {
            Play(settings, 10, frame =>
            {
                // Set at the start of frame 60, before that frame plays.
                if (frame == 60 && setAtOneSecond != null)
                {
                    World.DateTime = Start.Date + TimeSpan.Parse(setAtOneSecond);
                }
            });
            AssertClock(Start.Date + TimeSpan.Parse(expectedAtTen));
        }

        [Fact]
        public void ToggleKeyTurnsTheClockOffAndOn()
        {
            string output = Play("[TimeSettings]\nToggleKey=T", 7, frame =>
            {
                if (frame == 60 || frame == 300)
                {
                    // Held for that frame only, since Yield clears the key before the next frame's
                    // callback.
                    Input.PressedKey = Keys.T;
                }
            });
            // 1 s slowed, 4 s at the game's own rate, adopted when on; the held copy then ignores
            // the game's run during the 0.5 s debounce and moves on slowed for 1.5 s.
            AssertClock(Start.AddSeconds(15 + 120 + 22.5));
            // Singleline lets the dot span the lines between the two messages, which must appear
            // in this order.
            Assert.Matches(new Regex("Time Scale is off.*Time Scale is on", RegexOptions.Singleline), output);
        }

        [Fact]
        public void SwitchingOffLeavesTheWorldAtTheHeldTimeAndCancelsTheDelay()
        {
            Play("", 15, frame =>
            {
                ChangeWeatherTwice(frame);
                // A mission is active from 4 s up to the frame on which Z is pressed, at 14 s.
                Game.IsMissionActive = frame >= 240 && frame < 840;
                if (frame == 840)
                {
                    // With empty settings, Z is the key this test expects to switch the clock off.
                    Input.PressedKey = Keys.Z;
                }
                if (frame == 841)
                {
                    // The mission let the game's clock run; the clock stood at 4 s of slowed time.
                    AssertClock(Start.AddSeconds(60 + 0.5));
                    // No weather may stay persisted once the clock is switched off.
                    Assert.Equal(WeatherTypeIndex.Null, World.Weather.PersistentType);
                }
            });
        }

        [Fact]
        public void DebugModeRefillsCoresAndLogsWeatherLines()
        {
            // The first change at 1 s must bring the natural-change log line.
            string output = Play("[Debug]\nDebug=true", 3, frame => ChangeWeatherTwice(frame));
            Assert.Contains("[DisplayNotification] Debug mode is on, refilling cores.", output);
            Ped player = Game.LocalPlayer.Character;
            // The stub Ped starts every core at 50, so 100 shows a refill.
            Assert.Equal(new[] { 100, 100, 100 }, new[] { player.HealthCore, player.StaminaCore, player.DeadEyeCore });
            Assert.Contains("[LogTrivialDebug] Game naturally changed weather.", output);
        }

        [Fact]
        public void KillKeyKillsThePlayer()
        {
            Play("", 2, frame =>
            {
                if (frame == 60)
                {
                    // Held for the one frame at 1 s; the stub's Ped flag then stays set to the
                    // end.
                    Input.PressedKey = Keys.NumPad1;
                }
            });
            Assert.True(Game.LocalPlayer.IsDead);
        }

        [Fact]
        public void WeatherChangeIsHeldThenLetThrough()
        {
            Play("", 240, frame =>
            {
                ChangeWeatherTwice(frame);
                // Frame 9000 is 150 s; 10:00 is an hour jump, which the clock tests show is
                // adopted.
                if (frame == 150 * 60)
                {
                    World.DateTime = Start.Date.AddHours(10);
                }
                if (frame == 170 * 60)
                {
                    // At 170 s the Rain change from 3 s is still held, with Clouds pinned.
                    Assert.Equal(WeatherTypeIndex.Clouds, World.Weather.ProminentType);
                    Assert.Equal(WeatherTypeIndex.Clouds, World.Weather.PersistentType);
                }
            });
            // From 150 s to 240 s is 90 s: 75 × 15 = 1125 s plus 15 × 30 = 450 s gives 26:15 past
            // 10:00.
            Assert.Equal(WeatherTypeIndex.Rain, World.Weather.ProminentType);
            Assert.Equal(WeatherTypeIndex.Null, World.Weather.PersistentType);
            // From 10:00, 75 s slowed and the 15 s transition at the game's own rate.
            AssertClock(Start.Date + new TimeSpan(10, 26, 16));
        }

        [Theory]
        [InlineData("district")]
        [InlineData("loading")]
        [InlineData("fade")]
        [InlineData("mission")]
        [InlineData("death")]
        public void InterruptionCancelsAPendingDelay(string interruption)
        {
            // Starts at Sunny, not Null, so the final assertion fails if frame 241 is never read.
            WeatherTypeIndex pinnedAfter = WeatherTypeIndex.Sunny;
            string output = Play("", 6, frame =>
            {
                ChangeWeatherTwice(frame);
                if (frame == 240)
                {
                    Assert.Equal(WeatherTypeIndex.Clouds, World.Weather.PersistentType);
                    // Every case sets all five inputs, so only the named one differs; BigValley
                    // changes what the map-zone native answers, since the stub returns the hash of
                    // the district name.
                    Game.LocalPlayer.Character.District = interruption == "district" ? "BigValley" : "Heartlands";
                    Game.IsLoading = interruption == "loading";
                    Game.IsScreenFadedOut = interruption == "fade";
                    Game.IsMissionActive = interruption == "mission";
                    Game.LocalPlayer.Character.IsDead = interruption == "death";
                }
                if (frame == 241)
                {
                    // Read one frame later: the cancel must take effect within a frame.
                    pinnedAfter = World.Weather.PersistentType;
                }
            });
            Assert.Equal(WeatherTypeIndex.Null, pinnedAfter);
            Assert.Contains("[LogTrivial] Cancelling Weather Delay.", output);
        }

        [Fact]
        public void DebugDumpReadsAnUnlistedZoneAsUnknown()
        {
            string output = Play("[Debug]\nDebug=true", 2, frame =>
            {
                if (frame == 30)
                {
                    // The stub's map-zone native will answer with this name's hash, which the test
                    // expects the plugin to have no district for.
                    Game.LocalPlayer.Character.District = "Nowhere";
                }
                if (frame == 60)
                {
                    Input.PressedKey = Keys.NumPad7;
                }
            });
            Assert.Contains("[DisplaySubtitle] No district found for hash: " + Game.GetHashKey("Nowhere"), output);
            Assert.Contains("[LogTrivialDebug] [Weather Debug Info]", output);
            Assert.Contains("[LogTrivialDebug] Location: Unknown", output);
        }

        [Fact]
        public void UnloadCancelsThePendingDelayAndShowsUnloaded()
        {
            // Clouds has been pinned since 3 s, so a Null persisted type shows that stopping undid
            // it.
            string output = Play("", 5, frame => ChangeWeatherTwice(frame));
            Assert.Equal(WeatherTypeIndex.Null, World.Weather.PersistentType);
            // With the trailing newline, this requires the unload line to be the last thing
            // printed before Main returns.
            Assert.EndsWith("[DisplayHelp] BelreMex v0.4 Unloaded." + Environment.NewLine, output);
        }
    }
}
