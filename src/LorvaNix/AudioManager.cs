/*
 * Plays named sound effects. Awake stores the latest instance in the static Instance, and
 * PlaySound plays the first clip whose name matches once through the serialized AudioSource. An
 * unknown name plays nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LorvaNix
{
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager Instance;

        public List<AudioClip> sounds = new List<AudioClip>();
        [SerializeField] AudioSource audioSource;

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Plays the clip of that name ("Click", "SkillActivation", "BonusRemove").
        /// </summary>
        public void PlaySound(string soundName)
        {
            AudioClip clip = sounds.Find(a => a.name == soundName);
            if (clip != null)
                audioSource.PlayOneShot(clip);
        }
    }
}
