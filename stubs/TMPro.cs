// Stand-in for TextMesh Pro (TMPro): a text whose changes are printed.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        string shown;

        public string text
        {
            get => shown;
            set { shown = value; Engine.Show(gameObject.name, "text: " + value); }
        }
    }
}
