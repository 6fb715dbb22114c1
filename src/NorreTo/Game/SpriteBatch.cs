/*
 * Keeps a locked list of sprites plus an array snapshot of it; Add, Remove, Clear and RemoveAll
 * change the list under the lock, call Load or Unload on the sprites involved and mark it dirty.
 * Update first refreshes the snapshot, then runs every sprite's animations and Update; Draw and
 * enumeration read the snapshot without locking, so changes made mid-frame show up after the next
 * Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	public sealed class SpriteBatch<TSprite> : IEnumerable<TSprite> where TSprite : Sprite
	{
		
		public SpriteBatch(Int32 capacity = 0)
		{
			if (capacity == 0)
				_sprites = new List<TSprite>();
			else
				_sprites = new List<TSprite>(capacity);

			_snapshot = new TSprite[0];
			_isVisible = true;
			_isEnabled = true;
		}
		
		public Int32 Count
		{
			get { return _sprites.Count; }
		}

		public Boolean Visible
		{
			get { return _isVisible; }
			set { _isVisible = value; }
		}

		public Boolean Enabled
		{
			get { return _isEnabled; }
			set { _isEnabled = value; }
		}

		public void Add(TSprite sprite)
		{
			if (sprite == null)
				throw new ArgumentNullException("sprite");

			lock (_syncObject)
			{
				sprite.Load();
				_sprites.Add(sprite);
				_isDirty = true;
			}
		}

		public Boolean Remove(TSprite sprite)
		{
			Boolean found;
			
			lock (_syncObject)
			{
				found = _sprites.Remove(sprite);
				
				if (found)
				{
					sprite.Unload();
					_isDirty = true;
				}
			}
			
			return found;
		}

		public void Clear()
		{
			lock (_syncObject)
			{
				foreach (var sprite in _sprites)
					sprite.Unload();

				_sprites.Clear();
				_isDirty = true;
			}
		}

		public Int32 RemoveAll(Predicate<TSprite> match)
		{
			var count = 0;
			
			lock (_syncObject)
			{
				foreach (var sprite in _sprites)
				{
					if (match(sprite))
					{
						count++;
						sprite.Unload();
					}
				}

				// Unload runs on every match before the list removal; the second predicate pass
				// must agree with the first, so a predicate whose answer changes between passes
				// throws.
				if (count != _sprites.RemoveAll(match))
					throw new Exception("Unexpected sprite count");

				_isDirty = true;
			}
			
			return count;
		}

		public TSprite Find(Predicate<TSprite> match)
		{
			lock (_syncObject)
				return _sprites.Find(match);
		}

		public void Snapshot()
		{
			if (_isDirty)
			{
				lock (_syncObject)
				{
					// Checked again under the lock so a second caller that waited does not rebuild
					// it.
					if (_isDirty)
					{
						_snapshot = _sprites.ToArray();
						_isDirty = false;
					}
				}
			}
		}

		public EffectInstance Effect {
			get;
			set;
		}

		internal void StopAnimation ()
		{
			lock (_syncObject) {
				foreach (var sprite in _sprites)
					sprite.StopAnimation ();
			}
		}
		
		public void Update(GameTime gameTime)
		{
			if (_isDirty)
				Snapshot();

			if (!_isEnabled)
				return;

			// Do _NOT_ copy this loop to Draw()
			{
				// Iterating the snapshot lets a sprite add or remove sprites during its own update
				// without breaking the loop.
				foreach (var sprite in _snapshot)
					sprite.InternalUpdate(gameTime);
			}
		}
		
		public void Draw(DrawContext context, GameTime gameTime)
		{
			if (!_isVisible)
				return;

			var effect = Effect;
			
			if (effect != null)
				context.BeginEffect(effect);

			// Each pass draws sprites whose SortOrder equals the current order and finds the
			// smallest larger one; orders 2, 0, 5 are drawn as 0, then 2, then 5, and the loop
			// ends when no larger order is seen. Orders below zero are never reached, and each
			// pass scans the whole snapshot.
			var processedSortOrder = 0;
			var nextSortOrder = 0;
			var snapshot = _snapshot;

			do
			{   
				processedSortOrder = nextSortOrder;
				
				foreach (var sprite in snapshot)
				{
					if (sprite.IsVisible)
					{
						var spriteSortOrder = sprite.SortOrder;
						
						if (spriteSortOrder == processedSortOrder)
						{
							sprite.InternalDraw(context, gameTime);
						}
						else if (spriteSortOrder > processedSortOrder)
						{
							if (nextSortOrder == processedSortOrder || spriteSortOrder < nextSortOrder)
								nextSortOrder = spriteSortOrder;
						}
					}
				}
			}
			while (nextSortOrder > processedSortOrder);
			
			if (effect != null)
				context.EndEffect();
		}

		public IEnumerator<TSprite> GetEnumerator()
		{
			return _snapshot.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _snapshot.GetEnumerator();
		}

		private readonly Object _syncObject = new Object();
		private List<TSprite> _sprites;
		private IEnumerable<TSprite> _snapshot;
		private Boolean _isDirty;
		private Boolean _isVisible;
		private Boolean _isEnabled;
	}
}
