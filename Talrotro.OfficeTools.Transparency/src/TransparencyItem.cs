using System;
using System.Collections;
using System.Collections.Generic;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// A component of a figure: its label, value and formula, the source document it was read from,
    /// and the components it is computed from.
    /// </summary>
    public class TransparencyItem : ITransparencyItem
    {
        /// <summary>
        /// Children keep the order of AddChild calls. TransparencyList pairs them with the parent
        /// formula's operands by that position, so reordering children changes which operand each
        /// one shows.
        /// </summary>
        private readonly List<ITransparencyItem> children = new List<ITransparencyItem>();

        /// <summary>
        /// Only Context and Parent can change after construction. Children are added through
        /// AddChild.
        /// </summary>
        public TransparencyItem(int level, string fieldId, string fieldLabel, string value, string formula, Uri document, string units)
        {
            Level = level;
            FieldId = fieldId;
            FieldLabel = fieldLabel;
            Value = value;
            Formula = formula;
            Document = document;
            Units = units;
        }

        public int Level { get; private set; }
        /// <summary>
        /// The renderer stores its tree node here. TransparencyList sets it during Render and reads
        /// it back when highlighting.
        /// </summary>
        public object Context { get; set; }
        public string FieldId { get; private set; }
        public string FieldLabel { get; private set; }
        public string Value { get; private set; }
        public string Formula { get; private set; }
        public Uri Document { get; private set; }
        public string Units { get; private set; }
        public ITransparencyItem Parent { get; set; }

        public void AddChild(ITransparencyItem child)
        {
            // Parent is overwritten on every call. A child added to two items is listed under
            // both, but its Parent is the last one.
            child.Parent = this;
            children.Add(child);
        }

        public IEnumerator<ITransparencyItem> GetEnumerator()
        {
            return children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
