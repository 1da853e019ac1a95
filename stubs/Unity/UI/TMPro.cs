// Stands in for the TextMeshPro package (TMPro): texts and input fields keep their state and draw nothing.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public int lineCount;
    }

    public class TMP_Text : Graphic
    {
        [UnityEngine.SerializeField] string m_text = "";
        public bool richText = true;

        public string text { get => m_text; set => m_text = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;

        public TMP_TextInfo textInfo => new TMP_TextInfo { lineCount = m_text.Length == 0 ? 0 : m_text.Split('\n').Length };
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : InputFieldBase
    {
        public TMP_Text textComponent;
        public int lineLimit;

        protected override void Mirror(string v) { if (textComponent != null) textComponent.text = v; }
    }
}
