// Stand-in for XNA 3.1, Microsoft.Xna.Framework.Input: the four pads, whose state for each frame is
// the frame's line of standard input (see Game.ApplyInput).
using System;

namespace Microsoft.Xna.Framework.Input
{
    [Flags]
    public enum Buttons
    {
        A = 1,
        B = 1 << 1,
        X = 1 << 2,
        Y = 1 << 3,
        Back = 1 << 4,
        Start = 1 << 5,
        LeftTrigger = 1 << 6,
        RightStick = 1 << 7,
        DPadUp = 1 << 8,
        DPadDown = 1 << 9,
        DPadLeft = 1 << 10,
        DPadRight = 1 << 11,
        LeftThumbstickUp = 1 << 12,
        LeftThumbstickDown = 1 << 13,
        LeftThumbstickLeft = 1 << 14,
        LeftThumbstickRight = 1 << 15,
        RightThumbstickUp = 1 << 16,
        RightThumbstickDown = 1 << 17,
        RightThumbstickLeft = 1 << 18,
        RightThumbstickRight = 1 << 19
    }

    public enum ButtonState
    {
        Released,
        Pressed
    }

    public static class GamePad
    {
        internal static Buttons[] held = new Buttons[4];

        /// <summary>Every pad reads as released while the guide is open.</summary>
        public static GamePadState GetState(PlayerIndex playerIndex) =>
            new GamePadState(GamerServices.Guide.IsVisible ? 0 : held[(int)playerIndex]);

        internal static void Reset()
        {
            held = new Buttons[4];
        }
    }

    public struct GamePadState
    {
        readonly Buttons held;

        internal GamePadState(Buttons held)
        {
            this.held = held;
        }

        public GamePadButtons Buttons => new GamePadButtons(held);

        public bool IsButtonDown(Buttons button) => (held & button) == button;

        public bool IsButtonUp(Buttons button) => !IsButtonDown(button);
    }

    /// <summary>
    /// XNA's GamePadButtons also has B, Y, Back, LeftStick and the shoulder buttons; this stub
    /// exposes only A, X, Start and RightStick.
    /// </summary>
    public struct GamePadButtons
    {
        readonly Buttons held;

        internal GamePadButtons(Buttons held)
        {
            this.held = held;
        }

        public ButtonState A => State(Input.Buttons.A);
        public ButtonState X => State(Input.Buttons.X);
        public ButtonState Start => State(Input.Buttons.Start);
        public ButtonState RightStick => State(Input.Buttons.RightStick);

        ButtonState State(Buttons button) => (held & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
    }
}
