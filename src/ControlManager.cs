using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// The input of the four controllers, read once a frame by UpdateInput. It keeps this frame's
/// and last frame's state, so Pressed* means "went down this frame" and Holding* is how far a
/// direction is held (0 to 1). The keyboard stands in for controllers 0 and 1, each with its own
/// key set (see m_keySets); a real gamepad on the same index still works and adds to its keys.
/// </summary>
public static class ControlManager
{
    private const int NUM_CONTROLLERS = 4;
    /// <summary>A stick counts as a pressed direction past this amount, as the d-pad does.</summary>
    private const float STICK_PRESS = 0.5f;
    /// <summary>A trigger counts as a pressed button past this amount.</summary>
    private const float TRIGGER_PRESS = 0.5f;
    /// <summary>How long SetVibration's rumble lasts.</summary>
    private const int VIBRATION_MILLI = 200;

    /// <summary>The keys that drive one controller.</summary>
    private class KeySet
    {
        public Keys m_moveUp, m_moveLeft, m_moveDown, m_moveRight;
        public Keys m_aimUp, m_aimLeft, m_aimDown, m_aimRight;
        public Keys m_a, m_b, m_x, m_start, m_back;
        public Keys m_leftShoulder, m_rightShoulder, m_leftTrigger, m_rightTrigger;
    }

    /// <summary>
    /// Controller 0 on the left of the keyboard (aiming on the arrow keys), controller 1 on the
    /// right (aiming and buttons on the numeric keypad). H and O are kept free: StartScreen reads
    /// H, and O belongs to the options menu.
    /// </summary>
    private static readonly KeySet[] m_keySets = new KeySet[]
    {
        new KeySet
        {
            m_moveUp = Keys.W, m_moveLeft = Keys.A, m_moveDown = Keys.S, m_moveRight = Keys.D,
            m_aimUp = Keys.Up, m_aimLeft = Keys.Left, m_aimDown = Keys.Down, m_aimRight = Keys.Right,
            m_a = Keys.Space, m_b = Keys.B, m_x = Keys.X, m_start = Keys.Enter, m_back = Keys.Escape,
            m_leftShoulder = Keys.Q, m_rightShoulder = Keys.E, m_leftTrigger = Keys.R, m_rightTrigger = Keys.F
        },
        new KeySet
        {
            m_moveUp = Keys.I, m_moveLeft = Keys.J, m_moveDown = Keys.K, m_moveRight = Keys.L,
            m_aimUp = Keys.NumPad8, m_aimLeft = Keys.NumPad4, m_aimDown = Keys.NumPad5, m_aimRight = Keys.NumPad6,
            m_a = Keys.NumPad0, m_b = Keys.Decimal, m_x = Keys.NumPad2, m_start = Keys.Add, m_back = Keys.Subtract,
            m_leftShoulder = Keys.NumPad7, m_rightShoulder = Keys.NumPad9, m_leftTrigger = Keys.NumPad1, m_rightTrigger = Keys.NumPad3
        }
    };

    private static GamePadState[] m_current;
    private static GamePadState[] m_previous;
    private static KeyboardState m_keyboard;
    private static KeyboardState m_lastKeyboard;
    private static int[] m_iVibrationMilli;
    private static int m_iActiveMenuIndex;

    public static void Initialize()
    {
        m_current = new GamePadState[NUM_CONTROLLERS];
        m_previous = new GamePadState[NUM_CONTROLLERS];
        m_iVibrationMilli = new int[NUM_CONTROLLERS];
        m_keyboard = new KeyboardState();
        m_lastKeyboard = new KeyboardState();
        m_iActiveMenuIndex = 0;
    }

