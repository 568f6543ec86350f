/*
 * Shows a tree of ITransparencyItem objects as a two-column tree list, with each item's label
 * beside its formatted value. Render rebuilds every node recursively and links each item to its
 * node both ways, through Tag and Context. It then colours the nodes that feed the root's formula
 * and reports that formula. Selecting a node reports its formula, raises UriHandler if it has a
 * Document, and re-highlights the tree around it. Formatter and FormulaOperands are used without
 * null checks, so both must be set before Render.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Talrotro.Controls.ExtendedListViews;
using Talrotro.OfficeTools.DataModel;

namespace Talrotro.OfficeTools.Transparency
{
	public class TransparencyList : UserControl, ITransparencyRenderer, ITransparencyHighlight
	{
		public class UriEventArgs : EventArgs
		{
			private readonly Uri uri;
			public UriEventArgs(Uri uri) { this.uri = uri; }
			public Uri Address { get { return uri; } }
		}
		public class FormulaEventArgs : EventArgs
		{
			private readonly string formula;
			public FormulaEventArgs(string formula) { this.formula = formula; }
			public string Formula { get { return formula; } }
		}

		/// <summary>
		/// Green marks items that feed the formula of the current item; blue marks items with a
		/// Document, and clearing a highlight leaves these alone.
		/// </summary>
		private static readonly Color HighlightColor = Color.Green;
		private static readonly Color LinkColor = Color.Blue;

		/// <summary>
		/// Remembers the node handled last, so a repeated SelectedItemChanged for the same node is
		/// ignored.
		/// </summary>
		private TreeListNode lastSelectedNode = null;
		/// <summary>
		/// Taken from the first node ever created, before LinkColor can change it; ClearHighlight
		/// restores this colour.
		/// </summary>
		private Color defaultHighlight;
		private bool defaultSaved = false;
		private ITransparencyFormatter formatter = null;
		private ITransparencyFormulaOperands formulaOperands = null;

        private System.ComponentModel.IContainer components;
		private TreeListView listView;

		public event EventHandler<UriEventArgs> UriHandler;
		public event EventHandler<FormulaEventArgs> FormulaHandler;
		
		public TransparencyList()
		{
			InitializeComponent();
		}

		public ITransparencyFormatter Formatter
		{
			get { return formatter; }
			set { formatter = value; }
		}

		public ITransparencyFormulaOperands FormulaOperands
		{
			get { return formulaOperands; }
			set { formulaOperands = value; }
		}

		/// <summary>
		/// Every root node is expanded, but the children of the first root are collapsed below
		/// themselves, so only two levels show at first.
		/// </summary>
		public void Render(ITransparencyItem parent)
		{
			listView.Nodes.Clear();
			Render(parent, listView.Nodes);
			Highlight(parent);

			if (listView.Nodes.Count > 0)
			{
				listView.ExpandAll();				
				listView.Nodes[0].Selected = true;
				foreach (TreeListNode child in listView.Nodes[0].Nodes)
                {
					child.CollapseAll();
                }
			}

			listView.AdjustScrollbars();
			listView.Update();

			UpdateFormula(parent);
		}

		public void Highlight(ITransparencyItem parent)
		{
			ClearHighlight(listView.Nodes);
			HighlightAllChildNodes(parent);
		}

		/// <summary>
		/// Each node keeps its item in Tag and the item keeps its node in Context;
		/// HighlightAllChildNodes uses Context to reach the node.
		/// </summary>
		private void Render(ITransparencyItem item, TreeListNodeCollection parentNodeCollection)
		{
			// Add the component representing the translated field value
			TreeListNode node = new TreeListNode();
			node.Text = item.FieldLabel;

			if (!defaultSaved)
			{
				defaultHighlight = node.ForeColor;
				defaultSaved = true;
			}

			if (item.Document != null) node.ForeColor = LinkColor;			
			node.Tag = item;

			// Add the value for this item
			node.SubItems.Add(new ContainerSubListViewItem(formatter.Format(item.Value)));
			item.Context = node;

			parentNodeCollection.Add(node);

			// Call recursively to add subsequent child nodes
			foreach (ITransparencyItem child in item)
			{
				Render(child, node.Nodes);
			}
		}

		/// <summary>
		/// The order is: report the formula, hand off to the document if there is one, then move
		/// the highlight to this node's children.
		/// </summary>
		private void listView_SelectedItemChanged(object sender, System.EventArgs e)
		{
			if (listView.SelectedNodes.Count > 0)
			{
				// Check if the selected node is different from last time (we don't want to navigate again)
				TreeListNode selected = listView.SelectedNodes[0] as TreeListNode;
				if (selected != lastSelectedNode)
				{
					lastSelectedNode = selected;

					ITransparencyItem item = selected.Tag as ITransparencyItem;
					if (item != null)
					{
						UpdateFormula(item);

						Uri uri = item.Document;
						if (uri != null && UriHandler != null)
						{
							// Remove the current selection before jumping to the document
							listView.SelectedNodes.Clear();
							UriHandler(this, new UriEventArgs(uri));
						}

						// The earlier node's highlights are cleared before this node's children are
						// highlighted.
						Highlight(item);
					}
				}
			}
		}

		private void UpdateFormula(ITransparencyItem item)
		{
			if (FormulaHandler != null) FormulaHandler(this, new FormulaEventArgs(item.Formula));
		}

		/// <summary>
		/// Walks the whole tree and resets each non-link node that is not in the default colour,
		/// restoring both its colour and its plain formatted value.
		/// </summary>
		private void ClearHighlight(TreeListNodeCollection collection)
		{
			foreach (TreeListNode node in collection)
			{
				ITransparencyItem item = node.Tag as ITransparencyItem;

				if (item != null && item.Document == null && node.ForeColor != defaultHighlight)
				{
					node.ForeColor = defaultHighlight;
					node.SubItems[0].Text = formatter.Format(item.Value);
				}

				ClearHighlight(node.Nodes);
			}
		}

		/// <summary>
		/// Operands are matched to children by position. For example, with 2 operands and 3
		/// children, children 0 and 1 are shown with operands[0] and operands[1], while child 2
		/// turns green but keeps its text. Link children still advance i, so later children stay
		/// aligned. Each child then recurses with its own formula.
		/// </summary>
		private void HighlightAllChildNodes(ITransparencyItem parent)
		{
			int i = 0;
			string[] operands = formulaOperands.Operands(parent.Formula);

			foreach (ITransparencyItem item in parent)
			{
				TreeListNode node = item.Context as TreeListNode;

				if (node != null)
				{
					ITransparencyItem nodeItem = node.Tag as ITransparencyItem;

					if (nodeItem != null && nodeItem.Document == null)
					{
						node.ForeColor = HighlightColor;

						if (i < operands.Length)
						{
							node.SubItems[0].Text = formatter.Format(nodeItem.Value, operands[i]);
					    }
					}	
				}

				HighlightAllChildNodes(item);
				i++;
			}
			
			listView.Update();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TransparencyList));
			this.listView = new TreeListView();
			this.SuspendLayout();

			this.listView.BackColor = System.Drawing.SystemColors.Window;
			Talrotro.Controls.ExtendedListViews.ToggleColumnHeader toggleColumnHeader1 = new Talrotro.Controls.ExtendedListViews.ToggleColumnHeader();
			Talrotro.Controls.ExtendedListViews.ToggleColumnHeader toggleColumnHeader2 = new Talrotro.Controls.ExtendedListViews.ToggleColumnHeader();
			toggleColumnHeader1.Hovered = false;
			toggleColumnHeader1.Image = null;
			toggleColumnHeader1.Index = 0;
			toggleColumnHeader1.Pressed = false;
			toggleColumnHeader1.ScaleStyle = Talrotro.Controls.ExtendedListViews.ColumnScaleStyle.Percentage;
			toggleColumnHeader1.Selected = false;
			toggleColumnHeader1.Text = "Components (as reported numbers are unadjusted)";
			toggleColumnHeader1.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
			toggleColumnHeader1.Visible = true;
			toggleColumnHeader1.Width = 160;
			toggleColumnHeader2.Hovered = false;
			toggleColumnHeader2.Image = null;
			toggleColumnHeader2.Index = 0;
			toggleColumnHeader2.Pressed = false;
			toggleColumnHeader2.ScaleStyle = Talrotro.Controls.ExtendedListViews.ColumnScaleStyle.Percentage;
			toggleColumnHeader2.Selected = false;
			toggleColumnHeader2.Text = "Value";
			toggleColumnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			toggleColumnHeader2.Visible = true;
			this.listView.Columns.AddRange(new Talrotro.Controls.ExtendedListViews.ToggleColumnHeader[] {
            toggleColumnHeader1,
            toggleColumnHeader2});
			this.listView.ColumnSortColor = System.Drawing.Color.Gainsboro;
			this.listView.ColumnTrackColor = System.Drawing.Color.WhiteSmoke;
			resources.ApplyResources(this.listView, "listView");
			this.listView.GridLineColor = System.Drawing.Color.WhiteSmoke;
			this.listView.HeaderMenu = null;
			this.listView.ItemHeight = 20;
			this.listView.ItemMenu = null;
			this.listView.LabelEdit = false;
			this.listView.Name = "listView";
			this.listView.RowSelectColor = System.Drawing.SystemColors.Highlight;
			this.listView.RowTrackColor = System.Drawing.Color.WhiteSmoke;
			this.listView.ShowLines = true;
			this.listView.ShowRootLines = true;
			this.listView.SmallImageList = null;
			this.listView.StateImageList = null;
			this.listView.SelectedItemChanged += new EventHandler(this.listView_SelectedItemChanged);
			
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.listView);
			this.Name = "TransparencyList";
			this.ResumeLayout(false);
		}
	}
}
