using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TalreLor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hypno_Dortatec_Test_01.Tests
{
    /// <summary>
    /// The real Game1 on its own loop, with a script called after every Update; each Update is
    /// 1/60 s of game time. Input comes as a player gives it: SDL key events and X pointer moves
    /// and clicks, seen from the next frame on. Every game runs on one thread, and none is
    /// disposed or finalized: that breaks the next game in the process.
    /// </summary>
    public class ScriptedGame : Game1
    {
        public const int ENT_DORTATEC = 0, ENT_EYES = 1, ENT_FACEPALM = 2, ENT_DUMMY = 3, ENT_DOOR = 8, ENT_BOLT_01 = 9;

        public int Frame;
        public bool TimedOut;
        public bool CaptureNextDraw;
        public Color[] Screen;
        private readonly int maxFrames;
        private readonly Action<ScriptedGame> script;

        private ScriptedGame(int maxFrames, Action<ScriptedGame> script)
        {
            this.maxFrames = maxFrames;
            this.script = script;
            // One Update a tick, so that the input of one frame is pumped in before the next.
            MaxElapsedTime = TargetElapsedTime;
        }

        private static readonly BlockingCollection<Action> gameThreadWork = StartGameThread();

        /// <summary>
        /// A game left to the collector would be finalized, which disposes it.
        /// </summary>
        private static readonly List<ScriptedGame> keptAlive = new List<ScriptedGame>();

        private static BlockingCollection<Action> StartGameThread()
        {
            BlockingCollection<Action> work = new BlockingCollection<Action>();
            Thread thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.Start();
            return work;
        }

        public static T OnGameThread<T>(Func<T> function)
        {
            T result = default(T);
            ExceptionDispatchInfo failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                gameThreadWork.Add(() =>
                {
                    try { result = function(); }
                    catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            if (failure != null)
                failure.Throw();
            return result;
        }

        /// <summary>
        /// Runs the game until it exits by itself, or for maxFrames frames (TimedOut).
        /// </summary>
        public static ScriptedGame Play(int maxFrames, Action<ScriptedGame> script)
        {
            return OnGameThread(() =>
            {
                ScriptedGame game = new ScriptedGame(maxFrames, script);
                keptAlive.Add(game);
                try
                {
                    game.Run();
                }
                finally
                {
                    Key(Keys.A, false);
                    Key(Keys.D, false);
                    Key(Keys.W, false);
                    Key(Keys.F1, false);
                    MouseButton(false);
                }
                return game;
            });
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            Frame++;
            script(this);
            if (Frame >= maxFrames)
            {
                TimedOut = true;
                Exit();
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (CaptureNextDraw)
            {
                Screen = new Color[GraphicsDevice.PresentationParameters.BackBufferWidth * GraphicsDevice.PresentationParameters.BackBufferHeight];
                GraphicsDevice.GetBackBufferData(Screen);
                CaptureNextDraw = false;
            }
        }

        public Color Pixel(int x, int y)
        {
            return Screen[y * GraphicsDevice.PresentationParameters.BackBufferWidth + x];
        }

        public T Field<T>(string name)
        {
            return (T)typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }

        public void SetField(string name, object value)
        {
            typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, value);
        }

        public List<TalreLorEntity> Entities { get { return Field<List<TalreLorEntity>>("characters"); } }

        public KCharacter Character(int index)
        {
            return (KCharacter)Entities[index];
        }

        /// <summary>
        /// Puts a character where a job starts, at rest.
        /// </summary>
        public void Place(int index, float x, float y)
        {
            Character(index).Position = new Vector2(x, y);
            Character(index).Velocity = Vector2.Zero;
        }

        public bool Flag(string name)
        {
            return Field<bool>(name);
        }

        public int ActiveBolts()
        {
            int count = 0;
            for (int i = 0; i < 3; i++)
                if (Entities[ENT_BOLT_01 + i].Active)
                    count++;
            return count;
        }

        [DllImport("libSDL2-2.0.so.0")]
        private static extern int SDL_PushEvent(byte[] sdlEvent);

        /// <summary>
        /// Queues an SDL key event, as the keyboard would.
        /// </summary>
        public static void Key(Keys key, bool down)
        {
            byte[] sdlEvent = new byte[56];
            BitConverter.GetBytes(down ? 0x300 : 0x301).CopyTo(sdlEvent, 0);
            sdlEvent[12] = (byte)(down ? 1 : 0);
            int keycode = key >= Keys.A && key <= Keys.Z ? (int)key + 32 : key == Keys.F1 ? 0x4000003A : (int)key;
            BitConverter.GetBytes(keycode).CopyTo(sdlEvent, 20);
            SDL_PushEvent(sdlEvent);
        }

        /// <summary>
        /// Moves the X pointer to a point of the window. SDL rereads the pointer only after a
        /// relative move, so the last pixel is one.
        /// </summary>
        public void PointAt(int x, int y)
        {
            Xdotool(string.Format("mousemove {0} {1} mousemove_relative 1 0",
                                  Window.ClientBounds.X + x - 1, Window.ClientBounds.Y + y));
        }

        /// <summary>
        /// Clicks once: presses the left button on the first frame that ready holds and lets go
        /// on the next. clickFrame keeps the frame of the press, 0 before it.
        /// </summary>
        public void ClickWhen(bool ready, ref int clickFrame)
        {
            if (clickFrame == 0 && ready)
            {
                MouseButton(true);
                clickFrame = Frame;
            }
            else if (clickFrame > 0 && Frame == clickFrame + 1)
                MouseButton(false);
        }

        public static void MouseButton(bool down)
        {
            Xdotool(down ? "mousedown 1" : "mouseup 1");
        }

        private static void Xdotool(string arguments)
        {
            Process.Start("xdotool", arguments).WaitForExit();
        }
    }
}
