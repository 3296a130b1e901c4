/*
 * Checks how the game picks its player and its flag: starting on pad Two binds the game to that
 * pad and to the signed-in profile's avatar, and the flag drawn on render target 4 follows
 * CultureInfo.CurrentUICulture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace AvatarHighFive.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartOnPadTwoMakesItThePlayersPadWithItsProfileAvatar()
        {
            string avatar = null;
            bool onePressed = false;
            GameRun run = GameRun.Play(game => Script(game));

            IEnumerable<string> Script(GameRun game)
            {
                yield return "Two.SignIn";
                // The avatar name is taken from the profile line that the sign-in printed, then
                // looked for among the avatar draws once the game has started.
                avatar = Regex.Match(game.Last, @"profile: Two signed in \(avatar (\w+)\)").Groups[1].Value;
                yield return "";
                Assert.Contains("IntroScreen@", game.Frame);
                yield return "Two.Start";
                foreach (string line in game.WaitFor("HighFive@"))
                    yield return line;
                Assert.Contains("avatar:" + avatar, game.Frame);
                // Pad One's A does not reach the game: the hint stays; pad Two's starts the swing.
                yield return "A";
                yield return "";
                Assert.Contains("HighFive@", game.Frame);
                // This is checked after Play, so the test also fails if the script never gets this
                // far.
                onePressed = true;
                yield return "Two.A";
                yield return "";
                Assert.DoesNotContain("HighFive@", game.Frame);
                foreach (string line in game.WaitFor("HighFive@"))
                    yield return line;
            }

            Assert.True(onePressed);
            Assert.Matches(@"frame \d+: >rt4 \w+@0,0 Quit@0,0 Hands1@0,0 >screen >rt5 avatar:" + avatar, run.Trace);
        }

        [Theory]
        [InlineData("de-DE", "Germany")]
        [InlineData("en-GB", "UK")]
        [InlineData("en-US", "USA")]
        public void TheFlagFollowsTheUICulture(string culture, string flag)
        {
            CultureInfo before = CultureInfo.CurrentUICulture;
            // The culture is restored in finally, so later tests keep the culture they started
            // with.
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
            try
            {
                // The script gives only Start, so the flag must already show in what the game
                // printed before the input ran out.
                GameRun run = GameRun.Play(game => new[] { "Start" });
                Assert.Contains(": >rt4 " + flag + "@0,0 ", run.Trace);
            }
            finally
            {
                CultureInfo.CurrentUICulture = before;
            }
        }
    }
}
