using System.Collections.Generic;
using UnityEngine;

namespace LanlaNia.Components
{
    /// <summary>
    /// What a tooltip shows: a title, an icon, a sub line and labelled rows. One instance is
    /// refilled in place; Version tells a view whether it must redraw.
    /// </summary>
    public sealed class Tip
    {
        public sealed class Row
        {
            public string Label, Value, Detail;
            public Color? LabelColor, ValueColor;
        }

        private readonly List<Row> _rows = new List<Row>();

        public int    Version;
        public string Title;
        public Color  TitleColor;
        public Sprite Icon;
        public string Sub;

        public IList<Row> Rows { get { return _rows; } }

        /// <summary>Empties the tip for a new title and version.</summary>
        public Tip Reset(string title, int version)
        {
            Title = title;
            Version = version;
            TitleColor = Color.white;
            Icon = null;
            Sub = null;
            _rows.Clear();
            return this;
        }

        public void AddRow(string label, string value, string detail = null, Color? labelColor = null, Color? valueColor = null)
        {
            _rows.Add(new Row { Label = label, Value = value, Detail = detail, LabelColor = labelColor, ValueColor = valueColor });
        }
    }
}
