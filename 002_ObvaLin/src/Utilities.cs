/*
 * Shared helpers: a localized duration formatter, a frame-rate wait test, random speed jitter for
 * men and sprites, and splitting a rect into pixel and factor columns described by Unit values.
 */
using System.Text;
using RalteNex;
using UnityEngine;

namespace ObvaLin
{
    public static class Utilities
    {
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public static void LogEditor(string message)
        {
        }

        public static string MakeTime(int seconds)
        {
            StringBuilder sb = new StringBuilder(17);
            string sDays = Localization.GetMessage("Main.Days");
            string sHours = Localization.GetMessage("Main.Hours");
            string sMinutes = Localization.GetMessage("Main.Minutes");
            string sSeconds = Localization.GetMessage("Main.Seconds");

            sb.Length = 0;
            // state records the largest unit written (0 for days, 1 for hours). It limits output
            // to two adjacent units: days and hours, hours and minutes, or minutes and seconds.
            int state = int.MaxValue;

            {
                int days = seconds / 86400;
                if (days > 0)
                {
                    sb.Append(days);
                    sb.Append(sDays);

                    if (state == int.MaxValue)
                    {
                        state = 0;
                    }
                }

                seconds %= 86400;
            }

            {
                int hours = seconds / 3600;
                if (hours > 0)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" ");
                    }

                    sb.Append(hours);
                    sb.Append(sHours);

                    if (state == int.MaxValue)
                    {
                        state = 1;
                    }
                }
            }

            // Example: 90061 s yields days and hours only, and 3725 s yields 1 hour 2 minutes. 45
            // s yields just seconds, 86459 s yields only 1 day because its hours are zero, and an
            // input of 0 yields 0 seconds.
            if (state > 0)
            {
                seconds %= 3600;
                int minutes = seconds / 60;
                if (minutes > 0)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" ");
                    }

                    sb.Append(minutes);
                    sb.Append(sMinutes);
                }
            }

            if (state > 1)
            {
                seconds %= 60;
                int secs = seconds;

                if (sb.Length > 0)
                {
                    sb.Append(" ");
                }

                sb.Append(secs);
                sb.Append(sSeconds);
            }

            return sb.ToString();
        }

        public static void RandomizeSpeed(this ManBase man)
        {
            // Random.Range with floats includes both ends, so speed varies from 0.9 to 1.1.
            man.Speed(Random.Range(0.9f, 1.1f));
        }

        public static void RandomizeSpeed(this PPSprite sprite)
        {
            sprite.Speed(Random.Range(0.9f, 1.1f));
        }

        public static bool WaitFps(ref int counter)
        {
            const int maxCounter = 5;
            const float maxDeltaTime = 0.04f;

            // True while fewer than five extra frames have been granted and the last frame took
            // over 40 ms, that is, under 25 fps. Callers loop on it to wait for a steady rate.
            if (counter < maxCounter && Time.deltaTime > maxDeltaTime)
            {
                ++counter;
                return true;
            }

            return false;
        }

        public static Rect Split(this Rect rect, Unit[] columns, int index)
        {
            float width = rect.width;
            float f = 0;

            // Pixel columns take their width as is, and Factor columns share the remainder as
            // fractions. Example: width 300 with columns Pixel 100, Factor 0.5, Factor 0.5 leaves
            // 200, so index 2 starts 200 past xMin with width 100.
            for (int i = 0; i < columns.Length; ++i)
            {
                if (columns[i].type == UnitType.Pixel)
                {
                    f += columns[i].value;
                }
            }

            width -= f;
            f = rect.xMin;

            for (int i = 0; i < columns.Length; ++i)
            {
                float v = columns[i].value;
                if (columns[i].type == UnitType.Factor)
                {
                    v *= width;
                }

                if (i == index)
                {
                    return new Rect(f, rect.yMin, v, rect.height);
                }

                f += v;
            }

            // Reached when index is negative or not below the column count.
            throw new System.IndexOutOfRangeException();
        }
    }
    /////////////////////////////////////////////////////////////////////////

    public struct Unit
    {
        public UnitType type;
        public float value;

        public static Unit Pixel(float value)
        {
            // Leaves type at default(UnitType), which Split counts as pixels only if that default
            // is UnitType.Pixel.
            return new Unit { value = value };
        }

        public static Unit Factor(float value)
        {
            return new Unit { type = UnitType.Factor, value = value };
        }
    }
}
