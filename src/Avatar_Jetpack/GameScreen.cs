/*
 * Base screen that subclasses extend by overriding LoadContent, Update and Draw, which do nothing
 * here; the public Quit flag starts false and is never changed here.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Avatar_Jetpack;

namespace Avatar_Jetpack
{
    public class GameScreen
    {
        public bool Quit = false;
        public GameScreen()
        {

        }

        public virtual void LoadContent(ContentManager Content)
        {
        }
        public virtual void Update(GameTime gameTime) { }
        public virtual void Draw(GameTime gameTime, ref SpriteBatch Sprite) { }

    }
}
