using Rage;
using System;
using System.Windows.Forms;

namespace BelreMex
{
    /// <summary>
    /// Delays the game's natural weather changes by pinning the current weather, then letting the
    /// queued one through after a delay scaled by SecondsPerMinute.
    /// </summary>
    internal class WeatherManager
    {
        private LocationTracker locationTracker = new LocationTracker();
        private bool weatherChangeInProgress = false;
        /// <summary>
        /// Starts true so no change is intercepted until the game has completed one weather change
        /// on its own after start or an interruption.
        /// </summary>
        private bool waitingForNaturalChange = true;
        private bool debug = false;
        private float weatherDelayDefault = 40f;
        private float weatherDelayBase = 40f;
        private float weatherDelay = 0f;
        private float weatherTransitionTime = 15f;

        private WeatherTypeIndex previousWeatherType = WeatherTypeIndex.Null;
        private WeatherTypeIndex prominentWeatherType = WeatherTypeIndex.Null;
        private WeatherTypeIndex nextWeatherType = WeatherTypeIndex.Null;
        private WeatherTypeIndex queuedWeather = WeatherTypeIndex.Null;
        private float weatherTimer = 0f;
        private float logTimer = 0f;
        private float lastLoggedWeatherTimer = 0f;
        public int SecondsPerMinute { get; private set; }

        /// <summary>
        /// Called again on every clock re-enable, which re-reads location and weather and draws a
        /// fresh delay.
        /// </summary>
        public void Init(int secondsPerMinute, bool debug)
        {
            this.SecondsPerMinute = secondsPerMinute;
            locationTracker.Init();
            UpdateCurrentWeatherTypes();
            weatherDelay = GetWeatherDelay();

            // Set after GetWeatherDelay, so the delay log line from Init uses the previous debug
            // value.
            this.debug = debug;
        }

        /// <summary>
        /// Returns true when it slept through a weather transition.
        /// </summary>
        public bool Update()
        {
            bool transitioned = false;
            locationTracker.Update();
            UpdateCurrentWeatherTypes();
            

            if (Input.IsKeyDown(Keys.NumPad7))
            {
                LogWeatherDebugInfo();
                GameFiber.Sleep(500);
            }
            // Any interruption drops a pending delay and blocks new interceptions until a natural
            // change is seen again.
            if((locationTracker.HasLocationChanged() || Game.IsLoading || Game.IsScreenFadedOut || Game.IsMissionActive || Game.LocalPlayer.IsDead) || Game.LocalPlayer.Character.IsDead)
            {
                waitingForNaturalChange = true;
                if (weatherChangeInProgress)
                {
                    // Something interrupted the delayed weather change,
                    // so cancel the weather change here
                    CancelWeatherDelay();

                }
            }
            else
            {
                // Game wants to change the current weather.
                if (prominentWeatherType != nextWeatherType && !weatherChangeInProgress && !waitingForNaturalChange)
                {
                    Debug("Game has initiated a weather change!");
                    
                    // Save the next weather somewhere
                    queuedWeather = nextWeatherType;

                    // Drawn anew for each intercepted change so successive delays differ.
                    weatherDelay = GetWeatherDelay();

                    Debug("Delaying for " + Math.Round(weatherDelay) + "s"); 

                    // Log the queued weather type
                    Debug("Current Weather: " + prominentWeatherType);
                    Debug("Next Weather: " + nextWeatherType);
                    Debug("Queued: " + queuedWeather);
                    
                    // Set the world weather to the current weather to cancel the transition request 
                    World.Weather.SwitchAndPersist(prominentWeatherType);

                    // Tell the plugin we're trying to change the weather so we don't intervene
                    // while we're delaying the weather
                    weatherChangeInProgress = true;
                }

                // Timer uses game time scaled by the game's speed, so slow motion and pauses
                // stretch the delay.
                if (weatherChangeInProgress)
                {
                    weatherTimer += Game.DeltaTime * Game.TimeScale;
                    // Time we're waiting to transition the weather
                    if (weatherTimer >= weatherDelay)
                    {
                        // Sleep blocks the whole plugin fiber, so the held clock stops for the
                        // transition time while the game's clock runs on.
                        Debug(Math.Round(weatherTimer) + "s");
                        Debug("Weather transitioning after delaying for " + Math.Round(weatherTimer) + "s");
                        // Transition to the next type over weatherTransitionTime seconds
                        World.Weather.SwitchAndPersist(queuedWeather, weatherTransitionTime);

                        // Wait for the weather to transition
                        GameFiber.Sleep((int)weatherTransitionTime * 1000);
                        transitioned = true;

                        // Set queuedWeather back to the enum default value. So next weather check doesn't transition to queued weather again
                        queuedWeather = WeatherTypeIndex.Null;

                        // Set the world back to the default
                        World.Weather.PersistentType = WeatherTypeIndex.Null;

                        // Reset the delay
                        weatherTimer = 0f;

                        // Re-read after the switch so the next frame does not see the old
                        // prominent type and intercept again.
                        UpdateCurrentWeatherTypes();

                        Debug("Weather transitioned");
                        Debug("Current Weather: " + prominentWeatherType);
                        Debug("Queued: " + queuedWeather);


                        // We're no longer in a position where we need to respond with the weather manager
                        weatherChangeInProgress = false;
                    }
                }


                // Game decided on its own to change the weather.
                // There's no checks to ensure this is caused by the game
                if (previousWeatherType != prominentWeatherType && waitingForNaturalChange)
                {
                    Debug("Game naturally changed weather.");
                    waitingForNaturalChange = false;
                    LogWeatherDebugInfo();
                }

                // Prints the remaining delay about every 10 s of game time, only if the timer
                // moved.
                if (weatherChangeInProgress)
                {
                    logTimer += Game.DeltaTime * Game.TimeScale;
                    if (logTimer >= 10)
                    {
                        if (lastLoggedWeatherTimer != weatherTimer)
                        {
                            Debug(Math.Round(weatherDelay - weatherTimer) + "s");
                        }
                        lastLoggedWeatherTimer = weatherTimer;
                        logTimer = 0;
                    }
                }
            }
            return transitioned;
        }

