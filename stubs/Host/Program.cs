// Stand-in for the Rage plugin host and the game: loads the plugin, calls its entry point, and
// plays the game's side from commands typed on standard input, one a line.
using System;
using System.Reflection;
using System.Windows.Forms;
using Rage;
using Rage.Attributes;

namespace Host
{
    internal static class Program
    {
        private static int pendingFrames;
        private static bool inputEnded;
        private static MethodInfo exitPoint;

        private static void Main(string[] args)
        {
            Assembly plugin = Assembly.LoadFrom(args[0]);
            PluginAttribute registration = plugin.GetCustomAttribute<PluginAttribute>();
            exitPoint = FindMethod(plugin, registration.ExitPoint);
            Game.Start();
            GameFiber.FrameStarting = PlayCommands;
            FindMethod(plugin, registration.EntryPoint).Invoke(null, null);
        }

        private static MethodInfo FindMethod(Assembly plugin, string fullName)
        {
            int dot = fullName.LastIndexOf('.');
            return plugin.GetType(fullName.Substring(0, dot), true).GetMethod(fullName.Substring(dot + 1));
        }

        /// <summary>
        /// Runs before each frame: reads commands while no frames are pending, and calls the exit
        /// point once input ends, after which frames play until the plugin's loop finishes.
        /// </summary>
        private static void PlayCommands()
        {
            while (pendingFrames == 0 && !inputEnded)
            {
                string line = Console.ReadLine();
                if (line == null)
                {
                    inputEnded = true;
                    exitPoint.Invoke(null, null);
                }
                else if (line.Trim() != "")
                {
                    try
                    {
                        Run(line.Trim().Split(new[] { ' ' }, 2));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("error: " + line + ": " + e.Message);
                    }
                }
            }
            if (pendingFrames > 0)
            {
                pendingFrames--;
            }
        }

        private static void Run(string[] command)
        {
            string argument = command.Length > 1 ? command[1].Trim() : null;
            switch (command[0])
            {
                case "wait":
                    pendingFrames = (int)Math.Round(double.Parse(argument) / Game.DeltaTime);
                    break;
                case "key":
                    Input.PressedKey = (Keys)Enum.Parse(typeof(Keys), argument, true);
                    pendingFrames = 1;
                    break;
                case "time":
                    World.DateTime = World.DateTime.Date + TimeSpan.Parse(argument);
                    break;
                case "weather":
                    World.Weather.StartChange((WeatherTypeIndex)Enum.Parse(typeof(WeatherTypeIndex), argument, true));
                    break;
                case "zone":
                    Game.LocalPlayer.Character.District = argument ?? throw new FormatException("a district name is missing");
                    break;
                case "loading":
                    Game.IsLoading = ReadSwitch(argument);
                    break;
                case "fade":
                    Game.IsScreenFadedOut = ReadSwitch(argument);
                    break;
                case "mission":
                    Game.IsMissionActive = ReadSwitch(argument);
                    break;
                case "dead":
                    Game.LocalPlayer.Character.IsDead = ReadSwitch(argument);
                    break;
                case "status":
                    Weather weather = World.Weather;
                    Ped player = Game.LocalPlayer.Character;
                    Console.WriteLine("status: " + World.DateTime.ToString("yyyy-MM-dd HH:mm:ss.fff")
                        + " | weather previous " + weather.PreviousType + ", prominent " + weather.ProminentType
                        + ", next " + weather.NextType + ", persisted " + weather.PersistentType
                        + " | cores " + player.HealthCore + "/" + player.StaminaCore + "/" + player.DeadEyeCore
                        + " | dead " + player.IsDead);
                    break;
                default:
                    throw new FormatException("unknown command");
            }
        }

        private static bool ReadSwitch(string argument)
        {
            if (argument != "on" && argument != "off")
            {
                throw new FormatException("expected on or off");
            }
            return argument == "on";
        }
    }
}
