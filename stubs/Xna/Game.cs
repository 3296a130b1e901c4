// Stand-in for XNA 3.1, Microsoft.Xna.Framework: the Game, its frame loop and the graphics device
// manager. There is no window: each frame reads one line of pad input from standard input (see
// ApplyInput), runs Update and Draw, and prints what reached the screen as one trace line.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class GameComponent
    {
        public GameComponent(Game game)
        {
        }
    }

    public class Game : IDisposable
    {
        /// <summary>XNA's fixed step, 1/60 s.</summary>
        static readonly TimeSpan FrameTime = TimeSpan.FromTicks(166667);

        internal GraphicsDeviceManager graphicsDeviceManager;
        bool exitRequested;

        public Game()
        {
            Content = new ContentManager();
            Guide.Reset();
            Gamer.Reset();
            GamePad.Reset();
        }

        public ContentManager Content { get; }
        public List<GameComponent> Components { get; } = new List<GameComponent>();
        public GraphicsDevice GraphicsDevice => graphicsDeviceManager.GraphicsDevice;

        public void Run()
        {
            graphicsDeviceManager.CreateDevice();
            LoadContent();
            GameTime gameTime = new GameTime();
            for (int frame = 1; !exitRequested; frame++)
            {
                string line = Console.In.ReadLine();
                if (line == null)
                {
                    break;
                }
                ApplyInput(line);
                gameTime.ElapsedGameTime = FrameTime;
                gameTime.TotalGameTime += FrameTime;
                Trace.BeginFrame(frame);
                Update(gameTime);
                Draw(gameTime);
                Trace.EndFrame();
            }
            Trace.Event("exit");
        }

        /// <summary>Ends the run after the current frame.</summary>
        public void Exit()
        {
            exitRequested = true;
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
        }

        protected virtual void Draw(GameTime gameTime)
        {
        }

        public void Dispose()
        {
            Content.Unload();
        }

        /// <summary>
        /// One line is the pads' state for the frame: Buttons names held on pad One, or on the pad
        /// named in front (Two.Start), and the profile tokens SignIn, SignInLive and SignOut. A line
        /// holding B closes an open guide; while it is open, that line included, the pads read as
        /// released.
        /// </summary>
        static void ApplyInput(string line)
        {
            Buttons[] held = new Buttons[4];
            foreach (string token in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                PlayerIndex pad = PlayerIndex.One;
                string name = token;
                int dot = token.IndexOf('.');
                if (dot > 0 && Enum.TryParse(token.Substring(0, dot), out pad))
                {
                    name = token.Substring(dot + 1);
                }
                if (name == "SignIn" || name == "SignInLive")
                {
                    Gamer.SignIn(pad, name == "SignInLive");
                }
                else if (name == "SignOut")
                {
                    Gamer.SignOut(pad);
                }
                else if (Enum.TryParse(name, out Buttons button))
                {
                    held[(int)pad] |= button;
                }
            }
            if (Guide.IsVisible)
            {
                if (Array.Exists(held, buttons => (buttons & Buttons.B) != 0))
                {
                    Guide.Close();
                }
                held = new Buttons[4];
            }
            GamePad.held = held;
        }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
        }

        public int PreferredBackBufferWidth { get; set; } = 800;
        public int PreferredBackBufferHeight { get; set; } = 600;
        public bool PreferMultiSampling { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        internal void CreateDevice()
        {
            GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }

    /// <summary>
    /// The text that stands for the screen and the speakers: one line a frame of what was drawn,
    /// and event lines (sounds, the guide, profiles) as they happen.
    /// </summary>
    internal static class Trace
    {
        static StringBuilder frame;

        internal static void BeginFrame(int number)
        {
            frame = new StringBuilder("frame " + number + ":");
        }

        /// <summary>Adds what the current frame drew.</summary>
        internal static void Add(string item)
        {
            frame?.Append(' ').Append(item);
        }

        internal static void Event(string line)
        {
            Console.Out.WriteLine(line);
            Console.Out.Flush();
        }

        internal static void EndFrame()
        {
            Event(frame.ToString());
            frame = null;
        }
    }
}