    /// <summary>
    /// Reads every controller and the keyboard; last frame's state moves to m_previous. Also
    /// stops a rumble whose time is up.
    /// </summary>
    public static void UpdateInput(GameTime gameTime)
    {
        m_lastKeyboard = m_keyboard;
        m_keyboard = Keyboard.GetState();
        for (int i = 0; i < NUM_CONTROLLERS; i++)
        {
            m_previous[i] = m_current[i];
            m_current[i] = GamePad.GetState(GetPlayerIndex(i));
            if (i < m_keySets.Length)
            {
                m_current[i] = AddKeys(m_current[i], m_keySets[i]);
            }

            if (m_iVibrationMilli[i] > 0)
            {
                m_iVibrationMilli[i] -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (m_iVibrationMilli[i] <= 0)
                {
                    GamePad.SetVibration(GetPlayerIndex(i), 0, 0);
                }
            }
        }
    }

    /// <summary>
    /// The pad's state with the key set's keys added: sticks, triggers and buttons. A state built
    /// this way does not derive the trigger buttons from the trigger values, so LeftTrigger and
    /// RightTrigger are set here from them.
    /// </summary>
    private static GamePadState AddKeys(GamePadState pad, KeySet keys)
    {
        Vector2 left = pad.ThumbSticks.Left + KeyStick(keys.m_moveUp, keys.m_moveLeft, keys.m_moveDown, keys.m_moveRight);
        Vector2 right = pad.ThumbSticks.Right + KeyStick(keys.m_aimUp, keys.m_aimLeft, keys.m_aimDown, keys.m_aimRight);
        if (left.Length() > 1)
        {
            left.Normalize();
        }
        if (right.Length() > 1)
        {
            right.Normalize();
        }
        float leftTrigger = m_keyboard.IsKeyDown(keys.m_leftTrigger) ? 1 : pad.Triggers.Left;
        float rightTrigger = m_keyboard.IsKeyDown(keys.m_rightTrigger) ? 1 : pad.Triggers.Right;

        Buttons buttons = 0;
        Buttons[] padButtons = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start, Buttons.Back,
            Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftStick, Buttons.RightStick, Buttons.BigButton };
        foreach (Buttons b in padButtons)
        {
            if (pad.IsButtonDown(b))
            {
                buttons |= b;
            }
        }
        buttons |= KeyButton(keys.m_a, Buttons.A) | KeyButton(keys.m_b, Buttons.B) | KeyButton(keys.m_x, Buttons.X)
            | KeyButton(keys.m_start, Buttons.Start) | KeyButton(keys.m_back, Buttons.Back)
            | KeyButton(keys.m_leftShoulder, Buttons.LeftShoulder) | KeyButton(keys.m_rightShoulder, Buttons.RightShoulder);
        if (leftTrigger > TRIGGER_PRESS)
        {
            buttons |= Buttons.LeftTrigger;
        }
        if (rightTrigger > TRIGGER_PRESS)
        {
            buttons |= Buttons.RightTrigger;
        }

