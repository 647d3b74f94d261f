#if !SERVER_BUILD
using UnityEngine;

namespace Utils
{
    public static class ClockUtils
    {
        public static string SecondsToFormattedTimeString(float secondsToShow)
        {
            float minutes = Mathf.FloorToInt(secondsToShow / 60);
            float seconds = Mathf.FloorToInt(secondsToShow % 60);

            return $"{minutes:00}:{seconds:00}";
        }
    }
}
#endif
