/*
 * Shows a vertical carousel of box-art images, with rotating screenshots beside the selected one.
 * VelleVexScreen loads a background and a BoxArtManager. On each Update it first has the manager
 * recompute target positions and ease every box toward them, then reacts to stick and D-pad input.
 * BoxArtManager owns the box list and the selected index. Each BoxArtObject keeps a current and a
 * desired position, tint and scale, closes a tenth of the gap on each update, and cycles through
 * its three screenshots on a timer. Unselected boxes are drawn first and the selected box last.
 */
using System.Collections.Generic;
using Avatar_Jetpack;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Avatar_Jetpack.GameScreens.MenuScreens
{
    public class BoxArtManager
    {
        /// <summary>
        /// Carousel order is load order; selectedIndex indexes straight into this list.
        /// </summary>
        List<BoxArtObject> Boxes;
        ContentManager content;
        /// <summary>
        /// Starts at 5, the middle of the eleven boxes loaded in the constructor. SetBoxes, Draw
        /// and the screenshot methods index Boxes with it directly, so it must stay between 0 and
        /// Count - 1.
        /// </summary>
        int selectedIndex = 5;
        /// <summary>
        /// The selected box's anchor; every other box is placed relative to this point by its
        /// distance from the selection.
        /// </summary>
        Vector2 CenterPos = new Vector2(111, 224);

        string filePath = "Marketing/";
        /// <summary>
        /// For each step away from the selection, a box moves 60 pixels vertically and 20 pixels
        /// left and loses 30 alpha.
        /// </summary>
        int BoxOffset = 60;
        int BoxXOffset = 20;
        byte CenterAlpha = 255;
        int AlphaOffset = 30;
        float SelectedScale = 1.0f;
        /// <summary>
        /// Loading order fixes carousel order. Whichever box ends up at index 5 is selected first.
        /// </summary>
        public BoxArtManager(ContentManager Content)
        {
            content = Content;
            Boxes = new List<BoxArtObject>();
            LoadBox("GSABR");
            LoadBox("AH");
            LoadBox("TAHR");
            LoadBox("CITG");
            LoadBox("HSZM");
            LoadBox("JPW");
            LoadBox("AB");
            LoadBox("SA");
            LoadBox("AM1");
            LoadBox("AM2");
            LoadBox("AM4");
        }
        public void LoadBox(string Path)
        {
            // Each box needs four assets under Marketing/: the art itself, plus the same name with
            // SS1, SS2 and SS3 appended. If any of them fails to load, content.Load throws and the
            // manager is never built.
            Boxes.Add(new BoxArtObject(content.Load<Texture2D>(filePath + Path),
                                        content.Load<Texture2D>(filePath + Path + "SS1"),
                                        content.Load<Texture2D>(filePath + Path + "SS2"),
                                        content.Load<Texture2D>(filePath + Path + "SS3")));
        }
        public void SetBoxes()
        {
            Color CurColor = Color.White;
            Vector2 DstPos = Vector2.Zero;
            // Boxes after the selection go above the anchor and shift left. With selectedIndex 5
            // and i = 7: Y = 224 - 2*60 = 104, X = 111 - 2*20 = 71, alpha = 255 - 2*30 = 195. All
            // unselected boxes aim for scale 0.66.
            for (int i = Boxes.Count - 1; i > selectedIndex; i--)
            {
                DstPos.Y = CenterPos.Y - (i - selectedIndex) * BoxOffset;
                DstPos.X = CenterPos.X - (i - selectedIndex) * BoxXOffset;
                // With eleven boxes the farthest is ten steps away: 255 - 300 is negative, so the
                // fade stops at 0.
                CurColor.A = (byte)System.Math.Max(0, CenterAlpha - (i - selectedIndex) * AlphaOffset);
                Boxes[i].SetDesired(DstPos, CurColor, .66f);
            }
            // Boxes before the selection mirror this below the anchor. For i = 3 with
            // selectedIndex 5: Y = 224 + 120 = 344, X = 71.
            for (int i = 0; i < selectedIndex; i++)
            {
                DstPos.Y = CenterPos.Y + (selectedIndex - i) * (BoxOffset);
                DstPos.X = CenterPos.X - (selectedIndex - i)* (BoxXOffset);
                CurColor.A = (byte)System.Math.Max(0, CenterAlpha - (selectedIndex - i) * AlphaOffset);
                Boxes[i].SetDesired(DstPos, CurColor, .66f);
            }
            // The selected box sits at the anchor's height but 20 pixels to its right, untinted,
            // at full scale.
            DstPos.Y = (int)CenterPos.Y;
            DstPos.X = (int)CenterPos.X + (BoxXOffset);
            Boxes[selectedIndex].SetDesired(DstPos, Color.White, SelectedScale);
            // The easing and screenshot timers advance only here, once per SetBoxes call, so
            // calling SetBoxes every frame is what drives the animation.
            for (int i = 0; i < Boxes.Count; i++)
            {
                Boxes[i].Update();
            }
            
        }
        public void Draw(SpriteBatch sprite)
        {
            // Both loops run from the farthest box toward the selection, so nearer boxes are
            // painted after farther ones, and the selected box with its screenshot comes last.
            for (int i = Boxes.Count - 1; i > selectedIndex; i--)
            {
                Boxes[i].Draw(sprite);
            }
            for (int i = 0; i < selectedIndex; i++)
            {
                Boxes[i].Draw(sprite);
            }
            Boxes[selectedIndex].DrawSelected(sprite);
            
        }

        /// <summary>
        /// Only the selected box's screenshot changes; the others keep their own index and timer.
        /// </summary>
        public void PreviousScreenShot()
        {
            Boxes[selectedIndex].PreviousScreenShot();
        }
        public void NextScreenShot()
        {
            Boxes[selectedIndex].NextScreenShot();
        }

        /// <summary>
        /// Does nothing at the last index. Setting screenShotIndex to 2 before NextScreenShot wraps
        /// it to 0 and resets the fade and timer, so a newly selected box always starts from its
        /// first screenshot, faded out.
        /// </summary>
        public void NextBox()
        {
            if (selectedIndex < Boxes.Count -1)
            {
                selectedIndex++;
                Boxes[selectedIndex].screenShotIndex = 2;
                Boxes[selectedIndex].NextScreenShot();
            }
        }
        /// <summary>
        /// The lower-bound twin of NextBox, with the same screenshot restart.
        /// </summary>
        public void PreviousBox()
        {
            if (selectedIndex > 0)
            {
                selectedIndex--;
                Boxes[selectedIndex].screenShotIndex = 2;
                Boxes[selectedIndex].NextScreenShot();
            }
        }
   }

    /// <summary>
    /// Position starts at zero and Scale at 0, so on the first updates each box grows out from the
    /// top-left corner toward its target.
    /// </summary>
    public class BoxArtObject
    {
        public Rectangle DestRec;
        public Vector2 Position;
        public Color color;
        public float Scale;
        public float DesiredScale;
        public Texture2D texture;
        public int screenShotIndex = 0;
        public int ChangeScreenCount = 0;
        public byte ScreenAlpha = 0;
        /// <summary>
        /// Fraction of the remaining gap closed on each Update call, so motion slows as a box nears
        /// its target.
        /// </summary>
        float lerpSpeed = .1f;
        /// <summary>
        /// Fixed screen position for the screenshot, independent of where the box is.
        /// </summary>
        public Vector2 ScreenShotPos = new Vector2(352, 200);
        public List<Texture2D> screenShots;
        public Vector2 DesiredPosition;
        public Color DesiredColor;
        public BoxArtObject(Texture2D Texture,Texture2D Screen1,Texture2D Screen2,Texture2D Screen3)
        {
            texture = Texture;
            screenShots = new List<Texture2D>();
            screenShots.Add(Screen1);
            screenShots.Add(Screen2);
            screenShots.Add(Screen3);
            screenShotIndex = 0;
            color = Color.White;
            DestRec = new Rectangle(0, 0, 0, 0);
        }
        public void SetDesired(Vector2 Pos,Color color,float Scale)
        {
            DesiredPosition = Pos;
            DesiredColor = color;
            DesiredScale = Scale;
        }

        public void Update()
        {
            Position = Vector2.Lerp(Position, DesiredPosition, lerpSpeed);
            color = Color.Lerp(color, DesiredColor, lerpSpeed);
            Scale = MathHelper.Lerp(Scale, DesiredScale, lerpSpeed);
            // The base size is 225x271. At scale 0.66 the cast gives 148x178.
            DestRec = new Rectangle((int)Position.X, (int)Position.Y, (int)(225 * Scale), (int)(271 * Scale));
            // Fades in by 5 per update. Because 255 is a multiple of 5, the value reaches exactly
            // 255 after 51 updates and the byte never wraps.
            if (ScreenAlpha < 255)
            {
                ScreenAlpha += 5;
            }
            // Without input, the counter exceeds 160 on the 161st update and the box moves to its
            // next screenshot.
            ChangeScreenCount++;
            if (ChangeScreenCount > 160)
            {
                ChangeScreenCount = 0;
                NextScreenShot();
            }
        }
        /// <summary>
        /// Wraps from the last screenshot back to 0. Clearing the alpha and counter restarts the
        /// fade-in and the auto-advance timer.
        /// </summary>
        public void NextScreenShot()
        {
            if (screenShotIndex < screenShots.Count - 1)
            {
                screenShotIndex++;
               
            }
            else
            {
                screenShotIndex = 0;
            }
            ScreenAlpha = 0;
            ChangeScreenCount = 0;
        }

        /// <summary>
        /// Wraps from 0 to the last screenshot, with the same fade and timer reset.
        /// </summary>
        public void PreviousScreenShot()
        {
            if (screenShotIndex > 0)
            {
                screenShotIndex--;
            }
            else
            {
                screenShotIndex = screenShots.Count-1;
            }
            ScreenAlpha = 0;
            ChangeScreenCount = 0;
        }
        public void Draw(SpriteBatch sprite)
        {
            sprite.Draw(texture, DestRec, color);
        }
        public void DrawSelected(SpriteBatch sprite)
        {
            Draw(sprite);
            // The screenshot is drawn white with ScreenAlpha as its alpha, so it fades in over the
            // box art.
            sprite.Draw(screenShots[screenShotIndex], ScreenShotPos, new Color(Color.White,ScreenAlpha));
        }

    }

    public class VelleVexScreen : GameScreen
    {
        Texture2D Background;
        BoxArtManager BoxManager;
        /// <summary>
        /// BoxManager exists only after this runs, so LoadContent must come before Update or Draw.
        /// </summary>
        public override void LoadContent(ContentManager Content)
        {
            Background = Content.Load<Texture2D>("Marketing/GoResidualSales");
            BoxManager = new BoxArtManager(Content);
        }
        public override void Update(GameTime gameTime)
        {
            // Targets are set before input is read, so a selection change made this frame is
            // reflected in the targets on the next Update.
            BoxManager.SetBoxes();
            // Up selects the next index, which brings the box above the anchor into the center.
            if (AvatarHighFive.Game1.CheckInput(Buttons.LeftThumbstickUp) || AvatarHighFive.Game1.CheckInput(Buttons.RightThumbstickUp) || AvatarHighFive.Game1.CheckInput(Buttons.DPadUp))
            {
                BoxManager.NextBox();
            }
            if (AvatarHighFive.Game1.CheckInput(Buttons.LeftThumbstickDown) || AvatarHighFive.Game1.CheckInput(Buttons.RightThumbstickDown) || AvatarHighFive.Game1.CheckInput(Buttons.DPadDown))
            {
                BoxManager.PreviousBox();
            }
            // Left and right step back and forth through the selected box's screenshots.
            if (AvatarHighFive.Game1.CheckInput(Buttons.LeftThumbstickLeft) || AvatarHighFive.Game1.CheckInput(Buttons.RightThumbstickLeft) || AvatarHighFive.Game1.CheckInput(Buttons.DPadLeft))
            {
                BoxManager.PreviousScreenShot();
            }
            if (AvatarHighFive.Game1.CheckInput(Buttons.LeftThumbstickRight) || AvatarHighFive.Game1.CheckInput(Buttons.RightThumbstickRight) || AvatarHighFive.Game1.CheckInput(Buttons.DPadRight))
            {
                BoxManager.NextScreenShot();
            }
        }
        public override void Draw(GameTime gameTime, ref SpriteBatch Sprite)
        {
            // With additive blending the background and boxes add their colours wherever they
            // overlap.
            Sprite.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            Sprite.Draw(Background, Vector2.Zero, Color.White);
            BoxManager.Draw(Sprite);
            Sprite.End();
        }
    }
}
