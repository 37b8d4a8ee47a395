/*
 * Plugin entry and exit: Main builds one Daylight, calls Update once per frame until Stop clears
 * running, and always calls OnExit.
 */
using Rage;

[assembly: Rage.Attributes.Plugin("BelreMex", EntryPoint = "BelreMex.Time_Scale.Main", ExitPoint = "BelreMex.Time_Scale.Stop")]

namespace BelreMex
{
    public class Time_Scale
    {
        public static bool running = true;

        public static void Main()
        {
            Daylight daylight = new Daylight();
            try
            {
                daylight.Init();
                // Checked once per frame, so Stop takes effect after the current Update returns.
                while (running)
                {
                    daylight.Update();
                    GameFiber.Yield();
                }
            }
            finally
            {
                daylight.OnExit();
            }
        }

        public static void Stop()
        {
            running = false;
        }
    }
}
