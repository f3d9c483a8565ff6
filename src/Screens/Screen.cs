using Microsoft.Xna.Framework;
using Renderer;
using TopDownRPGLike;

namespace Screens
{
    /// <summary>
    /// A screen on Game1's stack. Building one pushes it on top, and it stays there until it
    /// calls Game1.PopScreen. Game1 gives input and updates to the top screen, then walks down
    /// the stack while each screen asks it to pass them on (HandleInputParent, UpdateParent), and
    /// draws the screens below first while each asks for its parent to be drawn (DrawParent).
    /// The bottom screen must set neither HandleInputParent nor UpdateParent.
    /// </summary>
    public abstract class Screen
    {
        private bool m_bUpdateParent;
        private bool m_bDrawParent;
        private bool m_bHandleInputParent;

        /// <summary>
        /// The callers fix only the middle flag: CreditScreen passes (false, true, false) and
        /// is drawn over JoinScreen without updating it, since JoinScreen.Update would build a new
        /// CreditScreen every frame while its credits flag is set.
        /// </summary>
        public Screen(bool updateParent, bool drawParent, bool handleInputParent)
        {
            m_bUpdateParent = updateParent;
            m_bDrawParent = drawParent;
            m_bHandleInputParent = handleInputParent;
            Game1.PushScreen(this);
        }

        public abstract void HandleInput(TimeTracker gameTime);

        public abstract void Update(TimeTracker gameTime);

        /// <summary>
        /// Draws one pass, after SetViewport(pass) has placed the viewport and camera.
        /// </summary>
        public abstract void Draw(TimeTracker gameTime, int pass);

        /// <summary>
        /// The whole screen, with the camera at its centre.
        /// </summary>
        public virtual void SetViewport(int pass)
        {
            SceneRenderer.SetViewport(Vector2.Zero, SceneRenderer.GetScreenDim(), true);
            SceneRenderer.MoveCamera(SceneRenderer.GetScreenDim() / 2, 0, 1);
        }

        public virtual int NumDrawPasses()
        {
            return 1;
        }

        /// <summary>
        /// Called when the screen above is popped and this one is on top again, with the string
        /// that was given to Game1.PopScreen.
        /// </summary>
        public virtual void OnRegainFocus(string info)
        {
        }

        public bool DrawParent
        {
            get { return m_bDrawParent; }
        }

        public bool UpdateParent
        {
            get { return m_bUpdateParent; }
        }

        public bool HandleInputParent
        {
            get { return m_bHandleInputParent; }
        }
    }
}
