// A plain stand-in for the Unity engine, written from its callers; not Unity's own code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Marks a private field that the Inspector sets.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
