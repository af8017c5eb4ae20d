using UnityEngine;
using UnityEngine.UI;

namespace LanlaNia.Components
{
    /// <summary>Child nodes of a RectTransform, made the way the mod's views lay them out.</summary>
    public static class Ui
    {
        /// <summary>A bare child node with the engine's default layout.</summary>
        public static RectTransform Node(RectTransform parent, string name)
        {
            RectTransform rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rt.SetParent(parent, false);
            return rt;
        }

        /// <summary>A child that fills its parent.</summary>
        public static RectTransform Stretch(RectTransform parent, string name)
        {
            RectTransform rt = Node(parent, name);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = new Vector2(1f, 1f);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = Vector2.zero;
            return rt;
        }

        /// <summary>A child of a fixed size, offset by x, y from its parent's centre.</summary>
        public static RectTransform Center(RectTransform parent, string name, float x, float y, float w, float h)
        {
            RectTransform rt = Node(parent, name);
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(x, y);
            rt.sizeDelta = new Vector2(w, h);
            return rt;
        }

        public static Image Img(RectTransform rt, Sprite sprite, Color color)
        {
            Image img = rt.gameObject.AddComponent<Image>();
            img.sprite = sprite;
            img.color = color;
            return img;
        }
    }
}
