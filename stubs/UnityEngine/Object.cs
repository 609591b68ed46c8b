// A plain stand-in for the Unity engine, written from its callers; not Unity's own code.
namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object. As in Unity, a destroyed object compares equal to null.
    /// </summary>
    public class Object
    {
        private bool destroyed;

        /// <summary>
        /// Destroys the object; from then on it compares equal to null.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if ((object)obj != null)
            {
                obj.destroyed = true;
            }
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.destroyed;
            bool yNull = (object)y == null || y.destroyed;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return this == other as Object;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
