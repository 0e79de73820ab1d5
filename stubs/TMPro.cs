// Stand-in for the text widget (TMPro): keeps its text, nothing drawn.
using UnityEngine;

namespace TMPro {
    public class TextMeshProUGUI : Behaviour {
        public string text;
    }
}
