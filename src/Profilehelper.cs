using System.Diagnostics;
using TopDownRPGLike;

/// <summary>
/// Measures how long each ProfileTypes section takes; it changes nothing in the game.
/// </summary>
public class Profilehelper
{
    private readonly Stopwatch[] m_timers;

    public Profilehelper()
    {
        int iCount = System.Enum.GetValues(typeof(ProfileTypes)).Length;
        m_timers = new Stopwatch[iCount];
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
    }
}
