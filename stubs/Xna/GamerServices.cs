// Stand-in for XNA 3.1, Microsoft.Xna.Framework.GamerServices: the console's guide, profiles,
// marketplace and avatars, not rebuilt. The guide prints what it opens; profiles come from the
// input's SignIn, SignInLive and SignOut tokens; the trial is always on unless a test's own code
// sets SimulateTrialMode false, and the marketplace never sells; an avatar has no body, only an
// ID that the trace shows where it is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public static class Guide
    {
        /// <summary>True (unpaid) whenever a Game is created.</summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode => SimulateTrialMode;

        public static bool IsVisible { get; private set; }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            IsVisible = true;
            Trace.Event("guide: sign-in");
        }

        /// <summary>Opens the marketplace for the pad; it closes without a purchase.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            IsVisible = true;
            Trace.Event("guide: marketplace " + player);
        }

        internal static void Close()
        {
            IsVisible = false;
            Trace.Event("guide: closed");
        }

        internal static void Reset()
        {
            SimulateTrialMode = true;
            IsVisible = false;
        }
    }

    public abstract class Gamer
    {
        static readonly List<SignedInGamer> signedIn = new List<SignedInGamer>();

        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection(signedIn);

        /// <summary>A profile on the pad, a new one with a new random avatar each time.</summary>
        internal static void SignIn(PlayerIndex pad, bool live)
        {
            signedIn.RemoveAll(gamer => gamer.PlayerIndex == pad);
            SignedInGamer gamer = new SignedInGamer(pad, live, AvatarDescription.CreateRandom());
            signedIn.Add(gamer);
            Trace.Event("profile: " + pad + " signed in" + (live ? " to LIVE" : "") + " (avatar " + gamer.Avatar.Id + ")");
        }

        internal static void SignOut(PlayerIndex pad)
        {
            if (signedIn.RemoveAll(gamer => gamer.PlayerIndex == pad) > 0)
            {
                Trace.Event("profile: " + pad + " signed out");
            }
        }

        internal static void Reset()
        {
            signedIn.Clear();
        }
    }

    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers) : base(gamers)
        {
        }
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(PlayerIndex playerIndex, bool isSignedInToLive, AvatarDescription avatar)
        {
            PlayerIndex = playerIndex;
            IsSignedInToLive = isSignedInToLive;
            Avatar = avatar;
        }

        public PlayerIndex PlayerIndex { get; }
        public bool IsSignedInToLive { get; }
        public AvatarDescription Avatar { get; }
    }

    public class AvatarDescription
    {
        const int Size = 1021;
        static readonly Random random = new Random();

        public AvatarDescription(byte[] data)
        {
            Description = data;
        }

        public byte[] Description { get; }

        public bool IsValid => Description.Length == Size;

        /// <summary>Four hex digits from the description's bytes: one description, one ID.</summary>
        internal string Id => Description[0].ToString("x2") + Description[1].ToString("x2");

        public static AvatarDescription CreateRandom()
        {
            byte[] data = new byte[Size];
            random.NextBytes(data);
            return new AvatarDescription(data);
        }
    }

    public struct AvatarExpression
    {
    }

    /// <summary>The game names bones by number only.</summary>
    public enum AvatarBone
    {
    }

    public enum AvatarAnimationPreset
    {
        Stand0,
        Stand1,
        Stand2,
        Stand3,
        Clap,
        MaleCry,
        Celebrate
    }

    public class AvatarRenderer : IDisposable
    {
        const int BoneCount = 71;

        /// <summary>A plain tree, every parent before its child: bone i hangs from (i - 1) / 2.</summary>
        static readonly ReadOnlyCollection<int> parentBones =
            Enumerable.Range(0, BoneCount).Select(bone => bone == 0 ? -1 : (bone - 1) / 2).ToList().AsReadOnly();

        readonly AvatarDescription description;

        public AvatarRenderer(AvatarDescription avatarDescription) : this(avatarDescription, true)
        {
        }

        public AvatarRenderer(AvatarDescription avatarDescription, bool useLoadingEffect)
        {
            description = avatarDescription;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        public ReadOnlyCollection<int> ParentBones => parentBones;

        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
            Trace.Add("avatar:" + description.Id);
        }

        // Nothing is held on a device here.
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A preset clip: every preset lasts the same fixed time and holds all 71 bones at identity.
    /// </summary>
    public class AvatarAnimation
    {
        static readonly TimeSpan ClipLength = TimeSpan.FromSeconds(3);
        static readonly ReadOnlyCollection<Matrix> identityBones = Enumerable.Repeat(Matrix.Identity, 71).ToList().AsReadOnly();

        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
        }

        public TimeSpan Length => ClipLength;

        public TimeSpan CurrentPosition { get; set; }

        public ReadOnlyCollection<Matrix> BoneTransforms => identityBones;

        /// <summary>Moves the position on, wrapping when loop is true and otherwise stopping at Length.</summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = CurrentPosition + elapsedAnimationTime;
            if (position >= Length)
            {
                position = loop ? TimeSpan.FromTicks(position.Ticks % Length.Ticks) : Length;
            }
            CurrentPosition = position;
        }
    }
}
