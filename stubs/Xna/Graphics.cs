// Stand-in for XNA 3.1, Microsoft.Xna.Framework.Graphics: a graphics device with no pixels. What
// the game sets and draws goes to the frame's trace line: >screen or >rtK for a render target, a
// sprite as Name@x,y or Name@x,y,w,h with [sx,sy,sw,sh] and #rrggbbaa, t1=Name for a texture slot,
// fx:Effect/Pass before the first sprite drawn with a pass.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SurfaceFormat
    {
        Color
    }

    public enum MultiSampleType
    {
        None
    }

    [Flags]
    public enum ClearOptions
    {
        Target = 1,
        DepthBuffer = 2
    }

    public enum SpriteBlendMode
    {
        None,
        AlphaBlend,
        Additive
    }

    public enum SpriteSortMode
    {
        Deferred,
        Immediate
    }

    public enum SaveStateMode
    {
        SaveState
    }

    public enum SpriteEffects
    {
        None
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; internal set; }
        public int BackBufferHeight { get; internal set; }
        public int MultiSampleQuality { get; internal set; }
    }

    public class DisplayMode
    {
        public SurfaceFormat Format => SurfaceFormat.Color;
    }

    public class DepthStencilBuffer
    {
        public MultiSampleType MultiSampleType => MultiSampleType.None;
    }

    public struct Viewport
    {
        internal int Width;
        internal int Height;

        public float AspectRatio => (float)Width / Height;
    }

    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }
    }

    public class TextureCollection
    {
        public Texture2D this[int index]
        {
            set => Trace.Add("t" + index + "=" + value.Name);
        }
    }

    public class GraphicsDevice
    {
        internal int renderTargetCount;

        internal GraphicsDevice(int backBufferWidth, int backBufferHeight)
        {
            PresentationParameters = new PresentationParameters { BackBufferWidth = backBufferWidth, BackBufferHeight = backBufferHeight };
            Viewport = new Viewport { Width = backBufferWidth, Height = backBufferHeight };
        }

        public PresentationParameters PresentationParameters { get; }
        public DisplayMode DisplayMode { get; } = new DisplayMode();
        public DepthStencilBuffer DepthStencilBuffer { get; } = new DepthStencilBuffer();
        public Viewport Viewport { get; }
        public TextureCollection Textures { get; } = new TextureCollection();
        public RenderState RenderState { get; } = new RenderState();

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            Trace.Add(renderTarget == null ? ">screen" : ">" + renderTarget.Name);
        }

        // There are no pixels to clear.
        public void Clear(Color color)
        {
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }
    }

    public class Texture2D
    {
        internal Texture2D(string name, int width, int height)
        {
            Name = name;
            Width = width;
            Height = height;
        }

        internal string Name { get; }
        public int Width { get; }
        public int Height { get; }
    }

    /// <summary>Named rt1, rt2, … in the order the device's targets are created; so is its texture.</summary>
    public class RenderTarget2D
    {
        readonly Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
        {
            Name = "rt" + ++graphicsDevice.renderTargetCount;
            texture = new Texture2D(Name, width, height);
        }

        internal string Name { get; }

        public Texture2D GetTexture() => texture;
    }

    /// <summary>
    /// Like XNA's, the batch applies its own states and shader when it draws: at Begin in Immediate
    /// mode, where each sprite is drawn in its Draw call, and at End in Deferred mode, which holds
    /// the sprites until then. A pass begun after those states are applied draws the sprites.
    /// </summary>
    public class SpriteBatch
    {
        readonly List<string> deferred = new List<string>();
        bool begun;
        SpriteSortMode sortMode;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
        }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            if (begun)
            {
                throw new InvalidOperationException("Begin cannot be called again until End has been successfully called.");
            }
            begun = true;
            this.sortMode = sortMode;
            if (sortMode == SpriteSortMode.Immediate)
            {
                EffectPass.Applied = null;
            }
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            Add(texture, Number(position.X) + "," + Number(position.Y), null, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            Draw(texture, destinationRectangle, null, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            Add(texture, Text(destinationRectangle), sourceRectangle, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            Draw(texture, destinationRectangle, sourceRectangle, color);
        }

        public void End()
        {
            begun = false;
            if (sortMode == SpriteSortMode.Deferred)
            {
                EffectPass.Applied = null;
                deferred.ForEach(DrawNow);
                deferred.Clear();
            }
        }

        void Add(Texture2D texture, string destination, Rectangle? source, Color color)
        {
            if (!begun)
            {
                throw new InvalidOperationException("Begin must be called successfully before a Draw can be called.");
            }
            string sourceText = source.HasValue ? "[" + Text(source.Value) + "]" : "";
            string sprite = texture.Name + "@" + destination + sourceText + color.Trace;
            if (sortMode == SpriteSortMode.Immediate)
            {
                DrawNow(sprite);
            }
            else
            {
                deferred.Add(sprite);
            }
        }

        static void DrawNow(string sprite)
        {
            EffectPass.Applied?.DrawWith();
            Trace.Add(sprite);
        }

        static string Text(Rectangle r) => r.X + "," + r.Y + "," + r.Width + "," + r.Height;

        static string Number(float value)
        {
            string text = value.ToString("0.##", CultureInfo.InvariantCulture);
            return text == "-0" ? "0" : text;
        }
    }

    public class Model
    {
    }

    /// <summary>
    /// An effect read from the game's own HLSL: Parameters holds the names declared at the top level
    /// of the file, CurrentTechnique the first technique with its passes.
    /// </summary>
    public class Effect
    {
        internal Effect(string name, string source)
        {
            source = Regex.Replace(source, "//.*", "");
            Parameters = new EffectParameterCollection(Regex.Matches(source, @"(?m)^(?:float\w*|sampler\w*|texture\w*)\s+(\w+)\s*[:;=]").Select(m => m.Groups[1].Value));
            string technique = Regex.Split(source, @"\btechnique\b").ElementAtOrDefault(1) ?? "";
            CurrentTechnique = new EffectTechnique(Regex.Matches(technique, @"\bpass\s+(\w+)").Select(m => new EffectPass(name + "/" + m.Groups[1].Value)).ToList());
        }

        public EffectParameterCollection Parameters { get; }
        public EffectTechnique CurrentTechnique { get; }

        // Passes do the drawing; the effect itself holds no device state here.
        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public class EffectParameterCollection
    {
        readonly Dictionary<string, EffectParameter> parameters;

        internal EffectParameterCollection(IEnumerable<string> names)
        {
            parameters = names.Distinct().ToDictionary(name => name, name => new EffectParameter());
        }

        /// <summary>A name the effect does not declare gives null, as in XNA.</summary>
        public EffectParameter this[string name] => parameters.GetValueOrDefault(name);
    }

    /// <summary>No shader runs here, so a value set has nothing to reach.</summary>
    public class EffectParameter
    {
        public void SetValue(Matrix value)
        {
        }

        public void SetValue(Vector4 value)
        {
        }
    }

    public class EffectTechnique
    {
        internal EffectTechnique(IList<EffectPass> passes)
        {
            Passes = new ReadOnlyCollection<EffectPass>(passes);
        }

        public ReadOnlyCollection<EffectPass> Passes { get; }
    }

    public class EffectPass
    {
        /// <summary>The pass the device draws with until a sprite batch applies its own shader.</summary>
        internal static EffectPass Applied;

        readonly string name;
        bool drawnWith;

        internal EffectPass(string name)
        {
            this.name = name;
        }

        public void Begin()
        {
            Applied = this;
            drawnWith = false;
        }

        internal void DrawWith()
        {
            if (!drawnWith)
            {
                Trace.Add("fx:" + name);
            }
            drawnWith = true;
        }

        public void End()
        {
        }
    }
}
