// A plain stand-in for the Unity engine, written from its callers; not Unity's own code.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An object in the scene: a transform and the components added to it.
    /// </summary>
    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject()
        {
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        /// <summary>
        /// Creates a component of type T on this game object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }
}
