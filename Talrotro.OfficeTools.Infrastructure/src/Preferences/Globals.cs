/*
 * General options held as the strings True or False rather than bools. The constructor turns
 * hotkeys and the application key on, and turns the two focus options, aspect-ratio preservation
 * and background-color removal off.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [Serializable]
  public class Globals
  {
    public Globals()
    {
      this.UseHotkeys="True";
      this.UseApplicationOnKey = "True";
      this.FocusPowerPointAfterCopyPaste = "False";
      this.FocusWordAfterCopyPaste = "False";
      this.PreserveAspectRatioOnUpdate = "False";
      this.TurnOffBackgroundColorsOnCopy = "False";
    }

    public string UseHotkeys { get; set; }

    public string UseApplicationOnKey { get; set; }

    public string FocusPowerPointAfterCopyPaste { get; set; }

    public string FocusWordAfterCopyPaste { get; set; }

    public string PreserveAspectRatioOnUpdate { get; set; }

    public string TurnOffBackgroundColorsOnCopy { get; set; }
  }
}
