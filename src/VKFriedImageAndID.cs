/*
 * Pairs a texture with a numeric user ID.
 */
using UnityEngine;

public class VKFriedImageAndID {

		public Texture2D Img;
		public long VKUserId;		
}
