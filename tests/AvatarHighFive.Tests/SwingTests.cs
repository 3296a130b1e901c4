/*
 * Checks the swing cycle through the game, where a hit adds a hand to the tally and a miss plays
 * the cry and then clears it. It also checks the full version's fist bump, and
 * CustomAvatarAnimationPlayer on its own with a three-keyframe clip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvatarHighFive.Tests
{
    public class SwingTests
    {
        [Fact]
        public void AHitBanksAHandAndAMissCriesThenResetsTheCount()
        {
            int cryingFrames = 0;
            GameRun run = GameRun.Play(game => Script(game));

            IEnumerable<string> Script(GameRun game)
            {
                foreach (string line in game.Start().Concat(game.Swing("A", true)).Concat(game.WaitFor("sound: HitSound")))
                    yield return line;
                // After the hit, Hands2 is drawn beside Hands1 and is still there when the
                // high-five hint returns.
                foreach (string line in game.WaitFor("Hands1@0,0 Hands2@0,0"))
                    yield return line;
                foreach (string line in game.WaitFor("HighFive@"))
                    yield return line;
                Assert.Contains("Hands2@", game.Frame);
                foreach (string line in game.Swing("A", false).Concat(game.WaitFor("sound: MissSound")))
                    yield return line;
                // Counts the frames from the miss sound until the hint returns; between 200 and
                // 260 are allowed.
                while (!game.Frame.Contains("HighFive@"))
                {
                    cryingFrames++;
                    yield return "";
                }
                Assert.Contains("Hands1@", game.Frame);
                Assert.DoesNotContain("Hands2@", game.Frame);
            }

            Assert.DoesNotContain("sound: MissSound", run.Trace.Substring(0, run.Trace.IndexOf("sound: HitSound")));
            Assert.InRange(cryingFrames, 200, 260);
        }

        [Fact]
        public void XSwingsTheFistBumpInTheFullVersion()
        {
            GameRun run = GameRun.Play(game => game.Start().Concat(game.Swing("X", true)).Concat(game.WaitFor("sound: HitSound")), fullVersion: true);

            Assert.Contains("FistBump@", run.Trace);
            // Once trial mode is off, neither the trial fist bump nor any guide output may appear.
            Assert.DoesNotContain("FistBumpTrial@", run.Trace);
            Assert.DoesNotContain("guide:", run.Trace);
        }

        [Fact]
        public void ThePlayerStopsAtLengthWrapsWithLoopAndRewindsToAPosition()
        {
            // Bone 0 moves to x = 0, 1 and 2 at 0, 0.5 and 1 second of a one-second clip.
            List<Keyframe> keyframes = Enumerable.Range(0, 3).Select(i => new Keyframe(0, TimeSpan.FromSeconds(i * 0.5), Matrix.CreateTranslation(i, 0, 0))).ToList();
            CustomAvatarAnimationPlayer player = new CustomAvatarAnimationPlayer("Test", TimeSpan.FromSeconds(1), keyframes);

            // Advancing 1.5 seconds on a one-second clip without loop stops at Length with all
            // three keyframes applied, so currentKeyframe is 3 and x is 2.
            player.Update(TimeSpan.FromSeconds(1.5), false);
            Assert.Equal(player.Length, player.CurrentPosition);
            Assert.Equal(3, player.currentKeyframe);
            Assert.Equal(2, player.BoneTransforms[0].Translation.X);

            // Setting the position rewinds the clip: the keyframes at 0 and 0.5 seconds apply,
            // which gives index 2 and x = 1.
            player.CurrentPosition = TimeSpan.FromSeconds(0.5);
            Assert.Equal(2, player.currentKeyframe);
            Assert.Equal(1, player.BoneTransforms[0].Translation.X);

            player.CurrentPosition = TimeSpan.FromSeconds(0.8);
            // With loop on, 0.8 + 0.4 = 1.2 seconds wraps to 0.2, where only the keyframe at 0 has
            // been reached.
            player.Update(TimeSpan.FromSeconds(0.4), true);
            Assert.Equal(TimeSpan.FromSeconds(0.2), player.CurrentPosition);
            Assert.Equal(1, player.currentKeyframe);
            Assert.Equal(0, player.BoneTransforms[0].Translation.X);
        }
    }
}
