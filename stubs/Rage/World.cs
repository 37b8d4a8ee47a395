// Stand-in for the game's world (clock and weather) behind the Rage plugin host's API.
using System;

namespace Rage
{
    public enum WeatherTypeIndex
    {
        Null,
        Sunny,
        Clouds,
        Overcast,
        Rain,
        Thunder,
        Fog,
        Snow
    }

    public static class World
    {
        /// <summary>
        /// The game's own clock rate: 2 real seconds a game minute.
        /// </summary>
        private const float GameSecondsPerSecond = 30f;

        public static DateTime DateTime { get; set; }
        public static Weather Weather { get; internal set; }

        internal static void PlayFrame()
        {
            DateTime = DateTime.AddSeconds(Game.DeltaTime * Game.TimeScale * GameSecondsPerSecond);
            Weather.PlayFrame();
        }
    }

    public class Weather
    {
        private bool changeJustStarted;

        public WeatherTypeIndex PreviousType { get; private set; } = WeatherTypeIndex.Sunny;
        public WeatherTypeIndex ProminentType { get; private set; } = WeatherTypeIndex.Sunny;
        public WeatherTypeIndex NextType { get; private set; } = WeatherTypeIndex.Sunny;
        public WeatherTypeIndex PersistentType { get; set; }

        public float TransitionProgress
        {
            get { return NextType == ProminentType ? 1f : 0f; }
        }

        /// <summary>
        /// The game starts a change to type; it completes on a later frame unless a weather is
        /// persisted.
        /// </summary>
        public void StartChange(WeatherTypeIndex type)
        {
            NextType = type;
            changeJustStarted = true;
        }

        public void SwitchAndPersist(WeatherTypeIndex type, float seconds = 0f)
        {
            PersistentType = type;
            ProminentType = type;
            NextType = type;
        }

        internal void PlayFrame()
        {
            if (NextType != ProminentType && PersistentType == WeatherTypeIndex.Null && !changeJustStarted)
            {
                PreviousType = ProminentType;
                ProminentType = NextType;
            }
            changeJustStarted = false;
        }
    }
}
