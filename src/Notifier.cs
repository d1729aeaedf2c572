/*
 * Holds the latest status message, whether it is an error, and when it was set. Info logs as info
 * and Error as a warning. IsRecent tells the UI whether the message is still within its
 * five-second window.
 */
using UnityEngine;

namespace NotCreative
{
    /// Last status message, also written to the log.
    internal static class Notifier
    {
        public static string Message { get; private set; }
        public static bool IsError { get; private set; }
        /// <summary>
        /// Starts far in the past, so nothing reads as recent before the first message.
        /// </summary>
        public static float ShownAt { get; private set; } = -100f;

        /// <summary>
        /// Uses unscaled time, so the five seconds pass normally even when the time scale is
        /// changed.
        /// </summary>
        public static bool IsRecent => Message != null && Time.unscaledTime - ShownAt < 5f;

        public static void Info(string text)
        {
            Set(text, false);
            NotCreativePlugin.Log.LogInfo(text);
        }

        public static void Error(string text)
        {
            Set(text, true);
            NotCreativePlugin.Log.LogWarning(text);
        }

        private static void Set(string text, bool error)
        {
            Message = text;
            IsError = error;
            ShownAt = Time.unscaledTime;
        }
    }
}
