using UnityEngine;

/// <summary>
/// A game clock that can be paused; while paused it advances by nothing.
/// </summary>
public class TimeController
{
    public bool IsPaused;

    /// <summary>
    /// Seconds this clock advanced in the current frame.
    /// </summary>
    public float dt
    {
        get { return IsPaused ? 0f : Time.deltaTime; }
    }
}
