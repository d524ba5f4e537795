using UnityEngine;

/// <summary>
/// Gives the components of its GameObject the clock they run on.
/// </summary>
public class TimeControlledBehaviour : MonoBehaviour
{
    public TimeController time;
}
