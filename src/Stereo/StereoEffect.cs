/*
 * Draws a scene texture and an avatar texture either flat or as a red/blue anaglyph. Initialize
 * must run first to create two back-buffer-sized render targets, and LoadContent must run to load
 * the combine effect. In stereo mode each eye is drawn into its own target. The scene is shifted
 * by Factor and the avatar by AvatarFactor, in opposite directions for the two eyes, tinted red or
 * blue. The back buffer is then selected, and the combine effect draws the blue target with the
 * red one bound as texture 1. Otherwise both textures are drawn unshifted over the current target.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Stereo;

namespace Stereo
{
    public class StereoEffect
    {

        private enum eye
        {
            red, blue
        }

        /// <summary>
        /// One target per eye: 1 for red, 2 for blue.
        /// </summary>
        RenderTarget2D renderTarget1;
        RenderTarget2D renderTarget2;
        GraphicsDevice device;

        Effect stereo;
        Effect combine;
        // Master controls for the stereo effect
        private float Factor = 4.487057f;
        /// <summary>
        /// Opposite in sign and larger than Factor, so between the two eyes the avatar shifts the
        /// other way and farther than the scene.
        /// </summary>
        private float AvatarFactor = -21.615768f;

        
        /// <summary>
        /// Only stores the device. The render targets and effects stay null until Initialize and
        /// LoadContent run.
        /// </summary>
        public StereoEffect(GraphicsDevice device)
        {
            this.device = device;
        }

        public void Initialize(GraphicsDevice device)
        {
            PresentationParameters pp = device.PresentationParameters;
            // Each target has one level, the display format, and the depth buffer's multisample
            // type, matching the back buffer's size.
            renderTarget1 = new RenderTarget2D(device, pp.BackBufferWidth, pp.BackBufferHeight, 1, device.DisplayMode.Format, device.DepthStencilBuffer.MultiSampleType, pp.MultiSampleQuality);
            renderTarget2 = new RenderTarget2D(device, pp.BackBufferWidth, pp.BackBufferHeight, 1, device.DisplayMode.Format, device.DepthStencilBuffer.MultiSampleType, pp.MultiSampleQuality);
        }

        public void LoadContent(ContentManager content)
        {
            stereo = content.Load<Effect>("StereoMode");
            combine = content.Load<Effect>("Combine");
        }

        public void DrawAvatarThing(bool d3, ref SpriteBatch sprite, ref RenderTarget2D Target, ref RenderTarget2D AvatarTarget)
        {
            if (d3)
            {
                #region Avatar Eye
                // Red eye: the scene moves left by Factor (about 4.49 px) and the avatar moves
                // right by 21.6 px, because -AvatarFactor is positive. The clear colour has zero
                // alpha.
                device.SetRenderTarget(0, renderTarget1);
                device.Clear(new Color(Color.Red, 0));
                sprite.Begin(SpriteBlendMode.Additive,SpriteSortMode.Deferred,SaveStateMode.SaveState);
                
                sprite.Draw(Target.GetTexture(),new Vector2(-Factor,0),new Color(Color.Red,255));
                sprite.Draw(AvatarTarget.GetTexture(),new Vector2(-AvatarFactor,0),new Color(Color.Red,255));
                // The hand overlay gets the avatar's offset and tint, so it stays aligned with the
                // avatar in each eye.
                AvatarHighFive.Game1.DrawPlaceHand(new Vector2(-AvatarFactor, 0), new Color(Color.Red, 255));
                sprite.End();
                #endregion 
                #region Normal Eye
                // Blue eye mirrors the red pass: the scene moves right by about 4.49 px and the
                // avatar left by 21.6 px.
                device.SetRenderTarget(0, renderTarget2);
                device.Clear(new Color(Color.Blue, 0));
                sprite.Begin(SpriteBlendMode.Additive,SpriteSortMode.Deferred,SaveStateMode.SaveState);
                
                sprite.Draw(Target.GetTexture(),new Vector2(Factor,0),new Color(Color.Blue,255));
                sprite.Draw(AvatarTarget.GetTexture(), new Vector2(AvatarFactor, 0), new Color(Color.Blue, 255));
                AvatarHighFive.Game1.DrawPlaceHand(new Vector2(AvatarFactor, 0), new Color(Color.Blue,255));
                sprite.End();
                #endregion
                #region Combine

                // Selecting the back buffer ends rendering into renderTarget2, so both eye
                // textures can be read.
                device.SetRenderTarget(0, null);
                // The red eye goes in sampler slot 1 for the combine effect; the blue eye reaches
                // the effect as the sprite texture in DrawQuad.
                device.Textures[1] = renderTarget1.GetTexture();
                DrawQuad(ref sprite,renderTarget2.GetTexture(),combine);
                #endregion
            }
            else
            {
                // The flat path applies no offsets and no tint.
                sprite.Begin(SpriteBlendMode.Additive,SpriteSortMode.Deferred,SaveStateMode.SaveState);
                sprite.Draw(Target.GetTexture(),Vector2.Zero,Color.White);
                sprite.Draw(AvatarTarget.GetTexture(),Vector2.Zero, Color.White);
                AvatarHighFive.Game1.DrawPlaceHand(new Vector2(0, 0), Color.White);
                sprite.End();
            }
 
        }
        private void SetParametersRedPass(ref Matrix View,ref Matrix Proj,float factor)
        {
            stereo.Parameters["View"].SetValue(View);
            stereo.Parameters["Projection"].SetValue(Proj);
            stereo.Parameters["Translate"].SetValue(Matrix.CreateTranslation(-factor, 0, 0));
            stereo.Parameters["mask"].SetValue(new Vector4(1, 0, 0, 1));
        }

        private void SetParametersGreenBluePass(ref Matrix View,ref Matrix Proj,float factor)
        {
            stereo.Parameters["View"].SetValue(View);
            stereo.Parameters["Projection"].SetValue(Proj);
            stereo.Parameters["Translate"].SetValue(Matrix.CreateTranslation(factor, 0, 0));
            stereo.Parameters["mask"].SetValue(new Vector4(0, 1, 1, 0));
        }

        /// <summary>
        /// Immediate sort mode makes each sprite draw happen while its pass is active, so the
        /// effect shades it. Blend mode None overwrites the destination instead of adding to it.
        /// </summary>
        private void DrawQuad(ref SpriteBatch sprite, Texture2D texture, Effect effect){

            effect.Begin();
            sprite.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                sprite.Draw(texture, Vector2.Zero, Color.White);
                pass.End();
            }
            sprite.End();
            effect.End();
        }
    }       
}
