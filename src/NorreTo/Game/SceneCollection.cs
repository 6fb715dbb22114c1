/*
 * Tracks the active scenes in enumeration order, together with every scene it has loaded, which
 * can include cached scenes that are no longer active. Adding a scene loads it and its children
 * the first time and lays it out. Removing it unloads it unless it is cached, and Clear unloads
 * everything that was loaded. Each change builds a new list and swaps it in, so an enumerator
 * already taken over the old list is not broken by changes made during the loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace NorreTo.Game
{
    public sealed class SceneCollection : IEnumerable<Scene>
    {
        internal SceneCollection()
        {
            _activeScenes = new List<Scene>();
            _loadedScenes = new HashSet<Scene>();
        }

        internal Boolean Add(Scene scene)
        {
            return AddBelow(scene, null);
        }

        /// <summary>
        /// Adds the scene just below another one, so it is drawn under it (a scene returned to
        /// while the other plays out); at the top when that one is not shown.
        /// </summary>
        internal Boolean AddBelow(Scene scene, Scene above)
        {
            // A scene already active is rejected, and nothing is loaded or laid out again.
            if (_activeScenes.Contains(scene))
            {
                return false;
            }

            // A cached scene that is still loaded only refreshes its window bounds.
            bool isLoading = !scene.IsLoaded;
            if (isLoading)
            {
                scene.Load();
                scene.ChildControlContainer.Load();
                _loadedScenes.Add(scene);
            }
            else
            {
                scene.UpdateWindowBounds();
            }

            // Layout comes before the size notification, so the override sees laid-out children.
            scene.UpdateLayout();
            // A scene loaded after the window got its size is told the size once laid out.
            if (isLoading)
            {
                scene.OnWindowSizeChangedInternal();
            }

            var updated = new List<Scene>(_activeScenes);
            // If above is null or not active, the new scene goes to the end of the list.
            int index = above != null ? updated.IndexOf(above) : -1;
            if (index >= 0)
            {
                updated.Insert(index, scene);
            }
            else
            {
                updated.Add(scene);
            }
            _activeScenes = updated;
            return true;
        }

        internal Boolean Remove(Scene scene)
        {
            if (!_activeScenes.Contains(scene))
            {
                return false;
            }

            var updated = new List<Scene>(_activeScenes);
            updated.Remove(scene);
            _activeScenes = updated;

            // A cached scene stays in _loadedScenes, so Clear can still unload it later.
            if (!scene.IsCached)
            {
                scene.Unload();
                scene.ChildControlContainer.Unload();
                _loadedScenes.Remove(scene);
            }
            return true;
        }

        /// <summary>
        /// Unloads every scene this collection loaded, active or only cached, then empties both
        /// collections.
        /// </summary>
        internal void Clear()
        {
            foreach (var scene in _loadedScenes)
            {
                scene.Unload();
                scene.ChildControlContainer.Unload();
            }

            _loadedScenes.Clear();
            _activeScenes = new List<Scene>();
        }

        public IEnumerator<Scene> GetEnumerator()
        {
            return _activeScenes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _activeScenes.GetEnumerator();
        }

        List<Scene> _activeScenes;

        HashSet<Scene> _loadedScenes;
    }
}
