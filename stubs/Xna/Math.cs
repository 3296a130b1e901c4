// Stand-in for XNA 3.1, Microsoft.Xna.Framework: the math types and values the game calls. Matrix
// math is handed on to System.Numerics, which keeps XNA's row-vector, right-handed conventions.
using System;
using Num = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Zero => new Vector2(0, 0);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator *(Vector2 v, float scale) => new Vector2(v.X * scale, v.Y * scale);
        public static Vector2 operator /(Vector2 v, float divider) => new Vector2(v.X / divider, v.Y / divider);

        public static Vector2 Lerp(Vector2 a, Vector2 b, float amount) =>
            new Vector2(MathHelper.Lerp(a.X, b.X, amount), MathHelper.Lerp(a.Y, b.Y, amount));

        public static Vector2 Clamp(Vector2 v, Vector2 min, Vector2 max) =>
            new Vector2(Math.Clamp(v.X, min.X, max.X), Math.Clamp(v.Y, min.Y, max.Y));
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero => new Vector3(0, 0, 0);
        public static Vector3 Up => new Vector3(0, 1, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float amount) =>
            new Vector3(MathHelper.Lerp(a.X, b.X, amount), MathHelper.Lerp(a.Y, b.Y, amount), MathHelper.Lerp(a.Z, b.Z, amount));

        public static Vector3 Transform(Vector3 position, Matrix matrix) => From(Num.Vector3.Transform(position.ToNumerics(), matrix.Value));

        internal Num.Vector3 ToNumerics() => new Num.Vector3(X, Y, Z);

        internal static Vector3 From(Num.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
    }

    public struct Vector4
    {
        /// <summary>
        /// These components are internal here, while XNA's Vector4 exposes X, Y, Z and W as public
        /// fields.
        /// </summary>
        internal float X;
        internal float Y;
        internal float Z;
        internal float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }

    public struct Matrix
    {
        /// <summary>
        /// XNA's Matrix exposes its sixteen entries as public fields M11 to M44; this stub keeps
        /// them only inside a System.Numerics matrix and gives no public access to them.
        /// </summary>
        internal Num.Matrix4x4 Value;

        internal Matrix(Num.Matrix4x4 value)
        {
            Value = value;
        }

        public static Matrix Identity => new Matrix(Num.Matrix4x4.Identity);

        public Vector3 Translation => Vector3.From(Value.Translation);

        public static Matrix operator *(Matrix a, Matrix b) => new Matrix(a.Value * b.Value);

        public static Matrix CreateRotationX(float radians) => new Matrix(Num.Matrix4x4.CreateRotationX(radians));
        public static Matrix CreateRotationY(float radians) => new Matrix(Num.Matrix4x4.CreateRotationY(radians));
        public static Matrix CreateRotationZ(float radians) => new Matrix(Num.Matrix4x4.CreateRotationZ(radians));
        public static Matrix CreateScale(float scale) => new Matrix(Num.Matrix4x4.CreateScale(scale));
        public static Matrix CreateTranslation(float x, float y, float z) => new Matrix(Num.Matrix4x4.CreateTranslation(x, y, z));
        public static Matrix CreateTranslation(Vector3 position) => new Matrix(Num.Matrix4x4.CreateTranslation(position.ToNumerics()));

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUp) =>
            new Matrix(Num.Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUp.ToNumerics()));

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance) =>
            new Matrix(Num.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
    }

    public static class MathHelper
    {
        public const float Pi = MathF.PI;
        public const float PiOver2 = MathF.PI / 2;

        public static float Lerp(float value1, float value2, float amount) => value1 + (value2 - value1) * amount;

        public static float ToRadians(float degrees) => degrees * Pi / 180;

        /// <summary>Reduces an angle to the range (-Pi, Pi].</summary>
        public static float WrapAngle(float angle)
        {
            float wrapped = (float)Math.IEEERemainder(angle, 2 * Math.PI);
            return wrapped <= -Pi ? wrapped + 2 * Pi : wrapped;
        }
    }

    /// <summary>
    /// XNA's Rectangle also offers its edges, Contains and Intersects; this stub has only the four
    /// fields and Empty.
    /// </summary>
    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public static Rectangle Empty => new Rectangle();
    }

    public struct Color
    {
        /// <summary>
        /// R, G and B are internal fields here, while XNA's Color makes them public properties and
        /// has public constructors from byte or float components, which this stub lacks.
        /// </summary>
        internal byte R;
        internal byte G;
        internal byte B;
        public byte A;

        Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(Color rgb, byte a) : this(rgb.R, rgb.G, rgb.B, a)
        {
        }

        public static Color White => new Color(255, 255, 255, 255);
        public static Color Red => new Color(255, 0, 0, 255);
        public static Color Blue => new Color(0, 0, 255, 255);
        public static Color CornflowerBlue => new Color(100, 149, 237, 255);
        public static Color TransparentWhite => new Color(255, 255, 255, 0);

        public static Color Lerp(Color value1, Color value2, float amount) =>
            new Color(Lerp(value1.R, value2.R, amount), Lerp(value1.G, value2.G, amount), Lerp(value1.B, value2.B, amount), Lerp(value1.A, value2.A, amount));

        static byte Lerp(byte a, byte b, float amount) => (byte)MathF.Round(MathHelper.Lerp(a, b, amount));

        /// <summary>The trace's tint, #rrggbbaa, or nothing for opaque white.</summary>
        internal string Trace => R == 255 && G == 255 && B == 255 && A == 255 ? "" : $"#{R:x2}{G:x2}{B:x2}{A:x2}";
    }

    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    public class GameTime
    {
        public TimeSpan ElapsedGameTime { get; internal set; }
        public TimeSpan TotalGameTime { get; internal set; }
    }
}
