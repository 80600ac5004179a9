// Plain stand-in for TextMeshPro's TMPro.TextMeshProUGUI (a UI text component; only its text is kept).
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
    }
}
