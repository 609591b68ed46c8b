// A plain stand-in for the Unity engine, written from its callers; not Unity's own code.
namespace UnityEngine
{
    /// <summary>
    /// A point or direction in three dimensions.
    /// </summary>
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
