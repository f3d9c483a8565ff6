/*
 * Turns a menu button into a physical enemy body, so a player's attack on it counts as a press. A
 * press calls the supplied callback with that player's controller id and plays a click. Each
 * Update pulls the body back toward the sprite's starting spot and keeps it unrotated, and Draw
 * writes the label above the sprite.
 */
using System.Linq;
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using PlayerData;
using Physics;

namespace Enemies
{
    public class MenuButtonEnemy : EnemyBase
    {
        public delegate void ButtonEvent(int playerIndex);

        ButtonEvent buttonEvent; 
        Vector2 m_vStartPos;
        string m_text;

        SoundEffect click;

        public MenuButtonEnemy(RenderSprite spr, ButtonEvent e)
		{
            click = SoundManager.GetSoundEffect("sounds/menus/click2");

            m_vStartPos = spr.Position;

            buttonEvent = e;

            // The collision rectangle is built from this corner and the sprite's surface scale,
            // then registered so hits on it reach this object's Damage.
            Vector2 topLeftVec = spr.Position - spr.Origin - spr.SurfaceScale / 2;
            m_lBlock.Add(PhysicsObjectManager.CreatePhysicalRepresentation(
                new Rectangle((int)topLeftVec.X, (int)topLeftVec.Y,
                    (int)spr.SurfaceScale.X, (int)spr.SurfaceScale.Y), PhysicsObjectManager.EnemyCollisionGroup()));
            m_lSprCharacter.Add(spr);
            m_text = "";
            PhysicsObjectManager.AddEnemyGeom(m_lBlock.Last(), this);

            Enabled = true;
        }

        public void SetText(string s)
        {
            m_text = s;
        }

        public override void Damage(PlayerData.ObjectProperties properties)
        {
            buttonEvent(properties.GetPlayerOwner().GetControllerId());

            SoundManager.AddSoundToPlay(click, 1.0f, 0, 0);
        }
        public override void Draw(TimeTracker gameTime)
        {
            // The text is drawn at 0.8 scale, so its measured width is scaled the same to centre
            // it; it sits 20 units up and just in front of the sprite's depth.
            SceneRenderer.DrawString(fonts.Times, m_text, m_lSprCharacter[0].Position -
                new Vector2(0.8f * SceneRenderer.GetStringWidth(fonts.Times, m_text)/2, 20), Color.Black, new Vector2(0.8f, 0.8f), m_lSprCharacter[0].Depth + 0.01f);
            base.Draw(gameTime);
        }

        public override void Update(TimeTracker gameTime)
        {
            Vector2 vDiff = Position - m_vStartPos;
            // Offsets under 5 units (25 squared) are ignored; beyond that, the impulse is distance
            // times the offset. A button pushed 10 units away gets four times the pull of one at
            // 5.
            if (vDiff.LengthSquared() >= 25)
            {
                m_lBlock.Last().ApplyImpulse(gameTime.PhysicsFractionOfSecond * (Position - m_vStartPos).Length()
                    * (m_vStartPos - Position));
            }

            // Rotation is forced back to zero every frame so hits never leave the button tilted.
            m_lBlock.Last().Rotation = 0;
            m_lBlock.Last().Rotate(0);

            base.Update(gameTime);
        }

        /// <summary>
        /// Reads and writes the colour of the last sprite, which is the single sprite added in the
        /// constructor.
        /// </summary>
        public Color Color
        {
            get
            {
                return m_lSprCharacter.Last().Color;
            }
            set
            {
                m_lSprCharacter.Last().Color = value;
            }
        }
    }
}
