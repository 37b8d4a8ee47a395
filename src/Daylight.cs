/*
 * Runs the game clock at a set real-time rate by holding its own DateTime, moving it on each frame
 * by scaled frame time and writing it back to the world. Init loads settings and seeds the held
 * clock from the world, and Update runs once per frame: weather first, then the clock. When the
 * world's hour changes on its own, or the weather manager reports a transition, the world time
 * replaces the held time. Toggling off writes the held time back and cancels any delayed weather
 * change.
 */
using Rage;
using System;
using System.IO;
using System.Windows.Forms;

namespace BelreMex
{
    internal class Daylight
    {
        public string PluginName { get; set; } = "BelreMex";
        public string Version { get; set; } = "0.4";

        // Time Scale
        private Keys _toggleKey = Keys.Z;
        /// <summary>
        /// Starts true, so the scaled clock runs as soon as the plugin loads.
        /// </summary>
        private bool _isToggled = true;
        private bool debug = false;
        private int secondsPerMinute = 2;
        private int timeScale = 0;
        private DateTime _date;

        private readonly WeatherManager weatherManager = new WeatherManager();
        private int year, month, day;

        public void Init()
        {
            InitializationFile values = new InitializationFile("C#Plugins/BelreMex.ini");
            values.Create();
            // Each Read falls back to its given default, so a missing key gives 4 seconds per
            // minute even though the field starts at 2.
            secondsPerMinute = values.Read("TimeSettings", "SecondsPerMinute", 4);
            _toggleKey = values.Read("TimeSettings", "ToggleKey", Keys.Z);
            debug = values.Read("Debug", "Debug", false);

            Game.DisplayHelp($"{PluginName} v{Version} Loaded.", 1000);
            // Integer division: 4 gives 15 game seconds per real second, 7 gives 8 rather than
            // 8.57, values above 60 give 0 and freeze the clock, and 0 throws
            // DivideByZeroException.
            timeScale = 60 / secondsPerMinute;


            year = World.DateTime.Year;
            month = World.DateTime.Month;
            day = World.DateTime.Day;
            // Later rebuilds take the date from the time they are built from, so the held clock
            // moves on past midnight.
            _date = new DateTime(year, month, day, World.DateTime.Hour, World.DateTime.Minute, World.DateTime.Second, World.DateTime.Millisecond);

            if (debug)
            {
                Game.DisplayNotification("Debug mode is on, refilling cores.", 1000);
                Game.LocalPlayer.Character.HealthCore = 100;
                Game.LocalPlayer.Character.StaminaCore = 100;
                Game.LocalPlayer.Character.DeadEyeCore = 100;
            }
            weatherManager.Init(secondsPerMinute, debug);
        }

        public void Update()
        {
            if (Input.IsKeyDown(_toggleKey)) 
                ToggleClock();
            if (Input.IsKeyDown(Keys.NumPad1))
            {
                Game.LocalPlayer.Character.Kill();
                // Sleeping halts the whole plugin fiber, clock included, for half a second.
                GameFiber.Sleep(500);
            }

            if (_isToggled)
            {
                // The game's clock ran on at its own rate while the weather transitioned, so its
                // time is adopted rather than the stale held copy written back.
                if (weatherManager.Update())
                {
                    CheckCurrentTimeWithMinutes();
                }
            }

            // At timeScale 15, a 0.02 s frame and Game.TimeScale 1, the clock moves 0.02 × 1000 ×
            // 15 = 300 ms. A Game.TimeScale below 1 slows it along with the game.
            if (!Game.IsLoading && !Game.IsScreenFadedOut && !Game.IsMissionActive && _isToggled)
            {
                CheckCurrentTime();
                AddMilliSeconds(Game.DeltaTime * 1000 * timeScale * Game.TimeScale);
            }
        }

        private void CheckCurrentTime()
        {
            // Only the hour is compared, so a world change within the same hour is overwritten by
            // the next write of the held time.
            if (World.DateTime.Hour != _date.Hour)
            {
                _date = new DateTime(World.DateTime.Year, World.DateTime.Month, World.DateTime.Day, World.DateTime.Hour, World.DateTime.Minute, World.DateTime.Second, World.DateTime.Millisecond);
            }
        }

        private void CheckCurrentTimeWithMinutes()
        {
            // Minutes are compared as well, for spans where the world ran on by itself, such as
            // time spent toggled off or during a weather transition.
            if (World.DateTime.Hour != _date.Hour || World.DateTime.Minute != _date.Minute)
            {
                _date = new DateTime(World.DateTime.Year, World.DateTime.Month, World.DateTime.Day, World.DateTime.Hour, World.DateTime.Minute, World.DateTime.Second, World.DateTime.Millisecond);
            }
        }

        private void ToggleClock()
        {
            _isToggled = !_isToggled;
            // On enabling, the world time is adopted before the weather manager restarts. On
            // disabling, the held time is written back and the pending weather delay is cancelled.
            if (_isToggled)
            {
                Game.DisplayNotification("Time Scale is on", 1000);
                CheckCurrentTimeWithMinutes();
                weatherManager.Init(secondsPerMinute, debug);
                // reinitialize
            }
            if (!_isToggled)
            {
                World.DateTime = _date;
                weatherManager.OnExit();
                Game.DisplayNotification("Time Scale is off", 1000);
            }
            GameFiber.Sleep(500);
        }

        private void UpdateTime(DateTime date)
        {
            // A rollover past midnight from AddMilliseconds moves the date on to the next day.
            _date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond);
            World.DateTime = _date;
        }

        private void AddMilliSeconds(double ms)
        {
            _date = _date.AddMilliseconds(ms);
            UpdateTime(_date);
        }

        public void OnExit()
        {
            weatherManager.OnExit();
            Game.DisplayHelp($"{PluginName} v{Version} Unloaded.", 1000);
        }
    }
}
