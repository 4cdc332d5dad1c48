/*
 * Gives other code the scene's GameStateParametersManager, as assigned in the inspector, through
 * the static Instance set in Awake.
 */
using UnityEngine;

namespace LorvaNix
{
    public class UI_Manager : MonoBehaviour
    {
        public static UI_Manager Instance;

        /// <summary>
        /// The scene's GameStateParametersManager.
        /// </summary>
        public GameStateParametersManager gameStateController;

        void Awake()
        {
            Instance = this;
        }
    }
}
