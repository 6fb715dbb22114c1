/*
 * Hosts a SpriteBatch<TSprite> as a control by forwarding collection edits, enumeration,
 * visibility, enablement, animation stopping, update and draw to it. Both Measure and Snapshot
 * take a batch snapshot. Update and Draw hand the frame to the batch without calling the base
 * implementations.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections;
using System.Collections.Generic;

namespace NorreTo.Game.Controls
{
    public class SpriteBatchControl<TSprite> : Control, IEnumerable<TSprite> where TSprite : Sprite
    {
        /// <summary>
        /// The capacity is passed to the batch, and the batch starts with the control's current
        /// visibility.
        /// </summary>
        public SpriteBatchControl(int capacity = 0)
        {
            _spriteBatch = new SpriteBatch<TSprite>(capacity);
            _spriteBatch.Visible = Visible;
        }

        /// <summary>
        /// Visible and Enabled stay in step with the batch because every set writes to both.
        /// </summary>
        public override bool Visible
        {
            get => base.Visible;
            set
            {
                base.Visible = value;
                _spriteBatch.Visible = value;
            }
        }

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;
                _spriteBatch.Enabled = value;
            }
        }

        public void Add(TSprite sprite)
        {
            _spriteBatch.Add(sprite);
        }

        public bool Remove(TSprite sprite)
        {
            return _spriteBatch.Remove(sprite);
        }

        public void Clear()
        {
            _spriteBatch.Clear();
        }

        public int RemoveAll(Predicate<TSprite> match)
        {
            return _spriteBatch.RemoveAll(match);
        }

        public TSprite Find(Predicate<TSprite> match)
        {
            return _spriteBatch.Find(match);
        }

        public void Snapshot()
        {
            _spriteBatch.Snapshot();
        }

        /// <summary>
        /// Measuring takes a batch snapshot after the base measurement has run.
        /// </summary>
        public override void Measure()
        {
            base.Measure();
            _spriteBatch.Snapshot();
        }

        public override void StopAnimation()
        {
            base.StopAnimation();
            _spriteBatch.StopAnimation();
        }

        public override void Update(GameTime gameTime)
        {
            _spriteBatch.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            _spriteBatch.Draw(context, gameTime);
        }

        public IEnumerator<TSprite> GetEnumerator()
        {
            return _spriteBatch.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _spriteBatch.GetEnumerator();
        }

        private SpriteBatch<TSprite> _spriteBatch;
    }
}
