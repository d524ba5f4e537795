/// <summary>
/// Owns the clock used by everything that was not given a clock of its own.
/// </summary>
public class TimeManager : GlobalSingleton<TimeManager>
{
    public TimeController DefaultController { get; private set; }

    protected override void DoAwake()
    {
        DefaultController = new TimeController();
    }
}
