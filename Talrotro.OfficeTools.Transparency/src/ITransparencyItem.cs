using System;
using System.Collections.Generic;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Represents transparency item of a given details and children items.
    /// </summary>
    /// <seealso cref="System.Collections.Generic.IEnumerable{ITransparencyItem}" />
    public interface ITransparencyItem : IEnumerable<ITransparencyItem>
    {
        /// <summary>
        /// Gets the level.
        /// </summary>
        /// <value>The level.</value>
        int Level { get; }

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        /// <value>The context.</value>
        object Context { get; set; }
        /// <summary>
        /// Gets the field identifier.
        /// </summary>
        /// <value>The field identifier.</value>
        string FieldId { get; }

        /// <summary>
        /// Gets the field label.
        /// </summary>
        /// <value>The field label.</value>
        string FieldLabel { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        string Value { get; }

        /// <summary>
        /// Gets the formula.
        /// </summary>
        /// <value>The formula.</value>
        string Formula { get; }

        /// <summary>
        /// Gets the document.
        /// </summary>
        /// <value>The document.</value>
        Uri Document { get; }

        /// <summary>
        /// Gets the units.
        /// </summary>
        /// <value>The units.</value>
        string Units { get; }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        ITransparencyItem Parent { get; set; }

        /// <summary>
        /// Adds the child.
        /// </summary>
        /// <param name="child">The child.</param>
        void AddChild(ITransparencyItem child);
    }
}
