using System;
using System.Collections.Generic;
using eqfdmsrv;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Turns the service's transparency tree, a list of nodes in tree order each with its level, into
    /// items: the first node is the figure, each later node a component of the nearest node above it
    /// with a lower level.
    /// </summary>
    public class EqfdmTransparencyParser : ITransparencyParser, ITransparencyHierarchy
    {
        public ITransparencyItem Parse(IGetTransparencyResponse getTransparencyResponse, ITransparencyUri uriGenerator)
        {
            TransparencyTreeNode[] nodes = getTransparencyResponse.transparencyTreeData;
            ITransparencyItem[] items = new ITransparencyItem[nodes.Length];
            for (int i = 0; i < nodes.Length; i++)
            {
                TransparencyTreeNode node = nodes[i];
                Uri document = uriGenerator.TransparencyUri(node.documentId, node.fiscalYear.ToString(), node.fiscalPeriod, node.fieldId);
                items[i] = new TransparencyItem(node.level, node.fieldId, node.label, node.value, node.formula, document, node.units);
            }
            return Group(items);
        }

        public ITransparencyItem[] Parse(string[] fieldLabel, string[] formula, string[] transparencyData, ITransparencyUri uriGenerator)
        {
            ITransparencyItem[] items = new ITransparencyItem[fieldLabel.Length];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new TransparencyItem(0, string.Empty, fieldLabel[i], transparencyData[i], formula[i], null, string.Empty);
            }
            return items;
        }

        /// <summary>The tree of a flat list in tree order; its first item is the root.</summary>
        public ITransparencyItem Group(ITransparencyItem[] group)
        {
            Stack<ITransparencyItem> ancestors = new Stack<ITransparencyItem>();
            foreach (ITransparencyItem item in group)
            {
                while (ancestors.Count > 0 && ancestors.Peek().Level >= item.Level)
                {
                    ancestors.Pop();
                }
                if (ancestors.Count > 0)
                {
                    ancestors.Peek().AddChild(item);
                }
                ancestors.Push(item);
            }
            return group[0];
        }
    }
}
