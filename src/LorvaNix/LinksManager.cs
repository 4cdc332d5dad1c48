/*
 * Opens the rateURL address through Application.OpenURL, reached by other code through the static
 * Instance set in Awake.
 */
using UnityEngine;

namespace LorvaNix
{
    public class LinksManager : MonoBehaviour
    {
        public static LinksManager Instance;

        public string rateURL;

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Opens the store page.
        /// </summary>
        public void Rate()
        {
            Application.OpenURL(rateURL);
        }
    }
}
