/*
 * Options for cloning ranges: reference mode, blank skipping, value and link preservation, two
 * shift-offset pairs and two expander states. The constructor's values remain for any element the
 * XML omits.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [Serializable]
  public class IntelliClonePreferences
  {
    public IntelliClonePreferences()
    {
      this.CopyReferencing = Preferences.CopyReferencingEnum.Range;
      this.SkipMaxBlanks = 0;
      this.PreserveValues = false;
      // The down pair defaults to one row and zero columns, and the right pair to zero rows and
      // one column.
      this.CloneDownShiftRows = 1;
      this.CloneDownShiftColumns = 0;
      this.CloneRightShiftRows = 0;
      this.CloneRightShiftColumns = 1;
      this.AutoShiftRange = false;
      this.ExpanderTransposeExpanded = true;
      this.ExpanderPasteSpecialExpanded = true;
    }

    public Preferences.CopyReferencingEnum CopyReferencing { get; set; }

    public Int32 SkipMaxBlanks { get; set; }

    public bool PreserveValues { get; set; }

    public Int32 CloneDownShiftRows { get; set; }

    public Int32 CloneDownShiftColumns { get; set; }

    public Int32 CloneRightShiftRows { get; set; }

    public Int32 CloneRightShiftColumns { get; set; }

    /// <summary>
    /// Not set in the constructor, so it starts false.
    /// </summary>
    public bool PreserveLinks { get; set; }

    public bool AutoShiftRange { get; set; }

    public bool ExpanderTransposeExpanded { get; set; }

    public bool ExpanderPasteSpecialExpanded { get; set; }
  }
}
