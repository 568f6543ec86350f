using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Talrotro.Controls.ExtendedListViews
{
    public enum ColumnScaleStyle { Percentage }

    /// <summary>A column of a TreeListView: its header text and width. Column 0 shows the node text, later ones its sub-items.</summary>
    public class ToggleColumnHeader
    {
        public bool Hovered { get; set; }
        public Image Image { get; set; }
        public int Index { get; set; }
        public bool Pressed { get; set; }
        public ColumnScaleStyle ScaleStyle { get; set; }
        public bool Selected { get; set; }
        public string Text { get; set; }
        public HorizontalAlignment TextAlign { get; set; }
        public bool Visible { get; set; } = true;
        public int Width { get; set; } = 100;
    }

    public class ToggleColumnHeaderCollection : List<ToggleColumnHeader>
    {
        internal event EventHandler Changed;

        public new void AddRange(IEnumerable<ToggleColumnHeader> columns)
        {
            base.AddRange(columns);
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The text of a node in a column after the first.</summary>
    public class ContainerSubListViewItem
    {
        private string _text;
        internal TreeListNode Owner;

        public ContainerSubListViewItem(string text)
        {
            _text = text;
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; Owner?.Redraw(); }
        }
    }

    public class ContainerSubListViewItemCollection : List<ContainerSubListViewItem>
    {
        private readonly TreeListNode _owner;

        internal ContainerSubListViewItemCollection(TreeListNode owner)
        {
            _owner = owner;
        }

        public new void Add(ContainerSubListViewItem item)
        {
            item.Owner = _owner;
            base.Add(item);
            _owner.Redraw();
        }
    }

    /// <summary>A row of a TreeListView, with its children.</summary>
    public class TreeListNode
    {
        internal readonly TreeNode TreeNode;

        public TreeListNode()
        {
            TreeNode = new TreeNode { Tag = this };
            SubItems = new ContainerSubListViewItemCollection(this);
            Nodes = new TreeListNodeCollection(TreeNode.Nodes);
        }

        public string Text
        {
            get { return TreeNode.Text; }
            set { TreeNode.Text = value; }
        }

        public Color ForeColor
        {
            get { return TreeNode.ForeColor.IsEmpty ? SystemColors.WindowText : TreeNode.ForeColor; }
            set { TreeNode.ForeColor = value; }
        }

        public object Tag { get; set; }
        public ContainerSubListViewItemCollection SubItems { get; private set; }
        public TreeListNodeCollection Nodes { get; private set; }

        /// <summary>Selecting a node from code shows it selected without raising SelectedItemChanged; only the user's selection does.</summary>
        public bool Selected
        {
            get { return TreeNode.IsSelected; }
            set
            {
                var view = TreeNode.TreeView?.Parent as TreeListView;
                if (view != null) view.Select(value ? this : null, false);
            }
        }

        public void CollapseAll()
        {
            TreeNode.Collapse(false);
        }

        internal void Redraw()
        {
            TreeNode.TreeView?.Invalidate();
        }
    }

    public class TreeListNodeCollection : IEnumerable
    {
        private readonly TreeNodeCollection _nodes;

        internal TreeListNodeCollection(TreeNodeCollection nodes)
        {
            _nodes = nodes;
        }

        public int Count => _nodes.Count;
        public TreeListNode this[int index] => (TreeListNode)_nodes[index].Tag;
        public void Add(TreeListNode node) => _nodes.Add(node.TreeNode);
        public void Clear() => _nodes.Clear();
        public IEnumerator GetEnumerator() => _nodes.Cast<TreeNode>().Select(n => (TreeListNode)n.Tag).GetEnumerator();
    }

    public class SelectedTreeListNodeCollection
    {
        private readonly TreeListView _view;

        internal SelectedTreeListNodeCollection(TreeListView view)
        {
            _view = view;
        }

        private TreeListNode Node => _view.Tree.SelectedNode?.Tag as TreeListNode;
        public int Count => Node == null ? 0 : 1;
        public object this[int index] => index == 0 && Node != null ? Node : throw new ArgumentOutOfRangeException(nameof(index));
        public void Clear() => _view.Select(null, false);
    }

    /// <summary>
    /// A tree whose rows have columns: the node text in the first, its sub-items in the next ones,
    /// under a header that shows the column texts.
    /// </summary>
    public class TreeListView : Control
    {
        internal readonly TreeView Tree;
        private readonly Panel _header;
        private bool _selectingFromCode;

        public event EventHandler SelectedItemChanged;

        public TreeListView()
        {
            Tree = new TreeView { Dock = DockStyle.Fill, DrawMode = TreeViewDrawMode.OwnerDrawText, HideSelection = false, FullRowSelect = true, BorderStyle = BorderStyle.None };
            _header = new Panel { Dock = DockStyle.Top, Height = 20 };
            _header.Paint += PaintHeader;
            Tree.DrawNode += DrawNode;
            Tree.AfterSelect += (s, e) => { if (!_selectingFromCode) SelectedItemChanged?.Invoke(this, EventArgs.Empty); };
            Controls.Add(Tree);
            Controls.Add(_header);
            Nodes = new TreeListNodeCollection(Tree.Nodes);
            SelectedNodes = new SelectedTreeListNodeCollection(this);
            Columns = new ToggleColumnHeaderCollection();
            Columns.Changed += (s, e) => _header.Invalidate();
        }

        public TreeListNodeCollection Nodes { get; private set; }
        public SelectedTreeListNodeCollection SelectedNodes { get; private set; }
        public ToggleColumnHeaderCollection Columns { get; private set; }

        public Color ColumnSortColor { get; set; }
        public Color ColumnTrackColor { get; set; }
        public Color GridLineColor { get; set; }
        public Color RowSelectColor { get; set; }
        public Color RowTrackColor { get; set; }
        public ContextMenu HeaderMenu { get; set; }
        public ContextMenu ItemMenu { get; set; }
        public bool LabelEdit { get => Tree.LabelEdit; set => Tree.LabelEdit = value; }
        public bool ShowLines { get => Tree.ShowLines; set => Tree.ShowLines = value; }
        public bool ShowRootLines { get => Tree.ShowRootLines; set => Tree.ShowRootLines = value; }
        public ImageList SmallImageList { get => Tree.ImageList; set => Tree.ImageList = value; }
        public ImageList StateImageList { get => Tree.StateImageList; set => Tree.StateImageList = value; }

        public int ItemHeight
        {
            get { return Tree.ItemHeight; }
            set { Tree.ItemHeight = value; _header.Height = value; }
        }

        public void ExpandAll()
        {
            Tree.ExpandAll();
        }

        /// <summary>Fits the scroll range to the rows now shown.</summary>
        public void AdjustScrollbars()
        {
            Tree.Invalidate();
            _header.Invalidate();
        }

        /// <summary>Selects a node (none for null); a selection that is not the user's raises no event.</summary>
        public void Select(TreeListNode node, bool byUser)
        {
            _selectingFromCode = !byUser;
            try { Tree.SelectedNode = node?.TreeNode; }
            finally { _selectingFromCode = false; }
        }

        private int FirstColumnWidth => Columns.Count > 0 ? Columns[0].Width : Width / 2;

        private void DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            var node = (TreeListNode)e.Node.Tag;
            var selected = (e.State & TreeNodeStates.Selected) != 0;
            var color = selected ? SystemColors.HighlightText : node.ForeColor;
            var row = new Rectangle(0, e.Bounds.Top, Tree.ClientSize.Width, e.Bounds.Height);
            using (var back = new SolidBrush(selected ? RowSelectColor : Tree.BackColor))
                e.Graphics.FillRectangle(back, row);
            TextRenderer.DrawText(e.Graphics, node.Text, Tree.Font, new Rectangle(e.Bounds.X, e.Bounds.Y, Math.Max(0, FirstColumnWidth - e.Bounds.X), e.Bounds.Height), color, TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
            int x = FirstColumnWidth;
            for (int i = 0; i < node.SubItems.Count; i++)
            {
                int width = Columns.Count > i + 1 ? Columns[i + 1].Width : Tree.ClientSize.Width - x;
                TextRenderer.DrawText(e.Graphics, node.SubItems[i].Text, Tree.Font, new Rectangle(x, e.Bounds.Y, width, e.Bounds.Height), color, TextFormatFlags.Right | TextFormatFlags.EndEllipsis);
                x += width;
            }
        }

        private void PaintHeader(object sender, PaintEventArgs e)
        {
            int x = 0;
            foreach (var column in Columns.Where(c => c.Visible))
            {
                var cell = new Rectangle(x, 0, column.Width, _header.Height);
                var flags = column.TextAlign == HorizontalAlignment.Center ? TextFormatFlags.HorizontalCenter : column.TextAlign == HorizontalAlignment.Right ? TextFormatFlags.Right : TextFormatFlags.Left;
                TextRenderer.DrawText(e.Graphics, column.Text, Font, cell, ForeColor, flags | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                ControlPaint.DrawBorder3D(e.Graphics, cell, Border3DStyle.Etched, Border3DSide.Right | Border3DSide.Bottom);
                x += column.Width;
            }
        }
    }
}
