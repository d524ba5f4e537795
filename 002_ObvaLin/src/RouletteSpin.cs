/*
 * Describes one roulette spin that turns at constant speed for fullSpeedTime and then decelerates
 * uniformly to a stop. The constructor works out the final angle and the winning sector from the
 * same formula that GetAngleAtTime animates, so the outcome is known before the arrow moves.
 */
using UnityEngine;

namespace ObvaLin
{
    public struct RouletteSpin
    {
        public readonly float startAngle;
        public readonly float fullSpeed;
        public readonly float fullSpeedTime;
        public readonly float slowDown;
        public readonly float slowDownTime;
        public readonly float finalAngle;

        public readonly int resultIndex;
        public readonly Roulette.ResourceType resultReward;

        public RouletteSpin(float startAngle, float fullSpeed, float fullSpeedTime, float slowDown, RalteNex.IntVector2[] table, Roulette.ResourceType[] rewards)
        {
            this.startAngle = startAngle;
            this.fullSpeed = fullSpeed;
            this.fullSpeedTime = fullSpeedTime;
            this.slowDown = slowDown;

            // Time to decelerate to zero; the final angle is start + v·T + v²/(2a). For example,
            // start 100, v 720°/s, T 2 s and a 360°/s² give slowDownTime 2 and a final angle of
            // 100 + 1440 + 720 = 2260, which normalizes to 100.
            slowDownTime = this.fullSpeed / this.slowDown;
            finalAngle = this.startAngle + this.fullSpeed * this.fullSpeedTime + 
				(this.fullSpeed - 0.5f * this.slowDown * this.slowDownTime) * this.slowDownTime;

            resultIndex = GetObjectIndexByDegrees(Mathf.FloorToInt(finalAngle), table);
            resultReward = rewards[resultIndex];
        }

        /// <summary>
        /// Angle after t seconds. Time past the slowdown is clamped, so any time beyond the end
        /// returns finalAngle.
        /// </summary>
        public float GetAngleAtTime(float t)
        {
            float currentAngle = startAngle;

            if (t <= fullSpeedTime)
            {
                currentAngle += fullSpeed * t;
            }
            else
            {
                t -= fullSpeedTime;
                if (t > slowDownTime)
                    t = slowDownTime;

                currentAngle += fullSpeed * fullSpeedTime;
                currentAngle += (fullSpeed - 0.5f * slowDown * t) * t;
            }

            return currentAngle;
        }

        /// <summary>
        /// Folds degrees into 0–360, where 360 itself stays 360. It then returns the first table
        /// entry whose inclusive range holds it, treating end &lt; start as wrapping through 0; if
        /// nothing matches, it returns 0.
        /// </summary>
        private static int GetObjectIndexByDegrees(int degrees, RalteNex.IntVector2[] table)
        {
            while (degrees < 0)
                degrees += 360;
            while (degrees > 360)
                degrees -= 360;
                
            for (int i = 0; i < table.Length; ++i)
            {
                if (table[i].y < table[i].x)
                {
                    if (degrees >= table[i].x)
                        return i;
                    if (degrees <= table[i].y)
                        return i;
                }
                else
                { 
                    if (degrees >= table[i].x && degrees <= table[i].y)
                        return i;
                }
            }

            return 0;
        }
    }
}