        public void LogWeatherDebugInfo()
        {
            Debug("");
            Debug("[Weather Debug Info]");
            Debug("Previous Weather: " + previousWeatherType);
            Debug("Current Weather: " + prominentWeatherType);
            Debug("Next Weather: " + nextWeatherType);
            Debug("Queued Weather: " + queuedWeather);
            Debug("Persistent: " + World.Weather.PersistentType);
            Debug("WeatherDelay: " + weatherTimer + "s | " + weatherDelay + "s");
            Debug("IsWeatherChanging: " + weatherChangeInProgress);
            Debug("Transition Progress: " + World.Weather.TransitionProgress);
            Debug("Location: " + locationTracker.CurrentLocation);
            Debug("Location Changed: " + waitingForNaturalChange);
            Debug("IsMissionActive: " + Game.IsMissionActive);
            Debug("");
        }

        /// <summary>
        /// Releases the pinned weather so the game may pick freely; safe to call with nothing
        /// pending.
        /// </summary>
        private void CancelWeatherDelay()
        {
            Game.LogTrivial("Something happened [Location Changed, Mission Started, Loading Screen, Died Or Manual Exit] while delaying weather.");
            Game.LogTrivial("Cancelling Weather Delay.");

            weatherChangeInProgress = false;

            // Set the world weather back
            World.Weather.PersistentType = WeatherTypeIndex.Null;

            // Reset queuedWeather to the default enum value.
            queuedWeather = WeatherTypeIndex.Null;

            // Reset timers
            logTimer = 0f;
            weatherTimer = 0f;
        }

        private void UpdateCurrentWeatherTypes()
        {
            previousWeatherType = World.Weather.PreviousType;
            prominentWeatherType = World.Weather.ProminentType;
            nextWeatherType = World.Weather.NextType;
        }
        public void OnExit()
        {
            locationTracker.OnExit();
            CancelWeatherDelay();
        }
        private void Debug(string str)
        {
            if (debug)
            {
                Game.LogTrivialDebug(str);
            }
        }
        /// <summary>
        /// Example with SecondsPerMinute 4: 40*4 plus a random value in [-20, 20] gives 140–180,
        /// plus 40 base gives 180–220 s.
        /// </summary>
        private float GetWeatherDelay()
        {
            // Randomize the range a little bit so it's a bit diff each time.
            float delay = Math.Abs(weatherDelayDefault * SecondsPerMinute + MathHelper.GetRandomSingle(-5 * SecondsPerMinute, 5 * SecondsPerMinute));
            delay = delay + weatherDelayBase;

            Debug("Generated new weather delay: " + delay + " seconds");
            return delay;
        }
    }
}
