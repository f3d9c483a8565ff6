using System;
using Microsoft.Xna.Framework;

/// <summary>
/// The time of one frame, read by every screen, entity and the physics step. Game1 keeps one
/// for Update and one for Draw and calls Update with the frame's GameTime.
/// </summary>
public class TimeTracker
{
    private GameTime m_gameTime = new GameTime();
    private int m_iElapsedMilli;
    private float m_fFractionOfSecond;

    public void Update(GameTime gameTime)
    {
        m_gameTime = gameTime;
        m_iElapsedMilli = (int)gameTime.ElapsedGameTime.TotalMilliseconds;
        m_fFractionOfSecond = (float)gameTime.ElapsedGameTime.TotalSeconds;
    }

    /// <summary>Whole milliseconds of the frame.</summary>
    public int ElapsedMilli
    {
        get { return m_iElapsedMilli; }
    }

    /// <summary>Seconds of the frame.</summary>
    public float FractionOfSecond
    {
        get { return m_fFractionOfSecond; }
    }

    /// <summary>
    /// The seconds that one physics step covers: the step runs once a frame, so it is the frame's.
    /// </summary>
    public float PhysicsFractionOfSecond
    {
        get { return m_fFractionOfSecond; }
    }

    public GameTime GameTime
    {
        get { return m_gameTime; }
    }
}
