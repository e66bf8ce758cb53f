// Stand-in for the ObjectListView package (BrightIdeasSoftware), which NuGet does not serve here.
// Only what BrinoRex's frmDeviceDescriptorsList uses: a details ListView whose rows are objects,
// each column showing the object's member named by its AspectName, with alternating row colours
// and a FormatRow event per row. The other designer properties are kept and have no effect.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public class OLVColumn : ColumnHeader
    {
        public string AspectName { get; set; }
        public bool HeaderCheckBoxUpdatesRowCheckBoxes { get; set; }
        public int MinimumWidth { get; set; }
        public string ToolTipText { get; set; }

        public string GetStringValue(object rowObject)
        {
            if (rowObject == null || string.IsNullOrEmpty(AspectName))
                return "";
            Type t = rowObject.GetType();
            // Only a single public property or field named exactly by AspectName is read here.
            // ObjectListView's own lookup also follows dotted paths such as Owner.Name and calls
            // methods; in this stub these give an empty cell.
            PropertyInfo p = t.GetProperty(AspectName);
            if (p != null)
                return Convert.ToString(p.GetValue(rowObject, null));
            FieldInfo f = t.GetField(AspectName);
            return f != null ? Convert.ToString(f.GetValue(rowObject)) : "";
        }
    }

    public class FormatRowEventArgs : EventArgs
    {
        public OLVListItem Item { get; internal set; }
        public object Model { get { return Item != null ? Item.RowObject : null; } }
        public int RowIndex { get; internal set; }
    }

    public class OLVListItem : ListViewItem
    {
        public object RowObject { get; private set; }

        public OLVListItem(object rowObject)
        {
            RowObject = rowObject;
        }
    }

    public class TextOverlay
    {
        public ContentAlignment Alignment { get; set; }
        public Color BorderColor { get; set; }
        public float BorderWidth { get; set; }
        public int Rotation { get; set; }
        public string Text { get; set; }
    }

    public class ObjectListView : ListView, ISupportInitialize
    {
        public enum ColumnSelectBehaviour { None, InlineMenu, Submenu, ModelDialog }

        public List<OLVColumn> AllColumns { get; } = new List<OLVColumn>();
        public Color AlternateRowBackColor { get; set; } = Color.Empty;
        public bool UseAlternatingBackColors { get; set; }
        public bool UseCellFormatEvents { get; set; }
        public bool CellEditUseWholeCell { get; set; }
        public string CheckedAspectName { get; set; }
        public bool HeaderWordWrap { get; set; }
        public bool IncludeColumnHeadersInCopy { get; set; }
        public TextOverlay OverlayText { get; } = new TextOverlay();
        public int RowHeight { get; set; }
        public ColumnSelectBehaviour SelectColumnsOnRightClickBehaviour { get; set; }
        public bool ShowCommandMenuOnRightClick { get; set; }
        public bool ShowHeaderInAllViews { get; set; }
        public bool SortGroupItemsByPrimaryColumn { get; set; }
        public bool UseFilterIndicator { get; set; }
        public bool UseFiltering { get; set; }
        public bool UseHotItem { get; set; }

        public event EventHandler<FormatRowEventArgs> FormatRow;

        /// <summary>
        /// Replaces the rows with one row per object.
        /// </summary>
        public void SetObjects(IEnumerable objects)
        {
            BeginUpdate();
            Items.Clear();
            int index = 0;
            if (objects != null)
            {
                foreach (object o in objects)
                {
                    OLVListItem item = new OLVListItem(o);
                    for (int c = 0; c < Columns.Count; c++)
                    {
                        OLVColumn col = Columns[c] as OLVColumn;
                        string text = col != null ? col.GetStringValue(o) : "";
                        if (c == 0)
                            item.Text = text;
                        else
                            item.SubItems.Add(text);
                    }
                    if (UseAlternatingBackColors && index % 2 == 1 && AlternateRowBackColor != Color.Empty)
                        item.BackColor = AlternateRowBackColor;
                    Items.Add(item);
                    FormatRow?.Invoke(this, new FormatRowEventArgs { Item = item, RowIndex = index });
                    index++;
                }
            }
            EndUpdate();
        }

        public void AutoSizeColumns()
        {
            AutoResizeColumns(Items.Count > 0 ? ColumnHeaderAutoResizeStyle.ColumnContent : ColumnHeaderAutoResizeStyle.HeaderSize);
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
