/*
 * Checks two modes reached from the idle screen. The left trigger switches the anaglyph render in
 * the full version. Back opens the other-games screen, whose box selection, screenshot paging, B
 * to return and A to quit are read from the Marketing textures each frame draws.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace AvatarHighFive.Tests
{
    public class StereoAndOtherGamesTests
    {
        [Fact]
        public void TheLeftTriggerTogglesTheAnaglyphInTheFullVersion()
        {
            GameRun.Play(game => Script(game), fullVersion: true);

            IEnumerable<string> Script(GameRun game)
            {
                foreach (string line in game.Start())
                    yield return line;
                yield return "LeftTrigger";
                // The combine pass must draw the blue eye's quad, with the red eye in slot 1.
                Assert.Matches(@">screen >rt1 rt4@-4\.49,0#ff0000ff rt5@21\.62,0#ff0000ff HandHere@21\.62,0#ff0000\w\w " +
                    @">rt2 rt4@4\.49,0#0000ffff rt5@-21\.62,0#0000ffff HandHere@-21\.62,0#0000ff\w\w " +
                    @">screen t1=rt1 fx:Combine/Anaglyph rt2@0,0$", game.Frame);
                yield return "";
                yield return "LeftTrigger";
                // After an empty frame, a second press goes back to one untinted pass drawn
                // straight to the screen.
                Assert.Matches(@">screen rt4@0,0 rt5@0,0 HandHere@0,0#ffffff\w\w$", game.Frame);
            }
        }

        /// <summary>
        /// Takes the first of the frame's last two Marketing draws, the box just before the
        /// screenshot at 352,200, which may carry a white tint of any alpha.
        /// </summary>
        static string Selected(GameRun game) => Regex.Match(game.Frame, @"Marketing/(\w+)@\S+ Marketing/(\w+)@352,200(#ffffff\w\w)?$").Groups[1].Value;

        static string Screenshot(GameRun game) => Regex.Match(game.Frame, @"Marketing/(\w+)@352,200(#ffffff\w\w)?$").Groups[1].Value;

        [Fact]
        public void TheOtherGamesScreenBrowsesTheBoxesAndQuitsOnA()
        {
            int framesToNextScreenshot = 0;
            bool askedAfterQuit = false;
            GameRun run = GameRun.Play(game => Script(game));

            IEnumerable<string> Script(GameRun game)
            {
                foreach (string line in game.Start())
                    yield return line;
                yield return "Back";
                Assert.StartsWith("frame", game.Frame);
                Assert.Contains(": Marketing/GoResidualSales@0,0 ", game.Frame);
                // Twelve boxes are drawn. The stick up from the first selection reaches AB, and
                // DPadDown from there returns to JPW.
                Assert.Equal(12, Regex.Matches(game.Frame, @"Marketing/[A-Z0-9]+@").Count);
                Assert.Equal("JPWSS1", Screenshot(game));
                yield return "LeftThumbstickUp";
                Assert.Equal("AB", Selected(game));
                yield return "";
                yield return "DPadDown";
                Assert.Equal("JPW", Selected(game));
                yield return "";
                yield return "LeftThumbstickLeft";
                // Left from JPWSS1 gives JPWSS3 and right from there gives JPWSS1 again, so the
                // screenshots wrap both ways.
                Assert.Equal("JPWSS3", Screenshot(game));
                yield return "";
                // The right stick pages as the left one does: its right undoes the left.
                yield return "RightThumbstickRight";
                Assert.Equal("JPWSS1", Screenshot(game));
                // With no input the screenshot advances by itself; the number of idle frames until
                // JPWSS2 must be 161.
                while (Screenshot(game) == "JPWSS1")
                {
                    framesToNextScreenshot++;
                    yield return "";
                }
                Assert.Equal("JPWSS2", Screenshot(game));
                yield return "B";
                yield return "";
                Assert.Contains(": >rt4 ", game.Frame);
                // A on this screen quits before another line is asked for, so askedAfterQuit stays
                // false and the trace ends with exit.
                yield return "Back";
                yield return "A";
                askedAfterQuit = true;
            }

            Assert.Equal(161, framesToNextScreenshot);
            Assert.False(askedAfterQuit);
            Assert.EndsWith("\nexit", run.Trace.TrimEnd());
        }

        [Fact]
        public void TheBoxSelectionStopsAtBothEnds()
        {
            GameRun.Play(game => Script(game));

            IEnumerable<string> Script(GameRun game)
            {
                foreach (string line in game.Start())
                    yield return line;
                yield return "Back";
                // Eight up presses and twelve down presses, each followed by an empty frame, run
                // past the ends of the list; the selection stays on AM4 and on GSABR.
                foreach (string line in Enumerable.Repeat(new[] { "DPadUp", "" }, 8).SelectMany(pair => pair))
                    yield return line;
                Assert.Equal("AM4", Selected(game));
                foreach (string line in Enumerable.Repeat(new[] { "DPadDown", "" }, 12).SelectMany(pair => pair))
                    yield return line;
                Assert.Equal("GSABR", Selected(game));
                yield return "B";
            }
        }
    }
}
