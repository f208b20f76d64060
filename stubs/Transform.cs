// Stand-in for Unity's UnityEngine.Transform and RectTransform: parent, ordered children and plain local values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        readonly List<Transform> children = new List<Transform>();
        Vector3 position;

        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles { get; set; }

        // Setting localPosition also moves anchoredPosition to its x, y (enough for the game's row placement).
        public Vector3 localPosition
        {
            get => position;
            set { position = value; if (this is RectTransform rt) rt.anchoredPosition = value; }
        }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }
}
