// Stand-in for Unity's engine (not the real engine): position and scale in a parent hierarchy,
// without rotation.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The position is stored relative to the parent. The world position is the parent's world
    /// position plus the local position, scaled axis by axis by every ancestor's scale. TakeOver
    /// gives this transform another transform's place, its parent and its children.
    /// </summary>
    public class Transform : Component
    {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        // Keeps the world position, as Unity's setter does.
        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            Attach(newParent);
            position = worldPosition;
        }

        internal void Attach(Transform newParent)
        {
            if (parentTransform is not null)
                parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent is not null)
                newParent.children.Add(this);
        }

        internal void TakeOver(Transform old)
        {
            localPosition = old.localPosition;
            localScale = old.localScale;
            Attach(old.parentTransform);
            old.Attach(null);
            foreach (Transform child in old.children.ToArray())
                child.Attach(this);
        }

        Vector3 lossyScale
        {
            get { return parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return parentTransform is null ? localPosition : parentTransform.position + Vector3.Scale(parentTransform.lossyScale, localPosition); }
            set
            {
                if (parentTransform is null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 scale = parentTransform.lossyScale;
                Vector3 offset = value - parentTransform.position;
                localPosition = new Vector3(offset.x / scale.x, offset.y / scale.y, offset.z / scale.z);
            }
        }
    }
}
