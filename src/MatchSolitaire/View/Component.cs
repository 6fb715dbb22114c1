/*
 * Base for objects that ComponentCollection advances once on each of its Update calls.
 */
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public abstract class Component
    {
        public abstract void Update(GameTime gameTime);
    }
}
