/*
 * Tests of the trial-mode flow. Each test drives a GameRun through a local iterator that yields
 * input lines and asserts on the game's Frame, Last and Trace between them. The asserts placed
 * after a yield check the game after that input has been taken in. Values captured into outer
 * locals are checked after Play returns. One script sets Guide.SimulateTrialMode to false to end
 * the trial mid-run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace AvatarHighFive.Tests
{
    public class TrialTests
    {
        /// <summary>
        /// Returns the first avatar name in the current frame text, the word after "avatar:", or an
        /// empty string when the frame shows none.
        /// </summary>
        static string Avatar(GameRun game) => Regex.Match(game.Frame, @"avatar:(\w+)").Groups[1].Value;

        [Fact]
        public void TheTrialCensorsTheCelebrationAndThePurchaseFlowNeverSells()
        {
            // Set at the script's end and asserted only after Play has consumed the whole script.
            bool stillTrial = false;
            GameRun.Play(game => Script(game));

            IEnumerable<string> Script(GameRun game)
            {
                // Reaches the buy overlay by chaining the helpers' input sequences in order:
                // start, three hits, then waiting for the censored screen and the overlay.
                foreach (string line in game.Start().Concat(game.ThreeHits()).Concat(game.WaitFor("Censored@")).Concat(game.WaitFor("BuyOverlay@")))
                    yield return line;
                // Not signed in to LIVE: the sign-in guide and its notice.
                yield return "X";
                Assert.Contains("guide: sign-in", game.Last);
                Assert.Contains("Signin@0,0", game.Frame);
                yield return "B";
                Assert.Contains("guide: closed", game.Last);
                Assert.Contains("Censored@", game.Frame);
                // Back leaves the trial screen for the other-games screen, with the count reset.
                yield return "Back";
                Assert.Contains("Marketing/GoResidualSales@", game.Frame);
                yield return "B";
                foreach (string line in game.WaitFor("HighFive@"))
                    yield return line;
                Assert.Contains("Hands1@", game.Frame);
                // Signed in to LIVE: the marketplace for the pad, which closes without a sale.
                yield return "SignInLive";
                yield return "LeftTrigger";
                Assert.Contains("guide: marketplace One", game.Last);
                yield return "B";
                yield return "";
                Assert.Contains("FistBumpTrial@", game.Frame);
                // Read inside the script, after the marketplace closed without a sale, while the
                // game is still running.
                stillTrial = Guide.IsTrialMode;
            }

            Assert.True(stillTrial);
        }

        [Fact]
        public void APurchaseWhileTheTrialScreenShowsTurnsItIntoTheParty()
        {
            string censored = null;
            string party = null;
            GameRun run = GameRun.Play(game => Script(game));

            IEnumerable<string> Script(GameRun game)
            {
                foreach (string line in game.Start().Concat(game.ThreeHits()).Concat(game.WaitFor("Censored@")))
                    yield return line;
                yield return "X";
                // Marks how much trace came before the purchase, so the later Substring keeps only
                // what the purchase produced.
                censored = game.Trace;
                // The purchase goes through, as only a test may make it; the stand-in never sells.
                Guide.SimulateTrialMode = false;
                yield return "B";
                foreach (string line in game.WaitFor("Legendary@0,0"))
                    yield return line;
                party = game.Frame;
            }

            // The trace after the X press; for example, a 40-character censored trace leaves the
            // text from index 40 on.
            string bought = run.Trace.Substring(censored.Length);
            Assert.Contains("sound: CrowdHappy looped", bought);
            Assert.DoesNotContain("Censored@", bought);
            // The band walks in beside the player's avatar.
            Assert.Equal(9, Regex.Matches(party, "avatar:").Count);
        }

        [Fact]
        public void AProfileChangeWhileTheGuideIsOpenReloadsTheAvatar()
        {
            GameRun.Play(game => Script(game));

            IEnumerable<string> Script(GameRun game)
            {
                foreach (string line in game.Start())
                    yield return line;
                // The avatar shown before any sign-in, used to tell later reloads apart.
                string random = Avatar(game);
                // With the guide closed a sign-in changes nothing.
                yield return "SignIn";
                Assert.Equal(random, Avatar(game));
                yield return "SignOut";
                yield return "X";
                Assert.Contains("guide: sign-in", game.Last);
                yield return "SignIn";
                // The avatar name that the sign-in message reports, which the frame must then
                // show.
                string profile = Regex.Match(game.Last, @"signed in \(avatar (\w+)\)").Groups[1].Value;
                Assert.Equal(profile, Avatar(game));
                yield return "B";
                yield return "X";
                // Signing out with the guide open reloads again, giving an avatar different from
                // both the profile's and the first random one.
                yield return "SignOut";
                Assert.NotEqual(profile, Avatar(game));
                Assert.NotEqual(random, Avatar(game));
                yield return "B";
            }
        }
    }
}
