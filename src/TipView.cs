using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace LanlaNia.Components
{
    /// <summary>
    /// Shows a Tip beside an anchor node: a plain panel with the tip's icon and one rich text that
    /// holds the title, the sub line and a line for each row.
    /// </summary>
    public sealed class TipView
    {
        private const float Width = 240f, Pad = 6f, IconSize = 32f, LineHeight = 18f;

        private RectTransform _panel, _parent;
        private Image _icon;
        private Text  _text;
        /// <summary>The version on show; null after a build, so the next Show always fills.</summary>
        private int?  _version;

        public Text Text { get { return _text; } }

        public void Show(RectTransform anchor, Tip tip)
        {
            RectTransform parent = anchor.parent as RectTransform;
            // The panel sits among the anchor's siblings, so a gone or new parent needs a new panel;
            // a destroyed parent compares equal to null, and so unequal to the live one.
            if (_panel == null || _parent != parent) Build(parent);

            _panel.anchoredPosition = anchor.anchoredPosition + new Vector2(anchor.sizeDelta.x * 0.5f + Pad, 0f);
            _panel.SetAsLastSibling();
            if (!_panel.gameObject.activeSelf) _panel.gameObject.SetActive(true);

            if (_version == tip.Version) return;
            _version = tip.Version;
            Fill(tip);
        }

        public void Hide()
        {
            if (_panel != null && _panel.gameObject.activeSelf) _panel.gameObject.SetActive(false);
        }

        private void Build(RectTransform parent)
        {
            if (_panel != null) Object.Destroy(_panel.gameObject);
            _parent = parent;
            _version = null;

            // Anchored like the blips, at the root's bottom-left corner, and hung by its left edge.
            _panel = Ui.Node(parent, "Tip");
            _panel.anchorMin = _panel.anchorMax = Vector2.zero;
            _panel.pivot = new Vector2(0f, 0.5f);
            Ui.Img(_panel, null, new Color(0.08f, 0.07f, 0.06f, 0.9f));

            _icon = Ui.Img(Ui.Center(_panel, "icon", (IconSize - Width) * 0.5f + Pad, 0f, IconSize, IconSize), null, Color.white);
            _icon.preserveAspect = true;

            RectTransform body = Ui.Stretch(_panel, "text");
            body.anchoredPosition = new Vector2((IconSize + Pad) * 0.5f, 0f);
            body.sizeDelta = new Vector2(-(IconSize + 3f * Pad), -2f * Pad);
            _text = body.gameObject.AddComponent<Text>();
            _text.font = Font.CreateDynamicFontFromOSFont("Arial", 14);
            _text.fontSize = 14;
            _text.supportRichText = true;
        }

        private void Fill(Tip tip)
        {
            StringBuilder sb = new StringBuilder(Paint(tip.Title, tip.TitleColor));
            int lines = 1;
            if (!string.IsNullOrEmpty(tip.Sub)) { sb.Append('\n').Append(tip.Sub); lines++; }
            foreach (Tip.Row r in tip.Rows)
            {
                sb.Append('\n').Append(Paint(r.Label, r.LabelColor)).Append(": ").Append(Paint(r.Value, r.ValueColor));
                if (r.Detail != null) sb.Append(" (").Append(r.Detail).Append(')');
                lines++;
            }
            _text.text = sb.ToString();
            _panel.sizeDelta = new Vector2(Width, Mathf.Max(IconSize, lines * LineHeight) + 2f * Pad);

            _icon.sprite = tip.Icon;
            _icon.gameObject.SetActive(tip.Icon != null);
        }

        private static string Paint(string s, Color? c)
        {
            return c.HasValue ? "<color=#" + ColorUtility.ToHtmlStringRGB(c.Value) + ">" + s + "</color>" : s;
        }
    }
}
