// Stand-in for Unity's engine (not the real engine): playing a clip logs its name.
namespace UnityEngine
{
    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip)
        {
            Debug.Log("Sound: " + clip.name);
        }
    }
}
