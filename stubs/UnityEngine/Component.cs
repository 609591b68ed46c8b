// A plain stand-in for the Unity engine, written from its callers; not Unity's own code.
namespace UnityEngine
{
    /// <summary>
    /// Something attached to a game object.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        /// <summary>
        /// The first component of the game object whose type has this name, or null.
        /// </summary>
        public Component GetComponent(string type)
        {
            return gameObject.components.Find(c => c.GetType().Name == type);
        }
    }

    /// <summary>
    /// A component that can be enabled.
    /// </summary>
    public class Behaviour : Component
    {
    }

    /// <summary>
    /// Base of the scripts; the engine calls their Start, Update and OnAudioFilterRead.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>
    /// A game object's position.
    /// </summary>
    public class Transform : Component
    {
        public Vector3 position { get; set; }
    }
}
