/*
 * Animates a float linearly from StartValue to StopValue over Duration seconds of a
 * TimeController's time. Each step is reported through ValueCallback, the end through
 * FinalCallback, and then the component removes itself.
 */
using System;
using UnityEngine;

public class ValueAnimation : MonoBehaviour
{
    #region Properties
    public float StartValue;
    public float StopValue;
    public float Duration = 1.0f;
    public TimeController Time;
    public float CurrentValue { get; private set; }
    #endregion

    #region Callbacks
    public Action<ValueAnimation> ValueCallback;
    public Action<ValueAnimation> FinalCallback;
    #endregion

    private float rate;
    private float timeElapsed = 0;

    private void Start()
    {
        // Units per second. Example: 0 to 10 over 2 seconds gives 5, so CurrentValue is 2.5 after
        // 0.5 seconds.
        rate = (StopValue - StartValue) / Duration;

        CurrentValue = StartValue;
        if (ValueCallback != null)
            ValueCallback(this);

        // Falls back first to the TimeControlledBehaviour on this object, then to the default
        // controller.
        if (Time == null)
        {
            TimeControlledBehaviour b = GetComponent<TimeControlledBehaviour>();
            if (b != null)
                Time = b.time;
        }

        if (Time == null)
            Time = TimeManager.current.DefaultController;
    }

    private void Update()
    {
        if (Time.IsPaused)
            return;

        timeElapsed += Time.dt;

        // A frame that overshoots snaps exactly to StopValue.
        if (timeElapsed >= Duration)
        {
            CurrentValue = StopValue;
            if (ValueCallback != null)
                ValueCallback(this);
            if (FinalCallback != null)
                FinalCallback(this);

            // Callbacks are cleared before Destroy(this), which removes only this component.
            ValueCallback = null;
            FinalCallback = null;

            Destroy(this);
        }
        else
        {
            CurrentValue = StartValue + timeElapsed * rate;

            if (ValueCallback != null)
                ValueCallback(this);
        }
    }
}