        return new GamePadState(new GamePadThumbSticks(left, right), new GamePadTriggers(leftTrigger, rightTrigger),
            new GamePadButtons(buttons), pad.DPad);
    }

    /// <summary>A stick from four keys, up being +Y as on a gamepad, at most 1 long.</summary>
    private static Vector2 KeyStick(Keys up, Keys left, Keys down, Keys right)
    {
        Vector2 v = new Vector2(KeyAmount(right) - KeyAmount(left), KeyAmount(up) - KeyAmount(down));
        if (v != Vector2.Zero)
        {
            v.Normalize();
        }
        return v;
    }

    private static float KeyAmount(Keys key)
    {
        return m_keyboard.IsKeyDown(key) ? 1 : 0;
    }

    private static Buttons KeyButton(Keys key, Buttons button)
    {
        return m_keyboard.IsKeyDown(key) ? button : 0;
    }

    /// <summary>The controller whose menu choices count (set by JoinScreen when a player joins).</summary>
    public static int ActiveMenuIndex
    {
        get { return m_iActiveMenuIndex; }
        set { m_iActiveMenuIndex = value; }
    }

    public static PlayerIndex GetPlayerIndex(int controller)
    {
        return (PlayerIndex)controller;
    }

    /// <summary>True for a connected gamepad and for the keyboard-driven controllers 0 and 1.</summary>
    public static bool ControlConn(int controller)
    {
        return controller < m_keySets.Length || m_current[controller].IsConnected;
    }

    /// <summary>The key went down this frame (the plain keyboard, not a controller).</summary>
    public static bool KeyPressed(Keys key)
    {
        return m_keyboard.IsKeyDown(key) && m_lastKeyboard.IsKeyUp(key);
    }

    /// <summary>The button went down this frame. The triggers count as buttons past half way.</summary>
    public static bool PressedButton(int controller, Buttons button)
    {
        return m_current[controller].IsButtonDown(button) && m_previous[controller].IsButtonUp(button);
    }

    /// <summary>A: join, choose, continue.</summary>
    public static bool PressedActivate(int controller)
    {
        return PressedButton(controller, Buttons.A);
    }

    public static bool PressedBackButton(int controller)
    {
        return PressedButton(controller, Buttons.Back);
    }

    public static bool PressedStart(int controller)
    {
        return PressedButton(controller, Buttons.Start);
    }

    /// <summary>Up went down this frame, on the d-pad or the left stick.</summary>
    public static bool PressedUp(int controller)
    {
        return Up(m_current[controller]) > STICK_PRESS && Up(m_previous[controller]) <= STICK_PRESS;
    }

    public static bool PressedDown(int controller)
    {
        return Down(m_current[controller]) > STICK_PRESS && Down(m_previous[controller]) <= STICK_PRESS;
    }

    public static bool PressedLeft(int controller)
    {
        return Left(m_current[controller]) > STICK_PRESS && Left(m_previous[controller]) <= STICK_PRESS;
    }

    public static bool PressedRight(int controller)
    {
        return Right(m_current[controller]) > STICK_PRESS && Right(m_previous[controller]) <= STICK_PRESS;
    }

    /// <summary>How far up is held, 0 to 1: the left stick, or 1 for the d-pad.</summary>
    public static float HoldingUp(int controller)
    {
        return Up(m_current[controller]);
    }

    public static float HoldingDown(int controller)
    {
        return Down(m_current[controller]);
    }

    public static float HoldingLeft(int controller)
    {
        return Left(m_current[controller]);
    }

    public static float HoldingRight(int controller)
    {
        return Right(m_current[controller]);
    }

    private static float Up(GamePadState s)
    {
        return s.DPad.Up == ButtonState.Pressed ? 1 : Math.Max(0, s.ThumbSticks.Left.Y);
    }

    private static float Down(GamePadState s)
    {
        return s.DPad.Down == ButtonState.Pressed ? 1 : Math.Max(0, -s.ThumbSticks.Left.Y);
    }

    private static float Left(GamePadState s)
    {
        return s.DPad.Left == ButtonState.Pressed ? 1 : Math.Max(0, -s.ThumbSticks.Left.X);
    }

    private static float Right(GamePadState s)
    {
        return s.DPad.Right == ButtonState.Pressed ? 1 : Math.Max(0, s.ThumbSticks.Left.X);
    }

    /// <summary>Movement; up is +Y.</summary>
    public static Vector2 LeftStick(int controller)
    {
        return m_current[controller].ThumbSticks.Left;
    }

    /// <summary>Aiming; up is +Y.</summary>
    public static Vector2 RightStick(int controller)
    {
        return m_current[controller].ThumbSticks.Right;
    }

    /// <summary>A short rumble of the given strength (0 to 1) on both motors.</summary>
    public static void SetVibration(int controller, float amount)
    {
        GamePad.SetVibration(GetPlayerIndex(controller), amount, amount);
        m_iVibrationMilli[controller] = VIBRATION_MILLI;
    }
}
