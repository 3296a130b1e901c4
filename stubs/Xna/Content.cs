// Stand-in for XNA 3.1, Microsoft.Xna.Framework.Content: loads the game's assets from RootDirectory
// beside the program. Textures are PNGs (only their size is read), sounds WAVs, effects the game's
// own HLSL, and every other type an .xnb file read by the ContentTypeReader its assembly holds.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        internal ContentLoadException(string message) : base(message)
        {
        }
    }

    public class ContentManager
    {
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        internal ContentManager()
        {
        }

        public string RootDirectory { get; set; } = "";

        /// <summary>The same name gives the same object again.</summary>
        public T Load<T>(string assetName)
        {
            if (!loaded.TryGetValue(assetName, out object asset))
            {
                asset = Read<T>(assetName, Path.Combine(AppContext.BaseDirectory, RootDirectory, assetName));
                loaded[assetName] = asset;
            }
            return (T)asset;
        }

        internal void Unload()
        {
            // Only the cache is emptied here, so the next Load reads the file again; XNA's Unload
            // also disposes the loaded assets.
            loaded.Clear();
        }

        static object Read<T>(string assetName, string path)
        {
            if (typeof(T) == typeof(Texture2D))
            {
                // The PNG header holds the width and height, big-endian, at bytes 16 and 20.
                byte[] png = File.ReadAllBytes(Existing(path + ".png"));
                return new Texture2D(assetName, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
            }
            if (typeof(T) == typeof(SoundEffect))
            {
                Existing(path + ".wav");
                return new SoundEffect(assetName);
            }
            if (typeof(T) == typeof(Effect))
            {
                return new Effect(assetName, File.ReadAllText(Existing(path + ".fx")));
            }
            // Unlike XNA, which reads the type readers named in an .xnb file's header, this stub
            // reads no header: it takes the first non-abstract ContentTypeReader<T> in T's own
            // assembly and starts reading the clip data at the file's first byte.
            Type readerType = typeof(T).Assembly.GetTypes().FirstOrDefault(type => !type.IsAbstract && typeof(ContentTypeReader<T>).IsAssignableFrom(type));
            if (readerType == null)
            {
                throw new ContentLoadException("No ContentTypeReader for " + typeof(T).Name + " in its assembly.");
            }
            using (ContentReader input = new ContentReader(File.OpenRead(Existing(path + ".xnb"))))
            {
                return ((ContentTypeReader<T>)Activator.CreateInstance(readerType)).Read(input, default);
            }
        }

        static string Existing(string file)
        {
            if (!File.Exists(file))
            {
                throw new ContentLoadException("File not found: " + file);
            }
            return file;
        }
    }

    public abstract class ContentTypeReader<T>
    {
        protected internal abstract T Read(ContentReader input, T existingInstance);
    }

    public class ContentReader : BinaryReader
    {
        internal ContentReader(Stream input) : base(input)
        {
        }

        /// <summary>Sixteen floats, row by row.</summary>
        public Matrix ReadMatrix()
        {
            System.Numerics.Matrix4x4 m = new System.Numerics.Matrix4x4(
                ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle(),
                ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle(),
                ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle(),
                ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
            return new Matrix(m);
        }
    }
}
