using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using AvatarHighFive;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

// Console is global: the runs go one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarHighFive.Tests
{
    /// <summary>
    /// Runs Game1 the way Program does, with the pads' lines from a script on Console.In and the
    /// trace read from Console.Out. The script sees what each frame printed before it gives the
    /// next line.
    /// </summary>
    public class GameRun : TextReader
    {
        readonly StringWriter trace = new StringWriter();
        IEnumerator<string> script;
        int read;

        /// <summary>What the last frame printed: its event lines, then its frame line.</summary>
        public string Last { get; private set; } = "";

        /// <summary>The last frame line.</summary>
        public string Frame => Last.Split('\n', StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? "";

        /// <summary>Everything printed, at the end of the run.</summary>
        public string Trace => trace.ToString();

        public static GameRun Play(Func<GameRun, IEnumerable<string>> script, bool fullVersion = false)
        {
            GameRun run = new GameRun();
            run.script = script(run).GetEnumerator();
            TextWriter output = Console.Out;
            TextReader input = Console.In;
            Console.SetOut(run.trace);
            Console.SetIn(run);
            try
            {
                Game1.avatarRenderer = null;
                using (Game1 game = new Game1())
                {
                    if (fullVersion)
                    {
                        Guide.SimulateTrialMode = false;
                    }
                    game.Run();
                }
            }
            finally
            {
                Console.SetOut(output);
                Console.SetIn(input);
                // A run that failed half-way may have left a celebration on in Game1's statics.
                foreach (string field in new[] { "TrialParty", "PartyBackground" })
                    typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            }
            return run;
        }

        public override string ReadLine()
        {
            string printed = trace.ToString();
            Last = printed.Substring(read);
            read = printed.Length;
            return script.MoveNext() ? script.Current : null;
        }

        /// <summary>Empty frames until the last frame printed the text.</summary>
        public IEnumerable<string> WaitFor(string text, int limit = 1500)
        {
            while (!Last.Contains(text))
            {
                if (--limit < 0)
                {
                    throw new Xunit.Sdk.XunitException("no '" + text + "' in the trace; last frame: " + Frame);
                }
                yield return "";
            }
        }

        public IEnumerable<string> Frames(int count)
        {
            return Enumerable.Repeat("", count);
        }

        /// <summary>Start on pad One, then frames until the game shows the high-five hint.</summary>
        public IEnumerable<string> Start()
        {
            yield return "Start";
            foreach (string line in WaitFor("HighFive@"))
                yield return line;
        }

        /// <summary>
        /// Swings with the given button and, a few frames after the prompt appears, presses the
        /// prompted face button, or another one for a miss.
        /// </summary>
        public IEnumerable<string> Swing(string button, bool hit)
        {
            yield return button;
            foreach (string line in WaitFor("Press"))
                yield return line;
            foreach (string line in Frames(4))
                yield return line;
            string prompt = Regex.Match(Frame, @"Press([ABXY])@").Groups[1].Value;
            yield return hit ? prompt : new[] { "A", "B", "X", "Y" }.First(other => other != prompt);
        }

        /// <summary>Three hits in a row, each followed by the return to idle but the last.</summary>
        public IEnumerable<string> ThreeHits()
        {
            for (int i = 0; i < 3; i++)
            {
                foreach (string line in Swing("A", true))
                    yield return line;
                foreach (string line in WaitFor("sound: HitSound"))
                    yield return line;
                if (i < 2)
                {
                    foreach (string line in WaitFor("HighFive@"))
                        yield return line;
                }
            }
        }
    }
}
