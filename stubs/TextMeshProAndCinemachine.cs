// Stand-ins for TextMeshPro's text and input field and Cinemachine's free-look camera: the state the
// scripts set, nothing drawn.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        public string text;
        public Color32 color;
    }

    public class TMP_InputField : Component
    {
        public string text = "";
    }
}

namespace Cinemachine
{
    public class CinemachineFreeLook : Component
    {
        public int Priority;
    }
}
