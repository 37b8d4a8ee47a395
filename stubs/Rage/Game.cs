// Stand-in for the Rage plugin host's API and the game it drives, neither of which runs here: a
// plain game with only the members the plugin calls, played frame by frame through GameFiber.
using System;
using System.Windows.Forms;
using Rage.Native;

namespace Rage
{
    public static class Game
    {
        private const ulong GetMapZoneAtCoords = 0x43AD8FC02B429D33UL;
        private const int DistrictZoneType = 10;

        public static bool IsLoading { get; set; }
        public static bool IsScreenFadedOut { get; set; }
        public static bool IsMissionActive { get; set; }
        public static float DeltaTime { get; set; }
        public static float TimeScale { get; set; }
        public static Player LocalPlayer { get; private set; }

        /// <summary>
        /// Puts the game at its start: a fixed date and time, Sunny weather with nothing persisted,
        /// a living player in Heartlands, and no key, loading screen, fade or mission.
        /// </summary>
        public static void Start()
        {
            IsLoading = IsScreenFadedOut = IsMissionActive = false;
            DeltaTime = 1f / 60;
            TimeScale = 1f;
            LocalPlayer = new Player();
            Input.PressedKey = Keys.None;
            World.DateTime = new DateTime(1899, 6, 1, 8, 0, 0);
            World.Weather = new Weather();
        }

        public static void DisplayHelp(string text, int duration)
        {
            Print("DisplayHelp", text);
        }

        public static void DisplayNotification(string text, int duration)
        {
            Print("DisplayNotification", text);
        }

        public static void DisplaySubtitle(string text)
        {
            Print("DisplaySubtitle", text);
        }

        public static void LogTrivial(string text)
        {
            Print("LogTrivial", text);
        }

        public static void LogTrivialDebug(string text)
        {
            Print("LogTrivialDebug", text);
        }

        private static void Print(string kind, string text)
        {
            Console.WriteLine("[" + kind + "] " + text);
        }

        /// <summary>
        /// The game's name hash: Jenkins one-at-a-time over the lower-cased name.
        /// </summary>
        public static uint GetHashKey(string name)
        {
            uint hash = 0;
            foreach (char c in name.ToLowerInvariant())
            {
                hash += c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return hash;
        }

        /// <summary>
        /// Plays the one native the plugin calls: the map zone at a position, answered for the
        /// district zone type with the hash of the player's district.
        /// </summary>
        public static T CallNative<T>(ulong hash, NativeArgument[] arguments)
        {
            if (hash != GetMapZoneAtCoords || !DistrictZoneType.Equals(arguments[3].Value))
            {
                throw new NotSupportedException("Native 0x" + hash.ToString("X16") + " is not played here.");
            }
            return (T)(object)GetHashKey(LocalPlayer.Character.District);
        }
    }

    public class Player
    {
        public Ped Character { get; } = new Ped();
        public bool IsDead
        {
            get { return Character.IsDead; }
        }
    }

    public class Ped
    {
        public int HealthCore { get; set; } = 50;
        public int StaminaCore { get; set; } = 50;
        public int DeadEyeCore { get; set; } = 50;
        public Vector3 Position { get; set; } = new Vector3(-300f, 700f, 115f);
        public bool IsDead { get; set; }
        /// <summary>
        /// The district the ped stands in, by name; the map-zone native answers with its hash.
        /// </summary>
        public string District { get; set; } = "Heartlands";

        public void Kill()
        {
            IsDead = true;
        }
    }

    public static class GameFiber
    {
        /// <summary>
        /// Whatever drives the frames (the host program or a test): called before each frame to
        /// play the game's side, after the last frame's key is released.
        /// </summary>
        public static Action FrameStarting;

        public static void Yield()
        {
            Input.PressedKey = Keys.None;
            FrameStarting?.Invoke();
            World.PlayFrame();
        }

        public static void Sleep(int milliseconds)
        {
            for (float waited = 0f; waited * 1000 < milliseconds; waited += Game.DeltaTime)
            {
                Yield();
            }
        }
    }

    public static class Input
    {
        /// <summary>
        /// The key held down for the current frame, set by whatever drives the frames.
        /// </summary>
        public static Keys PressedKey { get; set; }

        public static bool IsKeyDown(Keys key)
        {
            return key != Keys.None && key == PressedKey;
        }
    }
}
