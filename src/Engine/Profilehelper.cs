using System.Diagnostics;
using TopDownRPGLike;

/// <summary>
/// Measures how long each ProfileTypes section takes; it changes nothing in the game.
/// </summary>
public class Profilehelper
{
    private readonly Stopwatch[] m_timers;
    private readonly double[] m_lastMilli;

    public Profilehelper()
    {
        int iCount = System.Enum.GetValues(typeof(ProfileTypes)).Length;
        m_timers = new Stopwatch[iCount];
        m_lastMilli = new double[iCount];
        for (int i = 0; i < iCount; i++)
        {
            m_timers[i] = new Stopwatch();
        }
    }

    public void StartTimer(ProfileTypes type)
    {
        m_timers[(int)type].Restart();
    }

    public void EndTimer(ProfileTypes type)
    {
        m_timers[(int)type].Stop();
        m_lastMilli[(int)type] = m_timers[(int)type].Elapsed.TotalMilliseconds;
    }
}
