// Stand-in for the engine's UI widgets (UnityEngine.UI): the state the project sets, nothing drawn.
namespace UnityEngine.UI {
    public class Image : Behaviour {
        public Sprite sprite;
        public bool raycastTarget = true;
        public float fillAmount = 1;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class LayoutElement : Behaviour {
        public float minWidth;
    }

    public class LayoutGroup : Behaviour { }
}
