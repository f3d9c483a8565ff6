using Microsoft.Xna.Framework;
using Renderer;

/// <summary>
/// A black fade over the whole view, drawn at DepthConsts.FADE_DEPTH. TransitionIn fades it in
/// until the view is covered; TransitionOut starts covered and fades to clear, revealing a new
/// scene; StartTransition fades in and then straight back out, and the scene behind may be
/// swapped once IsTransitionedIn. A new helper is clear and idle. The owner calls Update and
/// Draw each frame.
/// </summary>
public class TransitionHelper
{
    /// <summary>Milliseconds one fade (in or out) takes.</summary>
    private const int TRANSITION_MILLI = 500;

    private RenderSprite m_overlay;
    /// <summary>How covered the view is, from 0 (clear) to 1 (black).</summary>
    private float m_fCover;
    /// <summary>1 while fading in, -1 while fading out, 0 when still.</summary>
    private int m_iDirection;
    /// <summary>Set by StartTransition: once covered, fade back out.</summary>
    private bool m_bReturn;
    private bool m_bTransitionedIn;

    public TransitionHelper()
    {
        m_overlay = SpriteManager.GetSprite("images/whitesquare", new Vector2(), DepthConsts.FADE_DEPTH);
        m_overlay.Color = Color.Black;
        m_fCover = 0;
        m_iDirection = 0;
        m_bReturn = false;
        m_bTransitionedIn = false;
    }

    /// <summary>Fades from how covered the view is now to covered.</summary>
    public void TransitionIn()
    {
        m_iDirection = 1;
        m_bReturn = false;
        m_bTransitionedIn = false;
    }

    /// <summary>Covers the view at once and fades it to clear.</summary>
    public void TransitionOut()
    {
        m_fCover = 1;
        m_iDirection = -1;
        m_bReturn = false;
        m_bTransitionedIn = false;
    }

    /// <summary>Fades from clear to covered and back to clear.</summary>
    public void StartTransition()
    {
        m_fCover = 0;
        m_iDirection = 1;
        m_bReturn = true;
        m_bTransitionedIn = false;
    }

    public void Update(TimeTracker gameTime)
    {
        m_fCover += m_iDirection * gameTime.ElapsedMilli / (float)TRANSITION_MILLI;
        if (m_fCover >= 1)
        {
            m_fCover = 1;
            if (m_iDirection > 0)
            {
                m_bTransitionedIn = true;
                m_iDirection = m_bReturn ? -1 : 0;
                m_bReturn = false;
            }
        }
        else if (m_fCover <= 0)
        {
            m_fCover = 0;
            if (m_iDirection < 0)
            {
                m_iDirection = 0;
            }
        }
    }

    /// <summary>Draws the overlay over the current view, centred on the camera.</summary>
    public void Draw(TimeTracker gameTime)
    {
        if (m_fCover > 0)
        {
            m_overlay.Position = SceneRenderer.GetCameraPosition();
            m_overlay.SurfaceScale = SceneRenderer.GetScreenDim() / SceneRenderer.GetCameraZoom();
            m_overlay.Alpha = m_fCover;
            m_overlay.Draw(gameTime);
        }
    }

    /// <summary>
    /// The view has been covered since the last TransitionIn or StartTransition; it stays true
    /// while StartTransition fades back out, until the next transition starts.
    /// </summary>
    public bool IsTransitionedIn
    {
        get { return m_bTransitionedIn; }
    }

    /// <summary>The view is clear and no fade is running.</summary>
    public bool IsTransitionedOut
    {
        get { return m_fCover <= 0 && m_iDirection == 0; }
    }
}
