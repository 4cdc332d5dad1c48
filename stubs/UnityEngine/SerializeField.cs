// Stand-in for Unity's engine (not the real engine): marks a private field as saved with the
// scene, so that Instantiate copies it.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
