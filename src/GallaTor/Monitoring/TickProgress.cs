namespace GallaTor.Monitoring;

/// <summary>
/// A progress counter, ticked each time a step ends.
/// </summary>
public sealed class TickProgress
{
    private int _ticks;

    /// <summary>
    /// How many steps have ended.
    /// </summary>
    public int Ticks => _ticks;

    /// <summary>
    /// Counts one more step.
    /// </summary>
    public void Tick()
    {
        Interlocked.Increment(ref _ticks);
    }
}
