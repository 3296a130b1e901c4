/*
 * Plays a sprite-sheet animation by stepping a source rectangle across a grid of frames. A
 * constructor records the grid and derives the frame size from the sheet. An Activate overload
 * rewinds to the first frame and may set the destination. Update is then called every frame, and
 * the caller draws Sprite using sourceRect and destinationRect. Frames advance left to right and
 * then row by row once the millisecond timer exceeds interval. After the last row the animation
 * wraps if loop is set, or otherwise stops with done set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WelleLix
{
    class MovieInstance
    {

        #region variables...
        /// <summary>
        /// Milliseconds gathered since the last frame change.
        /// </summary>
        float timer;
        public Rectangle sourceRect;	// for each frame
        public Rectangle destinationRect;	// where the film goes on the screen
        public Texture2D Sprite;  // Sprite sheet....

        // where in the film we are:
        int currentFrameW = 0;
        int currentFrameH = 0;

        int frameCountH = 10; // rows
        int frameCountW = 6; // columns
        /// <summary>
        /// About 33.3 ms per frame.
        /// </summary>
        public float interval = 1000.0f / 30.0f;
        /// <summary>
        /// Both constructors overwrite these with the sheet size divided by the grid counts.
        /// </summary>
        public int spriteHeight = 300;
        public int spriteWidth = 450;
        /// <summary>
        /// While set, UpdateFilm stops advancing frames but still rebuilds sourceRect.
        /// </summary>
        public bool done = false;
        public bool loop = false;

        //For the Eyecandy
        public Vector3 Offset = Vector3.Zero;
        public int currentFrameCount = 0;
        public float Scale = 1;

        public float ScaleAmount = 15;
        #endregion

        #region initialization
        /// <summary>
        /// Frame size comes from integer division: a 2700x3000 sheet with 6 columns and 10 rows
        /// gives 450x300 frames. Any leftover pixels are dropped, and a zero count throws. Passing
        /// Done as true keeps the movie idle until Activate.
        /// </summary>
        public MovieInstance(int frameW, int frameH, Rectangle Destination, ref Texture2D SpriteSheet, bool Done)
        {
            frameCountH = frameH;
            frameCountW = frameW;

            destinationRect = Destination;
            spriteHeight = SpriteSheet.Height / frameCountH;
            spriteWidth = SpriteSheet.Width / frameCountW;
            currentFrameCount = 0;
            Sprite = SpriteSheet;
            done = Done;
        }
        public MovieInstance(int frameW, int frameH, ref Texture2D SpriteSheet, bool Done)
        {
            frameCountH = frameH;
            frameCountW = frameW;
           
            // Default destination is a 100x100 square at the origin.
            destinationRect = new Rectangle(0, 0, 100, 100);
            spriteHeight = SpriteSheet.Height / frameCountH;
            spriteWidth = SpriteSheet.Width / frameCountW;

            Sprite = SpriteSheet;
            done = Done;
        }
        #endregion

        /// <summary>
        /// Rewinds only; the destination and loop stay unchanged.
        /// </summary>
        public void Activate()
        {
            timer = 0.0f;
            currentFrameH = 0;
            currentFrameW = 0;
            done = false;
            currentFrameCount = 0;

        }
        public void Activate(Vector2 pos, int RockType)
        {
            timer = 0.0f;
            currentFrameH = 0;
            currentFrameW = 0;

            // Types 1, 2 and 3 give squares of 100, 200 and 400 pixels centered on pos. Any other
            // value keeps the previous destination.
            switch (RockType)
            {
                case 1:
                    destinationRect = new Rectangle((int)pos.X - 50, (int)pos.Y - 50, 100, 100);
                    break;
                case 2:
                    destinationRect = new Rectangle((int)pos.X - 100, (int)pos.Y - 100, 200, 200);
                    break;
                case 3:
                    destinationRect = new Rectangle((int)pos.X - 200, (int)pos.Y - 200, 400, 400);
                    break;
                default:
                    break;
            }
            
            done = false;
            loop = false;
            currentFrameCount = 0;
        }
        /// <summary>
        /// Rewinds, clears loop and replaces the destination.
        /// </summary>
        public void Activate(Rectangle Destination)
        {
            currentFrameCount = 0;
            timer = 0.0f;
            currentFrameH = 0;
            currentFrameW = 0;
            done = false;
            loop = false;
            destinationRect = Destination;
        }

        /// <summary>
        /// used to update a movieInstance that is following a shape along the z-plane.....(eye candy)
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="Pos"></param>
        public void Update(GameTime gameTime, Vector3 Pos)
        {
            // Closer depth means a bigger image: Z = 0.9 with ScaleAmount 15 gives 1.5. Z at or
            // above 1 gives size 0, and negative Z gives more than 15.
            if (Pos.Z < 1.0f)
            {
                Scale = (1.0f - Pos.Z) * ScaleAmount;
            }
            else
            {
                Scale = 0;
            }
            // Centers the frame on X and Y. With a 450x300 frame at scale 1.5 this gives 675x450,
            // and the left edge at X - 337.5 is truncated by the cast.
            destinationRect = new Rectangle((int)(Pos.X - ((spriteWidth / 2) * Scale)), (int)(Pos.Y - ((spriteHeight / 2) * Scale)), (int)(spriteWidth * Scale), (int)(spriteHeight * Scale));

            UpdateFilm(gameTime);
        }

        public void Update(GameTime gameTime)
        {
            UpdateFilm(gameTime);
        }

        private void UpdateFilm(GameTime gameTime)
        {
            if (!done)
            {
                float deltaTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                timer = timer + deltaTime;

                // The timer is reset rather than reduced by interval, so at most one frame
                // advances per call and leftover time is dropped. With steady 10 ms updates, the
                // fourth call advances.
                if (timer > interval)
                {

                    // Counts frames advanced since the last activation; a loop wrap does not reset
                    // it.
                    currentFrameCount++;
                    currentFrameW++;

                    if (currentFrameW > frameCountW - 1)
                    {
                        currentFrameW = 0;
                        currentFrameH++;

                        // After the last frame of the last row the position wraps to frame (0,0).
                        // A non-looping movie therefore finishes showing its first frame.
                        if (currentFrameH > frameCountH - 1)
                        {
                            currentFrameH = 0;
                            if (!loop)
                            {
                                done = true;
                            }
                        }
                    }
                    timer = 0.0f;
                }

            }
            sourceRect = new Rectangle(currentFrameW * (spriteWidth), currentFrameH * (spriteHeight), (spriteWidth), (spriteHeight));

        }

        private void ClearInstance()
        {
            Offset = Vector3.Zero;
            destinationRect = Rectangle.Empty;
        }

    }
}
