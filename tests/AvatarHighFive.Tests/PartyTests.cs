/*
 * Checks the celebration that follows three hits in a row in the full version: what the frames
 * after the third hit draw and play, how pressing A returns to the idle layout, and that a second
 * party starts afresh. It also checks BodyPartExplosion on its own, driven by Update calls outside
 * the game loop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonkeyPartSplatter;
using Xunit;

namespace AvatarHighFive.Tests
{
    public class PartyTests
    {
        [Fact]
        public void ThreeHitsInTheFullVersionThrowThePartyUntilA()
        {
            // These are filled in by the local script while the game runs and are read only after
            // Play returns, once the game has exited.
            string flag = null;
            string party = null;
            string idle = null;
            GameRun run = GameRun.Play(game => Script(game), fullVersion: true);

            IEnumerable<string> Script(GameRun game)
            {
                foreach (string line in game.Start())
                    yield return line;
                // The flag is the texture drawn first on render target 4 in the idle frame; it is
                // expected back as the background once the party ends.
                flag = Regex.Match(game.Frame, @">rt4 (\w+)@").Groups[1].Value;
                foreach (string line in game.ThreeHits().Concat(game.WaitFor("Legendary@0,0")))
                    yield return line;
                // Snapshot of the whole trace once the party has reached Legendary@0,0; the A and
                // one empty frame after it give the idle snapshot.
                party = game.Trace;
                yield return "A";
                yield return "";
                idle = game.Trace;
                foreach (string line in game.ThreeHits().Concat(game.WaitFor("Legendary@0,0")))
                    yield return line;
                yield return "A";
            }

            // Only output after the last hit sound is searched, so the party's draws and sounds
            // must come from the third hit.
            string thirdSwing = party.Substring(party.LastIndexOf("sound: HitSound"));
            Assert.Contains("sound: CrowdHappy looped", thirdSwing);
            Assert.Contains("ExplosionTexture@0,0,1280,720[0,0,128,100]", thirdSwing);
            foreach (string firework in new[] { "H2@", "H4@", "Fw1@", "Fw2@", "Fw3@", "Fw4@", "sound: FW1FX", "sound: FW2FX", "sound: FW3FX", "sound: FW4FX", "Hand@", "Body@", "BloodSplatter@" })
                Assert.Contains(firework, thirdSwing);
            // A finished splatter is baked into the third target, which then stands as the background.
            Assert.Matches(@">rt3 (" + flag + "|rt3)@0,0 BloodSplatter@", thirdSwing);
            Assert.Contains(": >rt4 rt3@0,0 ", thirdSwing);
            string lastPartyFrame = party.TrimEnd().Split('\n').Last();
            // The frame that showed Legendary@0,0 must draw nine avatars.
            Assert.Equal(9, Regex.Matches(lastPartyFrame, "avatar:").Count);

            // What the A and the empty frame after it printed: the crowd loop stops and the idle
            // layout over the flag comes back.
            string end = idle.Substring(party.Length);
            Assert.Contains("sound: CrowdHappy stopped", end);
            Assert.DoesNotContain("sound: CrowdHappy looped", end);
            Assert.Contains(": >rt4 " + flag + "@0,0 Quit@0,0 HighFive@0,0 FistBump@0,0 Hands1@0,0 >screen >rt5 avatar:", end);
            // The next party opens with the explosion and the crowd again.
            string secondParty = run.Trace.Substring(idle.Length);
            Assert.Contains("sound: CrowdHappy looped", secondParty);
            Assert.Contains("ExplosionTexture@0,0,1280,720[0,0,128,100]", secondParty);
        }

        [Fact]
        public void AnExplosionIsDoneOnceItsPiecesRestAndStaysDone()
        {
            using (Game1 game = new Game1())
            {
                Texture2D parts = game.Content.Load<Texture2D>("Body");
                Texture2D blood = game.Content.Load<Texture2D>("BloodSplatter");
                BodyPartExplosion explosion = new BodyPartExplosion();
                explosion.Load(ref parts, ref blood, 3, 3, 3, 3, 5);

                explosion.Activate(new Vector2(640, 360), 0.5f);
                int updates = 0;
                // The cap of 1000 keeps an explosion that never finishes from hanging the test;
                // the range check below then fails instead.
                while (!explosion.Done && updates < 1000)
                {
                    explosion.Update();
                    updates++;
                }
                Assert.True(explosion.Done);
                Assert.False(explosion.Drawn);
                Assert.InRange(updates, 2, 999);

                // Game1 marks a flying explosion done when a party ends; it must not take off again.
                explosion.Activate(new Vector2(640, 360), 0.5f);
                explosion.Update();
                explosion.Done = true;
                explosion.Update();
                Assert.True(explosion.Done);
            }
        }
    }
}
