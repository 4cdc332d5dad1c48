// Stand-in for Unity's engine (not the real engine): a sound, known here by its name only.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }
}
