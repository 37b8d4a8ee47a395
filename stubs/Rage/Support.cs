// Stand-in for the rest of the Rage plugin host's API that the plugin calls: its ini reader,
// vector, random helper, native arguments and plugin attribute.
using System;
using System.Globalization;
using System.IO;

namespace Rage
{
    public class InitializationFile
    {
        private readonly string path;

        public InitializationFile(string path)
        {
            this.path = path;
        }

        public void Create()
        {
            if (!File.Exists(path))
            {
                string folder = Path.GetDirectoryName(path);
                if (folder != "")
                {
                    Directory.CreateDirectory(folder);
                }
                File.WriteAllText(path, "");
            }
        }

        /// <summary>
        /// The value of key in section, parsed to the default's type; the default when the key is
        /// missing or unreadable.
        /// </summary>
        public T Read<T>(string section, string key, T defaultValue)
        {
            string current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (equals > 0 && Same(current, section) && Same(line.Substring(0, equals).Trim(), key))
                {
                    string value = line.Substring(equals + 1).Trim();
                    try
                    {
                        return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value, true) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                    }
                    catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
                    {
                        return defaultValue;
                    }
                }
            }
            return defaultValue;
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public static class MathHelper
    {
        private static readonly Random random = new Random();

        public static float GetRandomSingle(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }
    }
}

namespace Rage.Native
{
    public struct NativeArgument
    {
        public object Value;

        public static implicit operator NativeArgument(int value)
        {
            return new NativeArgument { Value = value };
        }

        public static implicit operator NativeArgument(float value)
        {
            return new NativeArgument { Value = value };
        }
    }
}

namespace Rage.Attributes
{
    /// <summary>
    /// Tells the host the plugin's name and the full names of its entry and exit points.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string EntryPoint { get; set; }
        public string ExitPoint { get; set; }
    }
}
