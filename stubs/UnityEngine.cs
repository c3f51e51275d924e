// A plain stand-in for UnityEngine, with just the members the mod calls.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Writes to standard output like Log, unlike Unity's warning-level console entry.
        /// </summary>
        public static void LogWarning(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Mathf
    {
        public static float Clamp01(float value)
        {
            return Math.Clamp(value, 0f, 1f);
        }

        public static float Round(float value)
        {
            return MathF.Round(value);
        }

        public static float Pow(float value, float power)
        {
            return MathF.Pow(value, power);
        }
    }
}
