// Stand-in for UnityEngine (attributes), written for this project; not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>Marks a private field that the scene or prefab stores and that Instantiate copies.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
