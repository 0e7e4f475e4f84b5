// Stand-in for the TextMeshPro package: a component that holds its text; nothing is rendered.
namespace TMPro
{
    public class TextMeshPro : UnityEngine.Component
    {
        public string text;
    }
}
