using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MonkeyPartSplatter
{
    /// <summary>
    /// Throws body parts out from a point. Each piece slides and spins until it comes to rest and
    /// leaves a blood splat under it; once all have stopped the explosion is Done, and the owner
    /// bakes it into its background and sets Drawn.
    /// </summary>
    public class BodyPartExplosion
    {
        /// <summary>
        /// Share of its speed and spin a piece keeps from one update to the next.
        /// </summary>
        const float Friction = 0.92f;
        /// <summary>
        /// A piece slower than this, in pixels per update, comes to rest.
        /// </summary>
        const float RestSpeed = 0.5f;
        const float MinThrowSpeed = 2.0f;
        const float MaxThrowSpeed = 12.0f;
        const float MaxSpin = 0.4f;

        static readonly Random random = new Random();

        public bool Done = false;
        public bool Drawn = false;

        Texture2D PartTexture;
        Texture2D BloodTexture;
        int PartColumns;
        int PartRows;
        int BloodColumns;
        int BloodRows;
        int PieceCount;
        float Scale = 1.0f;
        List<Piece> Pieces = new List<Piece>();

        private class Piece
        {
            public Vector2 Position;
            public Vector2 Speed;
            public float Rotation;
            public float Spin;
            public Rectangle Frame;
            // The splat it leaves once it rests; null while it still moves.
            public Rectangle? Blood;
        }

        /// <summary>
        /// The two sheets are grids of equal frames, columns by rows; pieceCount pieces are thrown
        /// by each activation.
        /// </summary>
        public void Load(ref Texture2D parts, ref Texture2D blood, int partColumns, int partRows, int bloodColumns, int bloodRows, int pieceCount)
        {
            PartTexture = parts;
            BloodTexture = blood;
            PartColumns = partColumns;
            PartRows = partRows;
            BloodColumns = bloodColumns;
            BloodRows = bloodRows;
            PieceCount = pieceCount;
        }

        /// <summary>
        /// Every piece starts at the position with a random part frame, direction, speed and spin;
        /// frames are drawn at their size times scale.
        /// </summary>
        public void Activate(Vector2 position, float scale)
        {
            Done = false;
            Drawn = false;
            Scale = scale;
            Pieces.Clear();
            for (int i = 0; i < PieceCount; i++)
            {
                double angle = random.NextDouble() * 2 * Math.PI;
                float speed = MathHelper.Lerp(MinThrowSpeed, MaxThrowSpeed, (float)random.NextDouble());
                Piece piece = new Piece();
                piece.Position = position;
                piece.Speed = new Vector2((float)Math.Cos(angle) * speed, (float)Math.Sin(angle) * speed);
                piece.Spin = MathHelper.Lerp(-MaxSpin, MaxSpin, (float)random.NextDouble());
                piece.Frame = RandomFrame(PartTexture, PartColumns, PartRows);
                Pieces.Add(piece);
            }
        }

        /// <summary>
        /// Once a frame: moves and slows the pieces still flying; Done when none is left moving.
        /// Does nothing while Done.
        /// </summary>
        public void Update()
        {
            if (Done)
            {
                return;
            }
            bool moving = false;
            foreach (Piece piece in Pieces)
            {
                if (piece.Blood.HasValue)
                {
                    continue;
                }
                piece.Position += piece.Speed;
                piece.Rotation += piece.Spin;
                piece.Speed = piece.Speed * Friction;
                piece.Spin *= Friction;
                if (Math.Sqrt(piece.Speed.X * piece.Speed.X + piece.Speed.Y * piece.Speed.Y) < RestSpeed)
                {
                    piece.Blood = RandomFrame(BloodTexture, BloodColumns, BloodRows);
                }
                else
                {
                    moving = true;
                }
            }
            Done = !moving;
        }

        /// <summary>
        /// Draws the splats, then the pieces over them, inside the caller's begun batch.
        /// </summary>
        public void Draw(ref SpriteBatch sprite)
        {
            foreach (Piece piece in Pieces)
            {
                if (piece.Blood.HasValue)
                {
                    Rectangle blood = piece.Blood.Value;
                    int width = (int)(blood.Width * Scale);
                    int height = (int)(blood.Height * Scale);
                    sprite.Draw(BloodTexture, new Rectangle((int)piece.Position.X - width / 2, (int)piece.Position.Y - height / 2, width, height), blood, Color.White);
                }
            }
            foreach (Piece piece in Pieces)
            {
                // The rectangle's corner is where the frame's centre lands, the point it spins about.
                Rectangle destination = new Rectangle((int)piece.Position.X, (int)piece.Position.Y, (int)(piece.Frame.Width * Scale), (int)(piece.Frame.Height * Scale));
                Vector2 origin = new Vector2(piece.Frame.Width / 2, piece.Frame.Height / 2);
                sprite.Draw(PartTexture, destination, piece.Frame, Color.White, piece.Rotation, origin, SpriteEffects.None, 0f);
            }
        }

        private static Rectangle RandomFrame(Texture2D sheet, int columns, int rows)
        {
            int frameWidth = sheet.Width / columns;
            int frameHeight = sheet.Height / rows;
            int frame = random.Next(columns * rows);
            return new Rectangle((frame % columns) * frameWidth, (frame / columns) * frameHeight, frameWidth, frameHeight);
        }
    }
}
