// Stand-in for UnityEngine.TextAreaAttribute (editor text box size; kept only).
namespace UnityEngine
{
    public sealed partial class TextAreaAttribute : PropertyAttribute
    {
        public readonly int minLines, maxLines;
        public TextAreaAttribute(int minLines, int maxLines) { this.minLines = minLines; this.maxLines = maxLines; }
    }
}
