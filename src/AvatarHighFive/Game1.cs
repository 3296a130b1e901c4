/*
 * Runs an avatar high-five game as one XNA Game subclass whose Update and Draw dispatch on
 * CurrentGameState through intro, game and credits. In the game state a custom punch animation
 * raises the avatar's hand while a random face-button prompt appears. A correct press counts a
 * hit, and three hits in a row start a party of fireworks, splatter, bouncing hand sprites and a
 * marching band of random avatars. A miss plays a sad animation, and trial mode swaps the party
 * for a censored screen with buy prompts through the Guide. Each update writes the 71-entry
 * currentBoneTransforms list, and DrawGame renders the scene into MainTarget and the avatar into
 * AvatarTarget before StereoGenerator combines them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Avatar_Jetpack.GameScreens.MenuScreens;
using CustomAvatarAnimation; 
using WelleLix;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System.Globalization;

namespace AvatarHighFive
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        #region Variables
        /// <summary>
        /// Default camera pose. HandleCameraInput restores all three values when the right stick is
        /// clicked, and it clamps the arc to ±0.2π radians and the distance to 2–5 units.
        /// </summary>
        private const float CameraDefaultArc = 0.4601f;
        private const float CameraDefaultRotation = 3.133f;
        private const float CameraDefaultDistance = 5.0f;
        
        GraphicsDeviceManager graphics;
        Model groundModel;        
        Matrix world;
        Matrix view;
        Matrix projection;

        /// <summary>
        /// Static so code outside this class can reach the player's avatar. It is null until
        /// LoadAvatar or UpdateIntro creates one, and Update keeps calling LoadAvatar for as long
        /// as it stays null.
        /// </summary>
        public static AvatarRenderer avatarRenderer;
        AvatarDescription avatarDescription;
        
        //Avatar Info
        public static AvatarExpression customExpression = new AvatarExpression();
        /// <summary>
        /// Pose drawn for the player's avatar, one matrix per bone. LoadAvatar fills it with 71
        /// identity entries, and the idle, punch, sad and party updates then overwrite entries by
        /// index every frame.
        /// </summary>
        public static List<Matrix> currentBoneTransforms;
        /// <summary>
        /// Values below Punch index idleAnimations directly, so Idle1 to Idle4 must keep enum
        /// values 0 to 3 to match the array slots.
        /// </summary>
        AnimationType currentType;

        /// <summary>
        /// Static so the static CheckInput can read them. Update copies current into last before
        /// polling, so a press reads as down now and up before on exactly one update.
        /// </summary>
        public static GamePadState currentGamePadState;
        public static GamePadState lastGamePadState;

        public static SpriteBatch spriteBatch;

        /// <summary>
        /// Combines MainTarget and AvatarTarget onto the back buffer in DrawGame, with D3 passed as
        /// its mode flag.
        /// </summary>
        Stereo.StereoEffect StereoGenerator;
        /// <summary>
        /// Holds only the player's avatar over a transparent clear, kept apart from the 2D scene
        /// and band avatars drawn into MainTarget.
        /// </summary>
        RenderTarget2D AvatarTarget;
        RenderTarget2D MainTarget; 
        #endregion

        // here begin the list of all stuff

        float cameraArc = CameraDefaultArc;
        float cameraRotation = CameraDefaultRotation;
        float cameraDistance = CameraDefaultDistance;
        
        /// <summary>
        /// Four preset animations built in LoadContent from preset values 0 to 3; PlayRandomIdle
        /// picks one by index and rewinds it.
        /// </summary>
        AvatarAnimation[] idleAnimations = new AvatarAnimation[4];
        /// <summary>
        /// Slot 0 holds the punch animation that drives both the high five and the fist bump.
        /// </summary>
        CustomAvatarAnimationPlayer[] customAnimations = new CustomAvatarAnimationPlayer[5];        
        Random random = new Random();

        /// <summary>
        /// Static so the static DrawPlaceHand can draw it.
        /// </summary>
        static Texture2D PlaceHandHere;        

        GameState CurrentGameState = GameState.intro;
        #region Code for Trial Clicking
        VelleVexScreen velleVexScreen;
        #endregion
        bool HighFiveFreeze = true;
        /// <summary>
        /// Selects which bone copy the punch branch uses. X sets it in the full version, and A
        /// clears it.
        /// </summary>
        bool FistBump = false;                
        /// <summary>
        /// Consecutive successful hits. It is reset to 0 on a miss or when a party ends, a value
        /// above 2 starts the party, and DrawGame indexes the four-entry Hands list with it, so it
        /// has to stay between 0 and 3.
        /// </summary>
        int NumberHit = 0;
        /// <summary>
        /// Makes the hit or miss sound play once per punch, because the check runs on every update
        /// of the lowering phase. It is rearmed each time a prompt appears.
        /// </summary>
        bool SoundPlayed = false;        
        /// <summary>
        /// Blink counter for the buy overlay; DrawTrialParty counts it down and rearms it at 50.
        /// </summary>
        int BuyFlashCount = 0;
        Texture2D SignInNotification;
        /// <summary>
        /// Set on every trial-screen update while trial mode is on. This lets the first update
        /// after trial mode turns off start the full party.
        /// </summary>
        bool WasTrial = false;
        bool DisplaySignInNotification = false;
        /// <summary>
        /// Frames left for the sign-in notice; DrawBuyScreen counts it down and puts it back to
        /// 120.
        /// </summary>
        int signInCount = 120;        
        Texture2D BuyOverlay;        
        #region Code for Clicking
        /// <summary>
        /// ShowButton keeps the prompt drawn and keeps input being checked. ButtonPressed records
        /// whether the latest prompt was answered with the right button and is read later in the
        /// same punch.
        /// </summary>
        bool ShowButton = false;
        bool ButtonPressed = false;
        Buttons ButtonToPress;
        /// <summary>
        /// Every prompt texture is drawn at this position.
        /// </summary>
        Vector2 ButtonLocation = Vector2.Zero;
        AvatarAnimation Sad;
        Texture2D AButton;
        Texture2D YButton;
        Texture2D BButton;
        Texture2D XButton;
        #endregion
        /// <summary>
        /// Full celebration mode. While it is set, UpdateActualGame runs UpdateParty instead of
        /// normal input, and UpdateParty clears it after 900 frames or on A.
        /// </summary>
        bool PartyTime = false;
        /// <summary>
        /// Frames spent in the current party, compared against 900 in UpdateParty.
        /// </summary>
        int celebrationcount = 0;

        // Rotations
        Vector3 WristRotation = new Vector3(0, 0, 0);        
        /// <summary>
        /// Euler angles in radians, applied X then Y then Z to build bone 36 (wrist) and bone 22
        /// (shoulder) matrices. WristRotation eases toward HighFiveRotation during a punch and
        /// toward NoFiveRotation while idle.
        /// </summary>
        Vector3 HighFiveRotation = new Vector3(3.0919f, -2.343f, 1.959f);
        Vector3 ShoulderRotation = new Vector3(5.18f, -13.57f, 0.328f);
        Vector3 NoFiveRotation = new Vector3(2.966f, -2.66f, 3.3399f);
        /// <summary>
        /// Banner position. It slides to (0,0) once the band has finished walking, and back toward
        /// (0,-400) during normal play, each frame covering 10% of the remaining gap.
        /// </summary>
        Vector2 LegendaryPosition = new Vector2(0, -400);

        //Scaling
        float HighScale = 2.8547f;
        /// <summary>
        /// WristScale runs from LowScale up to HighScale and back down across the raised-hand
        /// keyframe span, and it multiplies bone 28's transform.
        /// </summary>
        float LowScale = 1.0f;
        float WristScale = 1.0f;

        //Game Stuffs
        #region Added Code for Game
        Texture2D HighFive;
        Texture2D FistBumpNormal;
        Texture2D FistBumpTrial;
        Texture2D Censored;
        #endregion
        /// <summary>
        /// Flags for the full-screen high-five and fist-bump label textures; HandleAvatarInput sets
        /// them each frame and DrawGame reads them.
        /// </summary>
        bool ShowHighFive = false;
        bool ShowFistBump = false;
        Texture2D CreditsScreen;
        Texture2D BackQuit;

        Texture2D AvatarHighFive; //For Particle System

        #region Party Loading List
        /*PARTY VARIABLES*/
        List<Ball> Balls = new List<Ball>();
        Texture2D BallTexture;
        /// <summary>
        /// UpdateBalls adds one ball per update until the list holds this many.
        /// </summary>
        int ballcount = 30;
        SoundEffect BigExplosionFX;
        /// <summary>
        /// LoadPartySounds fills this with four sounds, which AddRockExplosion and the three
        /// Add...2 methods play as indices 0 to 3 at FireworkVolume.
        /// </summary>
        List<SoundEffect> FireworkExplosion = new List<SoundEffect>(4);
        float FireworkVolume = 0.5f;
        SoundEffect MissSound;
        SoundEffect HitSound;
        /// <summary>
        /// Looping crowd sound. UpdatePartyBackground starts it once per party, and it is stopped
        /// on party end, sad end and new punches.
        /// </summary>
        SoundEffectInstance HappyPeople;

        Song PartySong;

        /// <summary>
        /// Static because the static DrawPlaceHand reads them. TrialParty shows the censored trial
        /// screen, and PartyBackground runs and draws the full party effects.
        /// </summary>
        static bool TrialParty = false;
        static bool PartyBackground = false;
        
        Texture2D LegendaryBanner;
        /// <summary>
        /// SadTime is the post-punch sad mode entered at the end of a missed punch. PlayerSad
        /// starts the same counter while the punch is still playing, and SadCount counts frames up
        /// to 200.
        /// </summary>
        bool SadTime = false;
        int SadCount = 0;
        bool PlayerSad = false;
        /// <summary>
        /// Drives the button prompts, ball speeds and every party effect spawn; random is used only
        /// to pick idles.
        /// </summary>
        Random RockRand = new Random();
        /// <summary>
        /// Bounds the balls bounce inside, the same 1280x720 size as the back buffer.
        /// </summary>
        Rectangle FieldRectangle = new Rectangle(0, 0, 1280, 720);
        MovieInstance BigExplosion;
        /// <summary>
        /// Six pools of reusable effect instances. An instance whose done flag is set is free for
        /// the matching Add method to activate.
        /// </summary>
        List<MovieInstance> BulletExplosions = new List<MovieInstance>();
        List<MovieInstance> RockExplosions = new List<MovieInstance>();
        List<MovieInstance> ShipExplosions = new List<MovieInstance>();
        List<MovieInstance> BulletExplosions2 = new List<MovieInstance>();
        List<MovieInstance> RockExplosions2 = new List<MovieInstance>();
        List<MovieInstance> ShipExplosions2 = new List<MovieInstance>();
        Texture2D BulletExplosion;
        Texture2D RockExplosion;
        Texture2D ShipExplosion;
        Texture2D BulletExplosion2;
        Texture2D RockExplosion2;
        Texture2D ShipExplosion2;

        /// <summary>
        /// Pool of six splatter effects; a slot is free only when both its Done and Drawn flags are
        /// set.
        /// </summary>
        List<MonkeyPartSplatter.BodyPartExplosion> PartExplosions = new List<MonkeyPartSplatter.BodyPartExplosion>();
        private float PartExplosionScale = 0.5f;
        private Texture2D PartTexture;
        private Texture2D BloodTexture;
        /// <summary>
        /// Splatter builds up here. DrawExplosionToRenderTarget redraws the current background plus
        /// each finished explosion into it, then makes its texture the new BackgroundTexture.
        /// </summary>
        private RenderTarget2D BackgroundRender;
        private Texture2D FlagTexture;
        /// <summary>
        /// Starts as FlagTexture and goes back to it when a party ends, which drops the baked
        /// splatter.
        /// </summary>
        private Texture2D BackgroundTexture;

        /// <summary>
        /// Eight random avatars that march across the party scene, all posed from the shared
        /// BandAvatarTransforms list.
        /// </summary>
        List<AvatarRenderer> BandAvatars = new List<AvatarRenderer>();
        List<Matrix> BandAvatarTransforms = new List<Matrix>();
        AvatarAnimation Clapping;
        CustomAvatarAnimationPlayer Walking;
        /// <summary>
        /// Bone indices whose transforms are copied from Clapping over the Walking pose, so the
        /// band claps while it walks.
        /// </summary>
        List<int> BandHandsAndArms = new List<int>();
        /// <summary>
        /// Starting point of the band's walk; both party-reset paths set it back to this value.
        /// </summary>
        Vector3 BandPosition = new Vector3(2.813f, 0.033f, 6.6295f);
        /// <summary>
        /// Band facing in radians about Y; it eases from π/2 to 0 once the walk ends.
        /// </summary>
        float AvatarRotation = MathHelper.PiOver2;

        List<Texture2D> Hands = new List<Texture2D>();
        /// <summary>
        /// Byte stepped by 5 between 0 and 255. Because 255 is a multiple of 5, it lands exactly on
        /// both ends and never wraps.
        /// </summary>
        static byte PlaceHandAlpha = 0;
        /// <summary>
        /// Toggled by the left trigger in the full version and passed to
        /// StereoGenerator.DrawAvatarThing.
        /// </summary>
        bool D3 = false;
        /// <summary>
        /// BlinkHandsCount is the number of frames left to blink the previous hand image, and
        /// blinkCount runs the 21-frame blink cycle.
        /// </summary>
        int BlinkHandsCount = 0;
        int blinkCount = 0;
        bool AlphaUp = false;
        /// <summary>
        /// All 71 bone indices except those in FingerBones, so the idle and high-five copies leave
        /// the finger bones free to be set separately.
        /// </summary>
        List<int> BonesToUpdate;
        List<int> FingerBones;
        #endregion

        #region Added bullshit for Audio
        AvatarAnimation Celebration;
        #endregion

        /// <summary>
        /// Defaults to PlayerIndex.One until the intro records whichever pad pressed Start. Gamepad
        /// polling, avatar loading and buy prompts all use it.
        /// </summary>
        PlayerIndex FirstPlayerIndex;
        /// <summary>
        /// ReloadAvatar is set when the signed-in count changes with the Guide open. Change1pAvatar
        /// marks that no signed-in gamer matched FirstPlayerIndex during a reload.
        /// </summary>
        bool ReloadAvatar = false;
        bool Change1pAvatar = false;
        /// <summary>
        /// Signed-in gamer count seen on the last update, used to spot sign-ins and sign-outs made
        /// through the Guide.
        /// </summary>
        int NumSignedInGamers = 0;
        bool Change2pAvatar = false;
        Texture2D IntroTexture;
        Texture2D PressStart;
        /// <summary>
        /// Blink counter for the intro's press-start text, run the same way as BuyFlashCount.
        /// </summary>
        int PressStartCount = 0;

        #region Some Bullshit
        /// <summary>
        /// Idle1 to Idle4 map to idleAnimations slots 0 to 3 and Punch to customAnimations[0];
        /// UpdateActualGame tests (int)currentType &lt; 4 for the idle case.
        /// </summary>
        public enum AnimationType
        {
            Idle1,
            Idle2,
            Idle3,
            Idle4,
            Punch
        }
        #endregion        
        #region Party Classes
        /// <summary>
        /// Sprite that bounces inside a field rectangle. The first constructor makes a ball that is
        /// marked Dead on reaching the bottom edge. The second makes a clone with a given speed
        /// that bounces off the bottom like the other walls; UpdateBalls creates only clones.
        /// </summary>
        private class Ball
        {
            public Vector2 Position;
            
            /// <summary>
            /// Half the texture size; in the shown code it only feeds XCenter.
            /// </summary>
            public Vector2 Offset;

            Texture2D texture;
            public Vector2 Speed = new Vector2();
            public float Rotation;
            public float Scale;
            /// <summary>
            /// Horizontal centre in pixels: Position.X plus half the texture width.
            /// </summary>
            public int XCenter;

            Rectangle ScreenRectangle;
            /// <summary>
            /// Rebuilt from Position at the full texture size after each move or paddle snap, and
            /// also used as the draw destination.
            /// </summary>
            public Rectangle CollisionRectangle;

            /// <summary>
            /// Speed multipliers: Slow halves each step and fast doubles it, with Slow winning if
            /// both are set.
            /// </summary>
            public bool Slow = false;
            public bool fast = false;
            public bool OnPaddle = false;

            public bool Clone = false;
            public bool Dead = false;

            public Ball(Texture2D text, Rectangle FieldRectangle)
            {
                texture = text;
                ScreenRectangle = FieldRectangle;
                Offset = new Vector2(text.Width / 2, text.Height / 2);

                // ball starts out on the paddle
                Rotation = 0;
                Scale = 1.0f;
                // Reset centres the ball and gives it speed (0,-5), so a ball from this
                // constructor starts moving straight up.
                Reset();
                OnPaddle = true;
            }
            
            public Ball(Texture2D text, Rectangle FieldRectangle, Vector2 Speed)
            {
                Clone = true;
                OnPaddle = false;
                texture = text;
                ScreenRectangle = FieldRectangle;
                Offset = new Vector2(text.Width / 2, text.Height / 2);

                Rotation = 0;
                Scale = 1.0f;
                // Reset runs first so its centred position is kept; the given speed then replaces
                // Reset's (0,-5).
                Reset();
                this.Speed = Speed;
                
            }

            /// <summary>
            /// Centres the ball in the field, e.g. (640, 360) for the 1280x720 field, and clears
            /// Dead.
            /// </summary>
            public void Reset()
            {
                // position the ball in the center of the field
                Position = new Vector2(ScreenRectangle.X + ScreenRectangle.Width / 2,
                    ScreenRectangle.Y + ScreenRectangle.Height / 2);

                // give the ball an initial movement
                Speed = new Vector2(0, -5);

                Dead = false;
                OnPaddle = true;
            }

            public void Update()
            {
                // Walls are tested against the rectangle from the previous update, before this
                // frame's move. On the first call it is still the empty default rectangle at
                // (0,0), which is not outside the field.
                CheckWallCollision();
                if (Slow)
                {
                    // With Speed (4,-6), a slow ball moves (2,-3), a fast one (8,-12) and a normal
                    // one (4,-6) this update.
                    Position += Speed / 2;
                }
                else if (fast)
                {
                    Position += Speed * 2;
                }
                else
                {
                    Position += Speed;
                }
                                                       
                CollisionRectangle = new Rectangle((int)Position.X, (int)Position.Y, texture.Width, texture.Height);
                // WrapAngle keeps Rotation in [-π, π] as it grows by 0.1 radian per update.
                Rotation = MathHelper.WrapAngle(Rotation += 0.1f);

                // Limits each speed component to [-10, 10] after the move, so an oversized speed
                // is used once before being capped.
                Speed = Vector2.Clamp(Speed, new Vector2(-10, -10), new Vector2(10, 10));

                XCenter = (int)(Position.X + Offset.X);
            }

            /// <summary>
            /// Places the ball at the given position without moving or bouncing it, and keeps the
            /// collision rectangle in step.
            /// </summary>
            public void UpdateOnPaddle(Vector2 PaddlePos)
            {
                Position = PaddlePos;
                CollisionRectangle = new Rectangle((int)Position.X, (int)Position.Y, texture.Width, texture.Height);                
            }
            
            public void Draw(ref SpriteBatch sprite)
            {
                // Stretches the texture over CollisionRectangle, which is texture-sized, so the
                // ball draws at natural size with its top-left corner at Position.
                sprite.Draw(texture, CollisionRectangle, null, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0f);
            }

            /// <summary>
            /// Bounces by forcing the sign of a speed component instead of negating it, so a ball
            /// still past an edge on the next update keeps heading back in rather than flipping
            /// again. Example: at the left edge with Speed.X = -3, it becomes 3, and stays 3 if the
            /// ball is still outside next time.
            /// </summary>
            private void CheckWallCollision()
            {
                if (CollisionRectangle.X < ScreenRectangle.X)
                {
                    Speed.X = Math.Abs(Speed.X);
                }                
                else if (CollisionRectangle.X + CollisionRectangle.Width > ScreenRectangle.X + ScreenRectangle.Width)
                {
                    Speed.X = -Math.Abs(Speed.X);
                }
                if (CollisionRectangle.Y < ScreenRectangle.Y)
                {
                    Speed.Y = Math.Abs(Speed.Y);
                }
                else if (CollisionRectangle.Y + CollisionRectangle.Height > ScreenRectangle.Y + ScreenRectangle.Height)
                {
                    // Only the bottom edge treats the two kinds of ball differently: an original
                    // ball is marked Dead, while a clone bounces back up.
                    if (!Clone)
                    {
                        Dead = true;
                    }
                    else
                    {
                        Speed.Y = -Math.Abs(Speed.Y);
                    }
                }
            }            
        }
        #endregion
        #region Enums
        /// <summary>
        /// Top-level screens chosen in Update and Draw. The game starts in intro, Start moves it to
        /// game, Back goes to credits and B comes back.
        /// </summary>
        enum GameState
        {
            intro,
            game,
            credits
        }
        #endregion
        /// <summary>
        /// Requests a 1280x720 multisampled back buffer, which matches the 1280x720 sizes used for
        /// full-screen sprites, the ball field and the big explosion. The GamerServicesComponent
        /// must be present for the Guide and Gamer calls used for sign-in, trial checks and
        /// avatars.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";            
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferMultiSampling = true;
            
            Components.Add(new GamerServicesComponent(this)); //Create the GamerServicesDispatcher component. This lets us use all gamer services i XNA            
        }
        
        /// <summary>
        /// Loads every asset once, before the first Update. The render targets and the projection
        /// used by later avatar creation are built here.
        /// </summary>
        protected override void LoadContent()
        {
            //Load all the content for the game here
            StereoGenerator = new Stereo.StereoEffect(this.GraphicsDevice);
                        
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Load all the rest of the content for Normal Mode
            CustomAvatarAnimationData punchAnimation = Content.Load<CustomAvatarAnimationData>("Punch");
            // The punch animation is the only custom player animation for the main avatar, and
            // both the high five and the fist bump play it.
            customAnimations[0] = new CustomAvatarAnimationPlayer(punchAnimation.Name, punchAnimation.Length, punchAnimation.Keyframes);  
            
            StereoGenerator.Initialize(GraphicsDevice);
            StereoGenerator.LoadContent(Content);
            LoadBandAvatars();

            for (int i = 0; i < idleAnimations.Length; i++)            
            {
                // Casting 0 to 3 takes the first four values of the preset enum as the idle set.
                idleAnimations[i] = new AvatarAnimation((AvatarAnimationPreset)i);
            }
            // PlayRandomIdle indexes idleAnimations, so it has to follow the loop that fills the
            // array.
            PlayRandomIdle();            
            // LoadParty also runs LoadSad and LoadBuyScreen, so prompts, labels, sounds and the
            // trial screen are all loaded through it.
            LoadParty();

            // A narrow 10-degree vertical field of view at the back-buffer aspect ratio. It must
            // exist before Update creates any avatar, because each renderer gets this matrix when
            // it is made.
            projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(10.0f), GraphicsDevice.Viewport.AspectRatio,
                0.01f, 200.0f);       
            // Identity world, so the camera orbit and its look-at point in HandleCameraInput
            // centre on the origin.
            world = Matrix.Identity;
            LoadIntro();
            // Four hand images that DrawGame picks by NumberHit, from 0 to 3.
            Hands.Add(Content.Load<Texture2D>("Hands1"));
            Hands.Add(Content.Load<Texture2D>("Hands2"));
            Hands.Add(Content.Load<Texture2D>("Hands3"));
            Hands.Add(Content.Load<Texture2D>("Hands4"));

            PlaceHandHere = Content.Load<Texture2D>("HandHere");

            PresentationParameters pp = graphics.GraphicsDevice.PresentationParameters;
            // Scene target in the display format. AvatarTarget uses SurfaceFormat.Color so its
            // alpha channel keeps the transparent area around the avatar. Both match the back
            // buffer's size and multisample settings.
            MainTarget = new RenderTarget2D(graphics.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, graphics.GraphicsDevice.DisplayMode.Format, graphics.GraphicsDevice.DepthStencilBuffer.MultiSampleType, pp.MultiSampleQuality);
            AvatarTarget = new RenderTarget2D(graphics.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, SurfaceFormat.Color, graphics.GraphicsDevice.DepthStencilBuffer.MultiSampleType, pp.MultiSampleQuality);
            #region CodeToAddLogo
            // Screen that the credits state updates and draws.
            velleVexScreen = new VelleVexScreen();
            velleVexScreen.LoadContent(Content);
            #endregion
        }

        /// <summary>
        /// Before dispatching, Update creates the avatar if it is missing and otherwise checks for
        /// sign-in changes. It then rolls the gamepad state so CheckInput sees edges on
        /// FirstPlayerIndex's pad.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            if (avatarRenderer == null)
            {
                // Runs on every update until a renderer exists, including the intro. With no
                // signed-in gamer on FirstPlayerIndex, it falls back to a random avatar only once
                // more than three seconds of game time have passed.
                LoadAvatar(gameTime);
            }
            else
            {
                DetermineIfSomeoneSignedOut();
            }

            // The old current state must be saved as last before polling, or CheckInput would
            // compare a state with itself and never see a press.
            lastGamePadState = currentGamePadState;
            currentGamePadState = GamePad.GetState(FirstPlayerIndex);
            switch (CurrentGameState)
            {
                case GameState.intro:
                    UpdateIntro();
                    break;
                case GameState.game:
                    UpdateActualGame(gameTime);
                    break;
                case GameState.credits:
                    UpdateCredits(gameTime);
                    break;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// B returns to the game and A exits. Both are edge-triggered on FirstPlayerIndex's pad,
        /// while velleVexScreen keeps animating.
        /// </summary>
        private void UpdateCredits(GameTime gameTime)
        {
            velleVexScreen.Update(gameTime);
            
            if (CheckInput(Buttons.B))
            {
                CurrentGameState = GameState.game;
            }
            if (CheckInput(Buttons.A))
            {
                Exit();
            }
        }
                        
        /// <summary>
        /// Runs one game-state update in priority order: global buttons, the trial screen, then
        /// exactly one of party, sad or normal play. Normal play either advances an idle or runs
        /// the punch with its prompt, hit counting and wrist scaling.
        /// </summary>
        private void UpdateActualGame(GameTime gameTime)
        {
            // Buttons.LeftTrigger reads as down once the trigger passes the library's threshold,
            // so this fires once per pull. It opens the buy screen in trial mode and toggles D3
            // otherwise.
            if (CheckInput(Buttons.LeftTrigger))
            {
                if (Guide.IsTrialMode)
                {
                    ActivateBuyScreen(FirstPlayerIndex);
                }
                else
                {
                    D3 = !D3;
                }
            }
            // Back switches to credits at once, but the rest of this update still runs the game
            // logic.
            if (CheckInput(Buttons.Back))
            {
                CurrentGameState = GameState.credits;
            }            

            // The trial screen is checked before the mode branch, so it can run on the same update
            // as UpdateParty when a trial streak reaches its end.
            if (TrialParty) {
                UpdateTrialPartyBackground(gameTime);
            }
            // Party takes priority over sad, and normal play is skipped entirely while the trial
            // screen is up.
            if (PartyTime)
            {
                UpdateParty(gameTime);
            }
            else if (SadTime)
            {
                UpdateSad(gameTime);
            }
            else if (!TrialParty)
            {
                HandleAvatarInput(gameTime);
                HandleCameraInput();

                bool FinishPunch = false;

                // Moves the banner 10% of the way back to its off-screen spot each frame. For
                // example, from y = 0 the first frame lands on y = -40.
                LegendaryPosition = Vector2.Lerp(LegendaryPosition, new Vector2(0, -400), 0.1f);

                // Idle branch: copy the idle pose except the finger bones, then give the wrist its
                // own eased rotation.
                if ((int)currentType < 4)
                {
                    idleAnimations[(int)currentType].Update(gameTime.ElapsedGameTime, false);
                    for (int i = 0; i < BonesToUpdate.Count; i++)
                        currentBoneTransforms[BonesToUpdate[i]] = idleAnimations[(int)currentType].BoneTransforms[BonesToUpdate[i]];
                    // Bone 36 is in FingerBones, so the copy above left it alone; here it gets
                    // WristRotation applied X, then Y, then Z.
                    currentBoneTransforms[36] = Matrix.CreateRotationX(WristRotation.X) * Matrix.CreateRotationY(WristRotation.Y) * Matrix.CreateRotationZ(WristRotation.Z);
                    // Covers 20% of the remaining angle each frame, so about 1% of a post-punch
                    // offset is left after 20 frames (0.8^20 ≈ 0.012).
                    WristRotation = Vector3.Lerp(WristRotation, NoFiveRotation, 0.2f);

                    // The non-looping update is expected to stop at Length. When the position
                    // equals Length, a new random idle is chosen and rewound.
                    if (idleAnimations[(int)currentType].CurrentPosition == idleAnimations[(int)currentType].Length)
                    {
                        PlayRandomIdle();
                    }
                }
                else if (currentType == AnimationType.Punch)
                {
                    // 120000 ticks is 12 ms. The punch advances by this fixed step on each update,
                    // whatever real time has passed, so its speed follows the update rate.
                    TimeSpan cycle = new TimeSpan(120000);

                    // Keyframe marks: the hand rises from Start to High and falls from High to
                    // End. A keyframe exactly on a mark matches neither range, which leaves
                    // WristScale unchanged that update.
                    int HighFiveKeyframe = customAnimations[0].currentKeyframe;
                    float HighFiveStart = 2059.0f; //Punch 2059
                    float HighFiveHigh = 2769.0f; //Punch 2767 //This is the highest point
                    float HighFiveEnd = 3337.0f; //Punch 3335


                    // The prompt is armed only on the update where the keyframe equals 852. Once
                    // two hits are banked it waits for 1278, closer to the 2769 peak.
                    if (HighFiveKeyframe == (NumberHit > 1 ? 1278 : 852))
                    {
                        // Picks a new button and rearms the prompt, the result and the sound, so
                        // each punch is judged on its own prompt.
                        DetermineButtonToPress();
                        ShowButton = true;
                        ButtonPressed = false;
                        SoundPlayed = false;
                    }
                    if (ShowButton)
                    {
                        // While the prompt is up, the first face-button press decides the result;
                        // see CheckIfPressingButton.
                        CheckIfPressingButton();
                    }

                    if ((HighFiveKeyframe > HighFiveStart) && (HighFiveKeyframe < HighFiveHigh))
                    {
                        // Rising phase. For keyframe 2414, t = (2414 − 2059) / (2769 − 2059) =
                        // 0.5, so WristScale = 1.0 + 0.5 × 1.8547 ≈ 1.927.
                        WristScale = MathHelper.Lerp(LowScale, HighScale, (HighFiveKeyframe - HighFiveStart) / (HighFiveHigh - HighFiveStart));
                    }
                    else if ((HighFiveKeyframe > HighFiveHigh) && (HighFiveKeyframe < HighFiveEnd))
                    {
                        // Lowering phase: the punch is judged here, on every update of the phase,
                        // with SoundPlayed keeping the one-time effects to a single update.
                        if (ButtonPressed)
                        {                            
                            // On the first lowering update after a correct press, this plays the
                            // hit sound, banks the hit and starts 100 frames of hand blinking.
                            if (!SoundPlayed)
                            {                             
                                SoundPlayed = true;
                                HitSound.Play();
                                NumberHit++;
                                BlinkHandsCount = 100;
                            }
                            // On the third hit, trial mode starts only the censored trial screen.
                            // Otherwise the party effects start now, while the hand is still
                            // coming down, and PartyTime follows when the punch ends.
                            if (NumberHit > 2)
                            {
                                if (Guide.IsTrialMode)
                                {
                                    TrialParty = true;
                                }
                                else
                                {
                                    PartyBackground = true;
                                }
                            }
                        }
                        else
                        {
                            // A wrong button or no press clears the streak and hides the prompt.
                            // PlayerSad starts the sad counter, and the miss sound plays once.
                            NumberHit = 0;
                            ShowButton = false;
                            PlayerSad = true;
                            if (!SoundPlayed)
                            {
                                SoundPlayed = true;
                                MissSound.Play();
                            }
                        }


                        // Falling phase. For keyframe 3053, t = (3053 − 2769) / (3337 − 2769) =
                        // 0.5, so WristScale = 2.8547 − 0.5 × 1.8547 ≈ 1.927.
                        WristScale = MathHelper.Lerp(HighScale, LowScale, (HighFiveKeyframe - HighFiveHigh) / (HighFiveEnd - HighFiveHigh));
                    }

                    // UpdateSad advances SadCount while the punch plays. The bones it writes are
                    // replaced below, because both pose branches overwrite every index.
                    if (PlayerSad)
                    {
                        UpdateSad(gameTime);
                    }

                    // Keeps the party effects running during the rest of a third-hit punch.
                    if (PartyBackground)
                    {
                        UpdatePartyBackground(gameTime);
                    }
                    
                    // The punch advances after its keyframe was read, so the checks above always
                    // see the previous update's position.
                    customAnimations[0].Update(cycle, false);                    
                    // High-five pose: the animated body, finger bones at identity, a scaled bone
                    // 28, an eased wrist and a fixed shoulder.
                    if (!FistBump)
                    {
                        for (int i = 0; i < BonesToUpdate.Count; i++)
                            currentBoneTransforms[BonesToUpdate[i]] = customAnimations[0].BoneTransforms[BonesToUpdate[i]];
                        // Finger bones go to identity. Bone 36, one of them, is then given the
                        // wrist rotation below.
                        for (int i = 0; i < FingerBones.Count; i++)
                            currentBoneTransforms[FingerBones[i]] = Matrix.Identity;
                        // Post-multiplying scales bone 28's animated transform by WristScale.
                        currentBoneTransforms[28] *= Matrix.CreateScale(WristScale);
                        WristRotation = Vector3.Lerp(WristRotation, HighFiveRotation, 0.1f);
                        currentBoneTransforms[36] = Matrix.CreateRotationX(WristRotation.X) * Matrix.CreateRotationY(WristRotation.Y) * Matrix.CreateRotationZ(WristRotation.Z);
                        // Bone 22 gets the fixed ShoulderRotation instead of its animated value.
                        currentBoneTransforms[22] = Matrix.CreateRotationX(ShoulderRotation.X) * Matrix.CreateRotationY(ShoulderRotation.Y) * Matrix.CreateRotationZ(ShoulderRotation.Z);

                        currentBoneTransforms[66] = Matrix.Identity;
                        currentBoneTransforms[67] = Matrix.Identity;
                        currentBoneTransforms[68] = Matrix.Identity;
                        currentBoneTransforms[69] = Matrix.Identity;
                        currentBoneTransforms[68] = Matrix.Identity;
                    }
                    else
                    {
                        // Fist-bump pose: every animated bone is copied, including the fingers,
                        // and only bone 28's scale and bone 22's rotation are applied.
                        for (int i = 0; i < currentBoneTransforms.Count; i++)
                            currentBoneTransforms[i] = customAnimations[0].BoneTransforms[i];
                        currentBoneTransforms[28] *= Matrix.CreateScale(WristScale);
                        currentBoneTransforms[22] = Matrix.CreateRotationX(ShoulderRotation.X) * Matrix.CreateRotationY(ShoulderRotation.Y) * Matrix.CreateRotationZ(ShoulderRotation.Z);

                    }
                    
                    // Like the idles, the non-looping punch counts as finished when its position
                    // equals its Length.
                    if (customAnimations[0].CurrentPosition == customAnimations[0].Length)
                        FinishPunch = true;

                    if (FinishPunch)
                    {                        
                        // ButtonPressed still holds this punch's result. A hit that leaves the
                        // streak at 2 or less goes straight back to a random idle.
                        if (ButtonPressed)
                        {
                            if (NumberHit > 2)
                            {
                                PartyTime = true;
                            }
                            else
                            {
                                PlayRandomIdle();
                            }                            
                        }
                        else
                        {                            
                            // A missed punch hands over to SadTime, which UpdateSad ends after 200
                            // frames by returning to an idle.
                            SadTime = true;
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Must be called inside an open sprite batch; DrawGame calls it twice on trial-party
        /// frames, once in each batch, so its counters step twice per frame. The overlay shows
        /// while BuyFlashCount is below 25. Dropping below 0 rearms it at 50, giving a 51-step
        /// cycle with 26 steps shown and 25 hidden.
        /// </summary>
        private void DrawTrialParty()
        {
            spriteBatch.Draw(Censored, Vector2.Zero, Color.White);
            BuyFlashCount--;
            if (BuyFlashCount < 25)
            {
                if (BuyFlashCount < 0)
                {
                    BuyFlashCount = 50;
                }
                spriteBatch.Draw(BuyOverlay, Vector2.Zero, Color.White);
            }
            DrawBuyScreen();
        }

        //Trial Version only display picture if first button is pressed
        private void UpdateTrialPartyBackground(GameTime gameTime)
        {
            // A, B or Back leave the trial screen and restore normal play, clearing the same party
            // state UpdateParty clears. Back also opens the credits, because UpdateActualGame
            // checked it earlier in this update.
            if (CheckInput(Buttons.B) || CheckInput(Buttons.A) || CheckInput(Buttons.Back))
            {

                PlayRandomIdle();

                NumberHit = 0;
                TrialParty = false;
                WristScale = LowScale;
                PartyTime = false;
                HappyPeople.Stop();
                PartyBackground = false;
                PartyBackgroundFirstRun = true;
                Balls.Clear();
                ResetPartExplosions();
                BackgroundTexture = FlagTexture;
                Celebration.CurrentPosition = TimeSpan.Zero;
                AvatarRotation = MathHelper.PiOver2;
                BandPosition = new Vector3(2.813f, 0.033f, 6.6295f);

            }
            // X opens the buy flow from the trial screen.
            if (CheckInput(Buttons.X))
            {
                ActivateBuyScreen(FirstPlayerIndex);
            }                            

            // Was Trial and now is not            
            if (Guide.IsTrialMode)
            {
                // Marks that trial mode was seen, so the update after a purchase ends trial mode
                // can be told apart from a full-version session.
                WasTrial = true;
            }
            else if (WasTrial)
            {
                // Runs once, on the first update after trial mode turns off while the trial screen
                // is up. The censored screen gives way to the full party with the streak cleared.
                WasTrial = false;
                PartyTime = true;
                WristScale = LowScale;
                NumberHit = 0;
                PartyBackground = true;
                TrialParty = false;
            }            
        }        

        /// <summary>
        /// Textures for the trial screen's buy overlay and sign-in notice.
        /// </summary>
        private void LoadBuyScreen()
        {            
            BuyOverlay = Content.Load<Texture2D>("BuyOverlay");
            SignInNotification = Content.Load<Texture2D>("Signin");
        }

        /// <summary>
        /// Draws the sign-in notice while it counts down; once it expires the counter is rearmed to
        /// 120 frames for the next time.
        /// </summary>
        private void DrawBuyScreen()
        {
            // Only reached from DrawTrialParty, which can run twice in one frame, so the 120-count
            // notice can run out in about 60 frames.
            if (DisplaySignInNotification)
            {
                signInCount--;
                if (signInCount > 0)
                {
                    spriteBatch.Draw(SignInNotification, Vector2.Zero, Color.White);
                }
                else
                {
                    DisplaySignInNotification = false;
                    signInCount = 120;
                }
            }
        }

        /// <summary>
        /// Does nothing outside trial mode. If the given player is signed in online, it opens the
        /// Guide's marketplace. Otherwise it shows the sign-in notice and opens the Guide's
        /// sign-in.
        /// </summary>
        public void ActivateBuyScreen(PlayerIndex player)
        {            
            if (Guide.IsTrialMode)
            {                
                bool PlayerSignedinAndOnline = false;
                // Scans every signed-in gamer, because a matching PlayerIndex alone is not enough;
                // the match must also be signed in online.
                for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
                {
                    if (Gamer.SignedInGamers[i].PlayerIndex == player)
                    {
                        if (Gamer.SignedInGamers[i].IsSignedInToLive)
                        {
                            PlayerSignedinAndOnline = true;
                        }
                    }
                }
                if (PlayerSignedinAndOnline)
                {
                    // Only opens the marketplace when no Guide screen is already showing.
                    if (!Guide.IsVisible)
                    {
                        Guide.ShowMarketplace(player);
                    }
                }
                else
                {
                    DisplaySignInNotification = true;                    
                    MakeSwitchProfile();
                }
            }
        }

        /// <summary>
        /// Asks the Guide for a one-pane sign-in limited to online profiles, skipped while a Guide
        /// screen is up. Any exception from the call is discarded, so a failed prompt does not stop
        /// the game loop.
        /// </summary>
        public void MakeSwitchProfile()
        {
            try
            {
                if (!Guide.IsVisible)
                {
                    Guide.ShowSignIn(1, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Next(4) returns 0 to 3, so each call assigns exactly one of A, B, X or Y.
        /// </summary>
        private void DetermineButtonToPress()
        {
            switch (RockRand.Next(4))
            {
                case 0:
                    ButtonToPress = Buttons.A;
                    break;
                case 1:
                    ButtonToPress = Buttons.B;
                    break;
                case 2:
                    ButtonToPress = Buttons.X;
                    break;
                case 3:
                    ButtonToPress = Buttons.Y;
                    break;
            }
        }

        /// <summary>
        /// Edge test shared by all menu and prompt input: true on the one update where the button
        /// goes from up to down on FirstPlayerIndex's pad.
        /// </summary>
        public static bool CheckInput(Buttons Butt)
        {
            if (currentGamePadState.IsButtonDown(Butt) && lastGamePadState.IsButtonUp(Butt))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The right button checked first means a correct press can never also count as wrong. Any
        /// other face button ends the prompt as a failure, and with no press the prompt stays up
        /// and ButtonPressed stays false.
        /// </summary>
        private void CheckIfPressingButton()
        {            
            if (CheckInput(ButtonToPress))
            {
                ShowButton = false;
                ButtonPressed = true;
            }
            else if (CheckInput(Buttons.A) || CheckInput(Buttons.B) || CheckInput(Buttons.Y) || CheckInput(Buttons.X))
            {
                ShowButton = false;
                ButtonPressed = false;
            }
        }

        /// <summary>
        /// Draws the texture for ButtonToPress at ButtonLocation; it must be called inside an open
        /// sprite batch.
        /// </summary>
        private void DrawButtonToPress()
        {
            switch (ButtonToPress)
            {
                case Buttons.A:
                    spriteBatch.Draw(AButton, ButtonLocation, Color.White);
                    break;
                case Buttons.B:
                    spriteBatch.Draw(BButton, ButtonLocation, Color.White);
                    break;
                case Buttons.Y:
                    spriteBatch.Draw(YButton, ButtonLocation, Color.White);
                    break;
                case Buttons.X:
                    spriteBatch.Draw(XButton, ButtonLocation, Color.White);
                    break;
            }
        }

        /// <summary>
        /// Loads more than the sad animation: credits, quit, trial, label and prompt textures, then
        /// the buy-screen textures.
        /// </summary>
        private void LoadSad()
        {
            CreditsScreen = Content.Load<Texture2D>("CreditsScreen");
            BackQuit = Content.Load<Texture2D>("Quit");
            Censored = Content.Load<Texture2D>("Censored");
            FistBumpNormal = Content.Load<Texture2D>("FistBump");
            FistBumpTrial = Content.Load<Texture2D>("FistBumpTrial");
            HighFive = Content.Load<Texture2D>("HighFive");
            AButton = Content.Load<Texture2D>("PressA");
            BButton = Content.Load<Texture2D>("PressB");
            YButton = Content.Load<Texture2D>("PressY");
            XButton = Content.Load<Texture2D>("PressX");
            // Preset cry animation played by UpdateSad for misses.
            Sad = new AvatarAnimation(AvatarAnimationPreset.MaleCry);

            LoadBuyScreen();
        }

        /// <summary>
        /// Counts frames of sadness and poses the avatar from the looping Sad animation.
        /// </summary>
        private void UpdateSad(GameTime gameTime)
        {
           
                SadCount++;
            
            // After 201 calls, SadCount goes above 200. This ends both sad flags, stops the crowd,
            // returns to a random idle and rewinds Sad for the next miss.
            if (SadCount > 200)
            {
                PlayerSad = false;
                SadTime = false;
                HappyPeople.Stop();
                SadCount = 0;
                PlayRandomIdle();
                Sad.CurrentPosition = TimeSpan.Zero;
            }
            // Sad still updates and poses the avatar on the reset update; the next update's idle
            // branch takes over.
            Sad.Update(gameTime.ElapsedGameTime, true);
            for (int i = 0; i < currentBoneTransforms.Count; i++)
            {
                currentBoneTransforms[i] = Sad.BoneTransforms[i];
            }
        }

        /// <summary>
        /// Counts party frames, poses the avatar from Celebration and runs the party effects. On
        /// exit it clears every party flag and pool and rewinds the band and celebration.
        /// </summary>
        private void UpdateParty(GameTime gameTime)
        {
            celebrationcount++;

            // Ends after 901 party frames or on an A press; the edge test is written inline and
            // matches CheckInput.
            if ((celebrationcount > 900) || (currentGamePadState.IsButtonDown(Buttons.A) && lastGamePadState.IsButtonUp(Buttons.A)))
            {
                celebrationcount = 0;
                PartyTime = false;
                HappyPeople.Stop();
                NumberHit = 0;
                PartyBackground = false;
                PartyBackgroundFirstRun = true;
                Balls.Clear();
                PlayRandomIdle();
                ResetPartExplosions();
                BackgroundTexture = FlagTexture;
                Celebration.CurrentPosition = TimeSpan.Zero;
                AvatarRotation = MathHelper.PiOver2;
                BandPosition = new Vector3(2.813f, 0.033f, 6.6295f);
                return;
            }
                                                
            // 166667 ticks is about 16.7 ms, one frame at 60 Hz, used as a fixed step instead of
            // the real elapsed time.
            Celebration.Update(new TimeSpan(166667), true);
            for (int i = 0; i < currentBoneTransforms.Count; i++)
            {
                currentBoneTransforms[i] = Celebration.BoneTransforms[i];
            }
            UpdatePartyBackground(gameTime);
        }

        /// <summary>
        /// Both party-reset paths set this back to true, so the next party replays the opening
        /// explosion and restarts the crowd loop.
        /// </summary>
        bool PartyBackgroundFirstRun = true;

        /// <summary>
        /// Advances all party effects once per call. It is called from UpdateParty, and also from
        /// the punch branch once the third hit sets PartyBackground.
        /// </summary>
        private void UpdatePartyBackground(GameTime gameTime)
        {
            if (PartyBackgroundFirstRun)
            {
                PartyBackgroundFirstRun = false;                
                // The opening explosion covers the full 1280x720 screen.
                BigExplosion.Activate(new Rectangle(0, 0, 1280, 720));
                HappyPeople.Play();
            }
                        
            // Splatter updates come before the balls, the sprite-sheet effects and the band, so
            // finished splatter is ready for PreDrawExplosions in the next Draw.
            UpdatePartExplosions();            
            UpdateBalls();
            UpdateMovieInstances(gameTime);
            UpdateBandAvatars(gameTime);
        }

        /// <summary>
        /// Layered in call order: splatter, then sprite-sheet effects, then balls, with the banner
        /// on top. It needs an open sprite batch.
        /// </summary>
        private void DrawParty()
        {
            DrawPartExplosions();
            DrawMovieInstances();
            DrawBalls();
            spriteBatch.Draw(LegendaryBanner, LegendaryPosition, Color.White);
        }

        /// <summary>
        /// Loads the looping crowd instance, the hit and miss sounds, and the four firework sounds
        /// in the order the Add methods index them.
        /// </summary>
        private void LoadPartySounds()
        {
            SoundEffect sfxHappyPeopleMain = Content.Load<SoundEffect>("CrowdHappy");
            HappyPeople = sfxHappyPeopleMain.CreateInstance();
            
            HappyPeople.IsLooped = true;
            HitSound = Content.Load<SoundEffect>("HitSound");
            MissSound = Content.Load<SoundEffect>("MissSound");

            // Add order fixes the indices: AddRockExplosion plays 0, AddShipExplosion2 plays 1,
            // AddBulletExplosion2 plays 2 and AddRockExplosion2 plays 3.
            FireworkExplosion.Add(Content.Load<SoundEffect>("FW1FX"));
            FireworkExplosion.Add(Content.Load<SoundEffect>("FW2FX"));
            FireworkExplosion.Add(Content.Load<SoundEffect>("FW3FX"));            
            FireworkExplosion.Add(Content.Load<SoundEffect>("FW4FX"));
        }

        /// <summary>
        /// Loads the party assets and chooses the background flag from the UI culture before
        /// building the effect pools and sounds.
        /// </summary>
        private void LoadParty()
        {
            LoadSad();
            LegendaryBanner = Content.Load<Texture2D>("Legendary");                                   
            // Default flag, kept for any language the switch does not list.
            FlagTexture = Content.Load<Texture2D>("USA");

            try {
                // The three-letter ISO language name picks the flag. French and English also check
                // the full culture name, because those languages map to more than one flag here.
                switch (CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName)
                {                                        
                    case "fra":                        
                        if (CultureInfo.CurrentUICulture.Name == "fr-CA")
                        {
                            FlagTexture = Content.Load<Texture2D>("Canada");
                        }
                        else
                        {
                            FlagTexture = Content.Load<Texture2D>("USA");
                        }
                        break;
                    case "deu":                        
                        FlagTexture = Content.Load<Texture2D>("Germany");// Germany
                        break;
                    case "ita":                        
                        FlagTexture = Content.Load<Texture2D>("Italy");// Italy
                        break;
                    case "jpn":                        
                        FlagTexture = Content.Load<Texture2D>("Japan");// Japan
                        break;
                    case "spa":                        
                        FlagTexture = Content.Load<Texture2D>("Spain");// Spain
                        break;
                    case "swe":                        
                        FlagTexture = Content.Load<Texture2D>("Sweden");// Sweden
                        break;

                    case "eng":                        
                        // English cultures are matched by their exact name; any English name not
                        // listed gets the USA flag.
                        if (CultureInfo.CurrentUICulture.Name == "en-CA")
                        {
                            FlagTexture = Content.Load<Texture2D>("Canada");
                        }
                        else
                        {
                            if (CultureInfo.CurrentUICulture.Name == "en-SG")
                                FlagTexture = Content.Load<Texture2D>("Singapore");
                            else if (CultureInfo.CurrentUICulture.Name == "en-GB")
                                FlagTexture = Content.Load<Texture2D>("UK");
                            else if (CultureInfo.CurrentUICulture.Name == "en-DE")
                                FlagTexture = Content.Load<Texture2D>("Germany");
                            else if (CultureInfo.CurrentUICulture.Name == "en-JA")
                                FlagTexture = Content.Load<Texture2D>("Japan");
                            else if (CultureInfo.CurrentUICulture.Name == "en-IT")
                                FlagTexture = Content.Load<Texture2D>("Italy");
                                
                            else                            
                                FlagTexture = Content.Load<Texture2D>("USA");
                        }
                        break;
                    default:                        
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception from the culture lookup or a flag load falls back to the USA flag.
                FlagTexture = Content.Load<Texture2D>("USA");
            }

            // The party background starts as the chosen flag, and baked splatter is later layered
            // over it.
            BackgroundTexture = FlagTexture;                        
                        
            BallTexture = Content.Load<Texture2D>("Hand");

            // LoadPartExplosions builds its render target from the back-buffer size, so it needs
            // the graphics device that LoadContent already has.
            LoadMovieInstances();
            LoadPartExplosions();
            LoadPartySounds();
        }

        /// <summary>
        /// Grows the party's clone balls one per update up to ballcount, then moves every ball.
        /// </summary>
        private void UpdateBalls()
        {
            if (Balls.Count < ballcount)
            {
                // Next(-10000, 10000) returns -10000 to 9999, so each component lies in [-10,
                // 9.999]. For example, 4321 and -7500 give a speed of (4.321, -7.5).
                Balls.Add(new Ball(BallTexture, FieldRectangle, new Vector2(RockRand.Next(-10000, 10000) / 1000.0f, RockRand.Next(-10000, 10000) / 1000.0f)));
            }
            foreach (Ball Ball in Balls)
            {
                Ball.Update();
            }
        }

        /// <summary>
        /// Needs an open sprite batch; it passes the shared spriteBatch by reference to each ball.
        /// </summary>
        private void DrawBalls()
        {
            foreach (Ball Ball in Balls)
            {
                Ball.Draw(ref spriteBatch);
            }
        }

        /// <summary>
        /// Builds the effect pools: one big explosion plus pools of 5, 6, 5, 6, 6 and 5 instances.
        /// All instances in a pool share one sprite texture.
        /// </summary>
        private void LoadMovieInstances()
        {
            Texture2D ExplosionTexture = Content.Load<Texture2D>("ExplosionTexture");
            BigExplosion = new MovieInstance(10, 12, ref ExplosionTexture, true);
            
            ShipExplosion = Content.Load<Texture2D>("H4");
            ShipExplosions.Add(new MovieInstance(8, 6, ref ShipExplosion, true));
            ShipExplosions.Add(new MovieInstance(8, 6, ref ShipExplosion, true));
            ShipExplosions.Add(new MovieInstance(8, 6, ref ShipExplosion, true));
            ShipExplosions.Add(new MovieInstance(8, 6, ref ShipExplosion, true));
            ShipExplosions.Add(new MovieInstance(8, 6, ref ShipExplosion, true));
            
            BulletExplosion = Content.Load<Texture2D>("H2");
            BulletExplosions.Add(new MovieInstance(8, 6, ref BulletExplosion, true));
            BulletExplosions.Add(new MovieInstance(8, 6, ref BulletExplosion, true));
            BulletExplosions.Add(new MovieInstance(8, 6, ref BulletExplosion, true));
            BulletExplosions.Add(new MovieInstance(8, 6, ref BulletExplosion, true));
            BulletExplosions.Add(new MovieInstance(8, 6, ref BulletExplosion, true));
            BulletExplosions.Add(new MovieInstance(8, 6, ref BulletExplosion, true));
            
            RockExplosion = Content.Load<Texture2D>("Fw4");
            RockExplosions.Add(new MovieInstance(9, 4, ref RockExplosion, true));
            RockExplosions.Add(new MovieInstance(9, 4, ref RockExplosion, true));
            RockExplosions.Add(new MovieInstance(9, 4, ref RockExplosion, true));
            RockExplosions.Add(new MovieInstance(9, 4, ref RockExplosion, true));
            RockExplosions.Add(new MovieInstance(9, 4, ref RockExplosion, true));

            ShipExplosion2 = Content.Load<Texture2D>("Fw1");
            ShipExplosions2.Add(new MovieInstance(9, 4, ref ShipExplosion2, true));
            ShipExplosions2.Add(new MovieInstance(9, 4, ref ShipExplosion2, true));
            ShipExplosions2.Add(new MovieInstance(9, 4, ref ShipExplosion2, true));
            ShipExplosions2.Add(new MovieInstance(9, 4, ref ShipExplosion2, true));
            ShipExplosions2.Add(new MovieInstance(9, 4, ref ShipExplosion2, true));
            ShipExplosions2.Add(new MovieInstance(9, 4, ref ShipExplosion2, true));

            BulletExplosion2 = Content.Load<Texture2D>("Fw2");
            
            BulletExplosions2.Add(new MovieInstance(9, 4, ref BulletExplosion2, true));
            BulletExplosions2.Add(new MovieInstance(9, 4, ref BulletExplosion2, true));
            BulletExplosions2.Add(new MovieInstance(9, 4, ref BulletExplosion2, true));
            BulletExplosions2.Add(new MovieInstance(9, 4, ref BulletExplosion2, true));
            BulletExplosions2.Add(new MovieInstance(9, 4, ref BulletExplosion2, true));
            BulletExplosions2.Add(new MovieInstance(9, 4, ref BulletExplosion2, true));
            
            RockExplosion2 = Content.Load<Texture2D>("Fw3");
            RockExplosions2.Add(new MovieInstance(9, 4, ref RockExplosion2, true));
            RockExplosions2.Add(new MovieInstance(9, 4, ref RockExplosion2, true));
            RockExplosions2.Add(new MovieInstance(9, 4, ref RockExplosion2, true));
            RockExplosions2.Add(new MovieInstance(9, 4, ref RockExplosion2, true));
            RockExplosions2.Add(new MovieInstance(9, 4, ref RockExplosion2, true));
        }

        /// <summary>
        /// Activates the first free instance in the pool at the given rectangle.
        /// </summary>
        private void AddShipExplosion(Rectangle Pos)
        {
            for (int i = 0; i < ShipExplosions.Count; i++)
            {
                if (ShipExplosions[i].done)
                {                    
                    ShipExplosions[i].Activate(Pos);                    
                    // Setting i to Count ends the loop after the first free instance, so one
                    // request activates at most one effect. If every instance is busy, the request
                    // is dropped.
                    i = ShipExplosions.Count;                    
                }
            }
        }

        private void AddBulletExplosion(Rectangle Pos)
        {            
            for (int i = 0; i < BulletExplosions.Count; i++)
            {
                if (BulletExplosions[i].done)
                {                    
                    BulletExplosions[i].Activate(Pos);                    
                    i = BulletExplosions.Count;
                }
            }
        }

        private void AddRockExplosion(Rectangle Pos)
        {
            for (int i = 0; i < RockExplosions.Count; i++)
            {                
                if (RockExplosions[i].done)
                {                    
                    RockExplosions[i].Activate(Pos);                    
                    // Plays the matching firework sound with only the instance that was started,
                    // at FireworkVolume with no pitch shift or pan.
                    FireworkExplosion[0].Play(FireworkVolume, 0.0f, 0.0f);
                    i = RockExplosions.Count;
                }
            }
        }

        private void AddShipExplosion2(Rectangle Pos)
        {
            for (int i = 0; i < ShipExplosions2.Count; i++)
            {
                if (ShipExplosions2[i].done)
                {                    
                    ShipExplosions2[i].Activate(Pos);                    
                    // Same pattern, with firework sound 1.
                    FireworkExplosion[1].Play(FireworkVolume, 0.0f, 0.0f);
                    i = ShipExplosions2.Count;
                }
            }
        }

        
        private void AddBulletExplosion2(Rectangle Pos)
        {
            for (int i = 0; i < BulletExplosions2.Count; i++)
            {                
                if (BulletExplosions2[i].done)
                {
                    // Same pattern, with firework sound 2 played just before activation.
                    FireworkExplosion[2].Play(FireworkVolume, 0.0f, 0.0f);
                    
                    BulletExplosions2[i].Activate(Pos);                    
                    i = BulletExplosions2.Count;
                }
            }
        }

        
        private void AddRockExplosion2(Rectangle Pos)
        {
            for (int i = 0; i < RockExplosions2.Count; i++)
            {                
                if (RockExplosions2[i].done)
                {
                    // Same pattern, with firework sound 3.
                    FireworkExplosion[3].Play(FireworkVolume, 0.0f, 0.0f);
                    RockExplosions2[i].Activate(Pos);
                    i = RockExplosions2.Count;
                }
            }
        }

        /// <summary>
        /// Advances the big explosion, randomly spawns new effects, then updates only the active
        /// instances.
        /// </summary>
        private void UpdateMovieInstances(GameTime gameTime)
        {
            //Update
                                    
            if (!BigExplosion.done)
                BigExplosion.Update(gameTime);

                        
            // Each RockRand.Next(10) below is a separate draw compared with its own value. Every
            // spawn therefore has an independent 1-in-10 chance per update, and several can start
            // on the same update.
            if (RockRand.Next(10) == 1)
            {                
                // Positions range over x 0 to 1279 and y 0 to 799.
                AddPartExplosion(new Vector2(RockRand.Next(0, 1280), RockRand.Next(0, 800)));
            }
            #region Various Particle Systems
            if (RockRand.Next(10) == 2)
            {
                // Scale lies in [0, 2). The rectangle is BulletExplosions[0]'s spriteWidth and
                // spriteHeight times that scale; for example, 100 by 80 at 1.5 gives 150 by 120.
                float ImageScale = (float)RockRand.NextDouble()*2.0f;
                AddBulletExplosion(new Rectangle(RockRand.Next(0, 1280), RockRand.Next(0, 800), (int)(BulletExplosions[0].spriteWidth * ImageScale), (int)(BulletExplosions[0].spriteHeight * ImageScale)));
            }
            if (RockRand.Next(10) == 4)
            {
                float ImageScale = (float)RockRand.NextDouble()*2.0f;
                AddRockExplosion(new Rectangle(RockRand.Next(0, 1280), RockRand.Next(0, 800), (int)(BulletExplosions[0].spriteWidth * ImageScale), (int)(BulletExplosions[0].spriteHeight * ImageScale)));
            }
            if (RockRand.Next(10) == 8)
            {
                float ImageScale = (float)RockRand.NextDouble()*2.0f;
                AddShipExplosion(new Rectangle(RockRand.Next(0, 1280), RockRand.Next(0, 800), (int)(BulletExplosions[0].spriteWidth * ImageScale), (int)(BulletExplosions[0].spriteHeight * ImageScale)));
            }
            if (RockRand.Next(10) == 3)
            {
                // The second-style effects use a wider scale range of [0, 5), sized from the same
                // first bullet instance.
                float ImageScale = (float)RockRand.NextDouble()*5.0f;
                AddBulletExplosion2(new Rectangle(RockRand.Next(0, 1280), RockRand.Next(0, 800), (int)(BulletExplosions[0].spriteWidth * ImageScale), (int)(BulletExplosions[0].spriteHeight * ImageScale)));
            }
            if (RockRand.Next(10) == 5)
            {
                float ImageScale = (float)RockRand.NextDouble()*5.0f;
                AddRockExplosion2(new Rectangle(RockRand.Next(0, 1280), RockRand.Next(0, 800), (int)(BulletExplosions[0].spriteWidth * ImageScale), (int)(BulletExplosions[0].spriteHeight * ImageScale)));
            }
            if (RockRand.Next(10) == 7)
            {
                float ImageScale = (float)RockRand.NextDouble()*5.0f;
                AddShipExplosion2(new Rectangle(RockRand.Next(0, 1280), RockRand.Next(0, 800), (int)(BulletExplosions[0].spriteWidth * ImageScale), (int)(BulletExplosions[0].spriteHeight * ImageScale)));
            }
            #endregion
            // Only active instances advance; a done instance sits idle until an Add method reuses
            // it.
            for(int i = 0; i < ShipExplosions.Count; i++){
                if (!ShipExplosions[i].done)
                {
                    ShipExplosions[i].Update(gameTime);
                }
            }
            for (int i = 0; i < BulletExplosions.Count; i++)
            {
                if (!BulletExplosions[i].done)
                {
                    BulletExplosions[i].Update(gameTime);
                }
            }
            for (int i = 0; i < RockExplosions.Count; i++)
            {
                if (!RockExplosions[i].done)
                {
                    RockExplosions[i].Update(gameTime);
                }
            }
            for (int i = 0; i < ShipExplosions2.Count; i++)
            {
                if (!ShipExplosions2[i].done)
                {
                    ShipExplosions2[i].Update(gameTime);
                }
            }
            for (int i = 0; i < BulletExplosions2.Count; i++)
            {
                if (!BulletExplosions2[i].done)
                {
                    BulletExplosions2[i].Update(gameTime);
                }
            }
            for (int i = 0; i < RockExplosions2.Count; i++)
            {
                if (!RockExplosions2[i].done)
                {
                    RockExplosions2[i].Update(gameTime);
                }
            }
    

        }

        /// <summary>
        /// Draws every active effect: the big explosion first, then each pool in turn, so later
        /// pools appear over earlier ones. It must be called inside an open sprite batch.
        /// </summary>
        private void DrawMovieInstances()
        {            
            
            if (!BigExplosion.done)
                spriteBatch.Draw(BigExplosion.Sprite, BigExplosion.destinationRect, BigExplosion.sourceRect, Color.White);

                        

            //Draw
            for (int i = 0; i < ShipExplosions.Count; i++)
            {
                if (!ShipExplosions[i].done)
                {                    
                    spriteBatch.Draw(ShipExplosions[i].Sprite, ShipExplosions[i].destinationRect, ShipExplosions[i].sourceRect, Color.White);
               }
            }            
            for (int i = 0; i < BulletExplosions.Count; i++)
            {
                if (!BulletExplosions[i].done)
                {
                    spriteBatch.Draw(BulletExplosions[i].Sprite, BulletExplosions[i].destinationRect, BulletExplosions[i].sourceRect, Color.White);
                }
            }            
            for (int i = 0; i < RockExplosions.Count; i++)
            {
                if (!RockExplosions[i].done)
                {
                    spriteBatch.Draw(RockExplosions[i].Sprite, RockExplosions[i].destinationRect, RockExplosions[i].sourceRect, Color.White);
                }
            }            
            for (int i = 0; i < ShipExplosions2.Count; i++)
            {
                if (!ShipExplosions2[i].done)
                {
                    spriteBatch.Draw(ShipExplosions2[i].Sprite, ShipExplosions2[i].destinationRect, ShipExplosions2[i].sourceRect, Color.White);
                }
            }
            for (int i = 0; i < BulletExplosions2.Count; i++)
            {
                if (!BulletExplosions2[i].done)
                {
                    spriteBatch.Draw(BulletExplosions2[i].Sprite, BulletExplosions2[i].destinationRect, BulletExplosions2[i].sourceRect, Color.White);
                }
            }            
            for (int i = 0; i < RockExplosions2.Count; i++)
            {
                if (!RockExplosions2[i].done)
                {
                    spriteBatch.Draw(RockExplosions2[i].Sprite, RockExplosions2[i].destinationRect, RockExplosions2[i].sourceRect, Color.White);
                }
            }
        }

        /// <summary>
        /// Creates the splatter target at the back-buffer size, in the display format and
        /// multisample settings.
        /// </summary>
        private void LoadRenderTargets()
        {
            PresentationParameters pp = graphics.GraphicsDevice.PresentationParameters;            
            BackgroundRender = new RenderTarget2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, GraphicsDevice.DisplayMode.Format, GraphicsDevice.DepthStencilBuffer.MultiSampleType, GraphicsDevice.PresentationParameters.MultiSampleQuality);
        }

        /// <summary>
        /// Builds the splatter pool. All six instances share the same body and blood textures, and
        /// all start free.
        /// </summary>
        private void LoadPartExplosions()
        {
            LoadRenderTargets();
            PartTexture = Content.Load<Texture2D>("Body");
            BloodTexture = Content.Load<Texture2D>("BloodSplatter");

            PartExplosions.Add(new MonkeyPartSplatter.BodyPartExplosion());
            PartExplosions.Add(new MonkeyPartSplatter.BodyPartExplosion());
            PartExplosions.Add(new MonkeyPartSplatter.BodyPartExplosion());
            PartExplosions.Add(new MonkeyPartSplatter.BodyPartExplosion());
            PartExplosions.Add(new MonkeyPartSplatter.BodyPartExplosion());
            PartExplosions.Add(new MonkeyPartSplatter.BodyPartExplosion());

            for (int i = 0; i < PartExplosions.Count; i++)
            {
                PartExplosions[i].Load(ref PartTexture, ref BloodTexture, 3, 3, 3, 3, 5);
            }

            // Marks every instance Done and Drawn, which is the free state AddPartExplosion looks
            // for.
            ResetPartExplosions();
        }

        /// <summary>
        /// Starts splatter at the given position in the first free slot, one slot per call; the
        /// request is dropped when none is free.
        /// </summary>
        private void AddPartExplosion(Vector2 Position)
        {
            for (int i = 0; i < PartExplosions.Count; i++)
            {
                if (PartExplosions[i].Done && PartExplosions[i].Drawn)
                {
                    PartExplosions[i].Activate(Position, PartExplosionScale);
                    i = PartExplosions.Count;
                }
            }
        }

        /// <summary>
        /// Returns every slot to free without baking anything; both party-reset paths call it.
        /// </summary>
        private void ResetPartExplosions()
        {
            for (int i = 0; i < PartExplosions.Count; i++)
            {
                PartExplosions[i].Drawn = true;
                PartExplosions[i].Done = true;
            }
        }

        /// <summary>
        /// Updates every slot, whatever its flags.
        /// </summary>
        private void UpdatePartExplosions()
        {
            for (int i = 0; i < PartExplosions.Count; i++)
            {
                PartExplosions[i].Update();
            }
        }

        /// <summary>
        /// Draws only running splatter; finished splatter is drawn once into the background
        /// instead.
        /// </summary>
        private void DrawPartExplosions()
        {
            for (int i = 0; i < PartExplosions.Count; i++)
            {
                if (!PartExplosions[i].Done)
                {
                    PartExplosions[i].Draw(ref spriteBatch);
                }
            }
        }

        /// <summary>
        /// Bakes at most once per frame. The first slot that is Done but not Drawn triggers
        /// DrawExplosionToRenderTarget, which handles every such slot at once.
        /// </summary>
        private void PreDrawExplosions()
        {
            for (int i = 0; i < PartExplosions.Count; i++)
            {
                if (PartExplosions[i].Done && !PartExplosions[i].Drawn)
                {
                    DrawExplosionToRenderTarget();
                    i = PartExplosions.Count;
                }
            }
        }
                
        /// <summary>
        /// Draws the current background and then each finished, unbaked splatter into
        /// BackgroundRender, and marks each of them Drawn. Afterwards BackgroundTexture points at
        /// the result, so splatter builds up frame after frame. It switches render targets, so it
        /// has to run outside DrawGame's MainTarget pass.
        /// </summary>
        private void DrawExplosionToRenderTarget() 
        {
            GraphicsDevice.SetRenderTarget(0, BackgroundRender);
            GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1.0f, 0);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            spriteBatch.Draw(BackgroundTexture, Vector2.Zero, Color.White);
            for (int i = 0; i < PartExplosions.Count; i++)
            {
                if (!PartExplosions[i].Drawn && PartExplosions[i].Done)
                {
                    PartExplosions[i].Draw(ref spriteBatch);
                    PartExplosions[i].Drawn = true;
                }
            }
            spriteBatch.End();
            GraphicsDevice.SetRenderTarget(0, null);
            
            // From here the party background is the render target's texture, until a reset puts
            // FlagTexture back.
            BackgroundTexture = BackgroundRender.GetTexture();
        }

        /// <summary>
        /// Makes eight random avatars and their shared animations, and works out which bones clap.
        /// </summary>
        private void LoadBandAvatars() {
            for (int i = 0; i < 8; i++)            
                BandAvatars.Add(new AvatarRenderer(AvatarDescription.CreateRandom()));

            Clapping = new AvatarAnimation(AvatarAnimationPreset.Clap);
            CustomAvatarAnimationData walkanim = Content.Load<CustomAvatarAnimationData>("Walk");
            Walking = new CustomAvatarAnimationPlayer(walkanim.Name, walkanim.Length, walkanim.Keyframes);
                            
            // The first band avatar's ParentBones stands in for all eight. The arm set is every
            // bone descended from bone 22, plus every bone descended from bone 20.
            BandHandsAndArms = FindInfluencedBones((AvatarBone)22, BandAvatars[0].ParentBones);
            BandHandsAndArms.AddRange(FindInfluencedBones((AvatarBone)20, BandAvatars[0].ParentBones));
            
            // One transform per bone, 71 in all, all starting at identity.
            for (int i = 0; i < 71; i++)
                BandAvatarTransforms.Add(Matrix.Identity);
        }

        /// <summary>
        /// Walks the parent list once from avatarBone + 1 and adds each bone whose parent is
        /// already collected. This relies on every parent index coming before its children.
        /// Example: if parentBones[23] is 22 and parentBones[24] is 23, starting at 22 collects 22,
        /// 23 and 24.
        /// </summary>
        private List<int> FindInfluencedBones(AvatarBone avatarBone, ReadOnlyCollection<int> parentBones)
        {
            // Instead of hard-coding, let's use the parentBones readOnlyCollection
            List<int> Bones = new List<int>();
            Bones.Add((int)avatarBone);
            int CurrentPos = Bones[0] + 1;
            while (CurrentPos < parentBones.Count)
            {
                if (Bones.Contains(parentBones[CurrentPos]))
                {
                    Bones.Add(CurrentPos);                
                }
                CurrentPos++;
            }
            return Bones;
        }

        /// <summary>
        /// Poses the band from Walking, with clapping arms, and moves it left until the walk ends.
        /// After that it turns the band to face forward and brings in the banner.
        /// </summary>
        private void UpdateBandAvatars(GameTime gameTime)
        {
            Walking.Update(gameTime.ElapsedGameTime, true);
            Clapping.Update(gameTime.ElapsedGameTime, true);
            
            // Now Copy over arm positions
            for (int i = 0; i < Walking.BoneTransforms.Count; i++)            
                BandAvatarTransforms[i] = Walking.BoneTransforms[i];

            // Clapping overrides only the arm and hand bones; the rest of the body keeps the
            // walking pose.
            for (int i = 0; i < BandHandsAndArms.Count; i++)            
                BandAvatarTransforms[BandHandsAndArms[i]] = Clapping.BoneTransforms[BandHandsAndArms[i]];

            // At 0.022 per frame from X = 2.813, the band reaches −1.785 after about (2.813 +
            // 1.785) / 0.022 ≈ 209 frames.
            if (BandPosition.X <= -1.785f)
            {                
                AvatarRotation = MathHelper.Lerp(AvatarRotation, 0, 0.1f);
                LegendaryPosition = Vector2.Lerp(LegendaryPosition, new Vector2(0, 0), 0.1f);                
            }
            else
            {
                BandPosition.X -= 0.022f;                
            }
            // Now rotate positions            
            for (int i = 0; i < BandAvatars.Count; i++)
            {
                // Avatars are spaced 0.5 units apart along X, before scaling.
                float transx = 0.5f * i;
                if (transx < -6.3383)
                    transx += 9.1513f;
                // Rotate, then translate, then scale by 0.5. Because the scale comes last, the
                // translation is halved too, so spacing in world space is 0.25 per avatar.
                BandAvatars[i].World = Matrix.CreateRotationY(AvatarRotation) * Matrix.CreateTranslation(new Vector3(BandPosition.X + transx, BandPosition.Y, BandPosition.Z))*Matrix.CreateScale(.5f) ;
            }
        }

        /// <summary>
        /// Refreshes each band avatar's camera matrices and draws it with the shared band pose.
        /// </summary>
        private void DrawBandAvatars() {
            for (int i = 0; i < BandAvatars.Count; i++)
            {
                BandAvatars[i].View = view;
                BandAvatars[i].Projection = projection;
                if (BandAvatars[i] != null)
                    BandAvatars[i].Draw(BandAvatarTransforms, customExpression);
            }
        }

        /// <summary>
        /// Clears the back buffer and then draws the current state's screen.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);
            switch (CurrentGameState)
            {
                case GameState.intro:
                    DrawIntro();
                    break;
                case GameState.game:
                    DrawGame();
                    break;                
                case GameState.credits:
                    DrawCredits(gameTime);
                    break;
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// The credits screen draws itself using the shared sprite batch.
        /// </summary>
        private void DrawCredits(GameTime gameTime)
        {
            velleVexScreen.Draw(gameTime, ref spriteBatch);
        }

        /// <summary>
        /// Draws the player's avatar with the current pose, if one exists.
        /// </summary>
        public void DrawAvatar()
        {
            if (avatarRenderer != null)
            {
                avatarRenderer.Draw(currentBoneTransforms, customExpression);                                
            }            
        }

        /// <summary>
        /// Renders the game frame in three steps. It first bakes finished splatter, then draws the
        /// 2D scene and band into MainTarget, then draws the player's avatar into AvatarTarget.
        /// StereoGenerator combines the two, except on the trial screen, which is drawn straight to
        /// the back buffer.
        /// </summary>
        private void DrawGame()
        {
            // right side, before stereogenerator
            PreDrawExplosions();

            // The MainTarget batch draws back to front in call order: background, the quit
            // overlay, party or trial layers, prompt, labels, blinking hands, and the current hand
            // count on top.
            graphics.GraphicsDevice.SetRenderTarget(0, MainTarget);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            spriteBatch.Draw(BackgroundTexture, Vector2.Zero, Color.White);

            
            spriteBatch.Draw(BackQuit, Vector2.Zero, Color.White);

            if (PartyBackground)
            {
                DrawParty();
            }            
            if (TrialParty)
            {
                DrawTrialParty();
            }
            if (ShowButton)
            {
                DrawButtonToPress();
            }
            
            if (ShowHighFive)
            {
                spriteBatch.Draw(HighFive, Vector2.Zero, Color.White);
            }
            if (ShowFistBump)
            {
                if (Guide.IsTrialMode)
                {
                    spriteBatch.Draw(FistBumpTrial, Vector2.Zero, Color.White);
                }
                else
                {
                    spriteBatch.Draw(FistBumpNormal, Vector2.Zero, Color.White);
                }
            }
            // During the 100-frame blink, blinkCount runs a 21-step cycle. Values 9 down to 0 show
            // the previous hand image, and 20 down to 10 hide it.
            if (BlinkHandsCount > 0)
            {
                BlinkHandsCount--;
                blinkCount--;
                if (blinkCount < 0)
                {
                    blinkCount = 20;
                }
                if (blinkCount < 10)
                {
                    // Math.Max keeps the index at 0 when there are no hits yet.
                    spriteBatch.Draw(Hands[Math.Max(NumberHit - 1, 0)], Vector2.Zero, Color.White);
                }
            }
            
            // Drawn every frame, so NumberHit must stay within 0 to 3 to index the four loaded
            // hand images.
            spriteBatch.Draw(Hands[NumberHit], Vector2.Zero, Color.White);

            spriteBatch.End();            
            // Band avatars are 3D draws, so they run after the sprite batch ends, while MainTarget
            // is still bound.
            if (PartyBackground)
            {
                DrawBandAvatars();
            }

            graphics.GraphicsDevice.SetRenderTarget(0, null);
            // Unbinding MainTarget before binding AvatarTarget finishes the scene target, so the
            // compositor can read it.
            graphics.GraphicsDevice.SetRenderTarget(0, AvatarTarget); // Set Up Alpha Drawing            
            
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            // A transparent clear leaves only the avatar's pixels opaque in AvatarTarget, which
            // StereoGenerator relies on to composite it over the scene.
            graphics.GraphicsDevice.Clear(Color.TransparentWhite); //handles alpha on avatars            
            avatarRenderer.Draw(currentBoneTransforms, customExpression);                        
            
            // Pulses the place-hand marker's alpha outside party modes. It climbs to 255 and falls
            // to 0 in steps of 5, taking 51 frames each way.
            if (!TrialParty && !PartyBackground)
            {
                // Next code is for the alpha polarity.
                if (AlphaUp)
                {
                    if (PlaceHandAlpha < 255)
                    {
                        PlaceHandAlpha += 5;
                    }
                    else
                    {
                        AlphaUp = false;
                    }
                }
                else
                {
                    if (PlaceHandAlpha > 0)
                    {
                        PlaceHandAlpha -= 5;
                    }
                    else
                    {
                        AlphaUp = true;
                    }
                }
            }
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;            
            graphics.GraphicsDevice.SetRenderTarget(0, null); 
            // Outside the trial screen the two targets are composited, but only when an avatar
            // exists. On the trial screen the censored image and buy prompts are drawn directly
            // instead.
            if (!TrialParty)
            {                
                if (avatarRenderer != null) StereoGenerator.DrawAvatarThing(D3, ref spriteBatch, ref MainTarget, ref AvatarTarget);
            }
            else
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                DrawTrialParty();
                spriteBatch.End();
            }
        }                

        /// <summary>
        /// Draws the hand marker tinted with the caller's colour at the pulsing PlaceHandAlpha, and
        /// only outside party modes. The caller must already have begun spriteBatch.
        /// </summary>
        public static void DrawPlaceHand(Vector2 DrawPos, Color DrawColor) {
            if (!TrialParty && !PartyBackground)
            {                
                spriteBatch.Draw(PlaceHandHere, DrawPos, new Color(DrawColor, PlaceHandAlpha));
            }
        }                
        
        /// <summary>
        /// Sets the label flags and starts a punch from idle. A starts a high five; X starts a fist
        /// bump in the full version or opens the buy flow in trial. Both are ignored during a
        /// punch, a party or sadness.
        /// </summary>
        private void HandleAvatarInput(GameTime gameTime)
        {
            ShowHighFive = false;
            if (currentType != AnimationType.Punch && !PartyTime && !SadTime)
            {
                ShowHighFive = true;
                if ((currentGamePadState.Buttons.A == ButtonState.Pressed) && (lastGamePadState.Buttons.A != ButtonState.Pressed))
                {                    
                    PlayOtherAnimation();
                    HappyPeople.Stop(); 
                    FistBump = false;                                        
                }
            }

            ShowFistBump = false;
            if (currentType != AnimationType.Punch && !PartyTime && !SadTime)
            {
                ShowFistBump = true;
                if ((currentGamePadState.Buttons.X == ButtonState.Pressed) && (lastGamePadState.Buttons.X != ButtonState.Pressed))
                {
                    if (!Guide.IsTrialMode)
                    {
                        PlayOtherAnimation();
                        FistBump = true;
                        HappyPeople.Stop(); 
                    }
                    else
                    {
                        ActivateBuyScreen(FirstPlayerIndex);
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds the view matrix from the orbit values, after an optional reset and clamping. With
        /// the defaults, (0, 5, 5) is rotated 0.4601 radians about X to about (0, 2.26, 6.70), then
        /// 3.133 radians about Y to about (0.06, 2.26, −6.70).
        /// </summary>
        private void HandleCameraInput()
        {
            if (currentGamePadState.Buttons.RightStick == ButtonState.Pressed)
            {
                cameraArc = CameraDefaultArc;
                cameraDistance = CameraDefaultDistance;
                cameraRotation = CameraDefaultRotation;                
            }
            if (cameraDistance > 5.0f)
                cameraDistance = 5.0f;
            else if (cameraDistance < 2.0f)
                cameraDistance = 2.0f;
            if (cameraArc > 0.2f * MathHelper.Pi)
                cameraArc = 0.2f * MathHelper.Pi;
            else if (cameraArc < -0.2f * MathHelper.Pi)
                cameraArc = -0.2f * MathHelper.Pi;

            Vector3 cameraPosition = new Vector3(0, cameraDistance, cameraDistance);
            cameraPosition = Vector3.Transform(cameraPosition, Matrix.CreateRotationX(cameraArc));
            cameraPosition = Vector3.Transform(cameraPosition, Matrix.CreateRotationY(cameraRotation));
            cameraPosition += world.Translation;

            // The camera looks at a point 1.2 units above the world origin, with Y up. The
            // player's avatar gets the new view as soon as it exists.
            view = Matrix.CreateLookAt(cameraPosition, world.Translation + new Vector3(0, 1.2f, 0), Vector3.Up);
            if (avatarRenderer != null)
            {
                avatarRenderer.View = view;
            }
        }

        /// <summary>
        /// Next(4) returns 0 to 3, always one of the four idles. The chosen idle is rewound, so it
        /// plays from its start.
        /// </summary>
        private void PlayRandomIdle()
        {
            currentType = (AnimationType)random.Next(4);
            idleAnimations[(int)currentType].CurrentPosition = TimeSpan.Zero;            
        }

        /// <summary>
        /// Rewinds the punch and switches to it; FistBump, set by the caller, decides which pose
        /// branch it uses.
        /// </summary>
        private void PlayOtherAnimation()
        {
            customAnimations[0].CurrentPosition = TimeSpan.Zero;
            currentType = AnimationType.Punch;
        }

        #region Avatar Loading
        /// <summary>
        /// Called on each update while avatarRenderer is null. Every call rebuilds
        /// currentBoneTransforms, the celebration animation and the bone index lists. When no
        /// avatar results, the next update tries again.
        /// </summary>
        private void LoadAvatar(GameTime gameTime)
        {
            currentBoneTransforms = new List<Matrix>();

            // Load Celebration animation too
            Celebration = new AvatarAnimation(AvatarAnimationPreset.Celebrate);

            if (!TryToLoadUserAvatar())
            {
                if (gameTime.TotalGameTime.TotalSeconds > 3)
                {
                    LoadRandomAvatar();
                    
                }
            }
            BonesToUpdate = new List<int>();
            FingerBones = new List<int>();
            // All 71 bones start at identity, and BonesToUpdate keeps the 60 indices left after
            // the 11 finger bones are removed.
            for (int i = 0; i < 71; i++)
            {
                BonesToUpdate.Add(i);
                currentBoneTransforms.Add(Matrix.Identity);
            }
            FingerBones.Add(36);
            FingerBones.Add(44);
            FingerBones.Add(56);
            FingerBones.Add(45);
            FingerBones.Add(57);
            FingerBones.Add(46);
            FingerBones.Add(58);
            FingerBones.Add(47);
            FingerBones.Add(59);
            FingerBones.Add(50);
            FingerBones.Add(60);
            for (int i = 0; i < FingerBones.Count; i++)
            {
                BonesToUpdate.Remove(FingerBones[i]);
            }
        }
        #endregion

        /// <summary>
        /// Sign-in changes are only detected while a Guide screen is open. With the Guide closed,
        /// the count is simply tracked, so a change made then does not trigger a reload.
        /// </summary>
        private void DetermineIfSomeoneSignedOut()
        {
            if (Guide.IsVisible)
            {
                if (NumSignedInGamers != Gamer.SignedInGamers.Count)
                {
                    ReloadAvatar = true;
                    NumSignedInGamers = Gamer.SignedInGamers.Count;
                }                
            }
            else
            {
                NumSignedInGamers = Gamer.SignedInGamers.Count;
            }

            if (ReloadAvatar)
            {
                ReloadAvatarFunction();                
                ReloadAvatar = false;
            }
        }
        
        /// <summary>
        /// Replaces the avatar with the one for the gamer on FirstPlayerIndex, or with a random one
        /// if no signed-in gamer matches. The true argument asks the renderer to show its loading
        /// effect.
        /// </summary>
        private void ReloadAvatarFunction()
        {
            UnloadAvatar();
            Change1pAvatar = true;            
            foreach (SignedInGamer Guy in Gamer.SignedInGamers)
            {
                if (Guy.PlayerIndex == FirstPlayerIndex)
                {
                    avatarRenderer = new AvatarRenderer(new AvatarDescription(Guy.Avatar.Description), true);
                    avatarRenderer.Projection = projection;
                    avatarRenderer.View = view;                                
                    Change1pAvatar = false;

                }
            }
            if (Change1pAvatar)
            {
                avatarRenderer = new AvatarRenderer(AvatarDescription.CreateRandom(), true);
                avatarRenderer.Projection = projection;
                avatarRenderer.View = view;            
            }            
        }

        /// <summary>
        /// Returns true whenever a signed-in gamer matches FirstPlayerIndex, even if their avatar
        /// description is invalid and a random avatar is used instead. It returns false only when
        /// no gamer matches, and the old avatar is disposed first in every case.
        /// </summary>
        private bool TryToLoadUserAvatar()
        {
            UnloadAvatar();
            
            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                if (Gamer.SignedInGamers[i].PlayerIndex == FirstPlayerIndex)
                {
                    avatarDescription = Gamer.SignedInGamers[i].Avatar;
                    if (avatarDescription.IsValid)
                    {
                        avatarRenderer = new AvatarRenderer(avatarDescription);
                        avatarRenderer.Projection = projection;
                        
                    }
                    else
                    {
                        LoadRandomAvatar();
                    }
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Disposes any current avatar and creates a random one. Its view is set later by
        /// HandleCameraInput.
        /// </summary>
        private void LoadRandomAvatar()
        {
            UnloadAvatar();
            avatarDescription = AvatarDescription.CreateRandom();
            avatarRenderer = new AvatarRenderer(avatarDescription);
            avatarRenderer.Projection = projection;
            
        }

        /// <summary>
        /// Disposes the renderer and clears the field, so the null checks elsewhere, and
        /// LoadAvatar's retry, see that no avatar exists.
        /// </summary>
        private void UnloadAvatar()
        {
            if (avatarRenderer != null)
            {
                avatarRenderer.Dispose();
                avatarRenderer = null;
            }
        }

        /// <summary>
        /// Loads the intro screen and its press-start overlay.
        /// </summary>
        private void LoadIntro()
        {
            IntroTexture = Content.Load<Texture2D>("IntroScreen");
            PressStart = Content.Load<Texture2D>("PressStart");
        }

        /// <summary>
        /// Polls all four pads directly, rather than through CheckInput, and checks Start held
        /// down. The lowest-numbered pad pressing Start becomes FirstPlayerIndex, and its avatar is
        /// loaded before the game starts.
        /// </summary>
        private void UpdateIntro()
        {
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                GamePadState tempState = GamePad.GetState(i);
                if (tempState.Buttons.Start == ButtonState.Pressed)
                {
                    FirstPlayerIndex = i;
                    if (!TryToLoadUserAvatar())
                    {
                        LoadRandomAvatar();
                    }
                    CurrentGameState = GameState.game;
                    return;                    
                }
            }
        }

        /// <summary>
        /// Draws the intro and blinks the press-start text on the same 51-step cycle as the buy
        /// overlay: shown while the counter is below 25, and rearmed at 50 after it drops below 0.
        /// </summary>
        private void DrawIntro()
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            spriteBatch.Draw(IntroTexture, Vector2.Zero, Color.White);
            PressStartCount--;
            if (PressStartCount < 25)
            {
                if (PressStartCount < 0) PressStartCount = 50;
                spriteBatch.Draw(PressStart, Vector2.Zero, Color.White);
            }
            spriteBatch.End();
        }
    }    
}
