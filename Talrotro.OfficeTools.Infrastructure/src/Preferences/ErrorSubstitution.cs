/*
 * Holds the error-replacement rules, a default replacement text and the list of allowed mode
 * names.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [Serializable()]
  public class ErrorSubstitution
  {
    public const string REPLACE_TEXT = "ReplaceText";
    public ErrorSubstitution()
    {
      this.ErrorReplacements = new ErrorReplacement[0];
      // Modes is an attribute array, so XmlSerializer writes it as one space-separated value;
      // REPLACE_TEXT keeps that mode name in a single constant.
      this.Modes = new[] { "ReplaceDefault", "ReplaceBlank", "DoNotReplace", REPLACE_TEXT };
    }
    
    public string DefaultReplacement { get; set; }
    
    [XmlArray("ErrorReplacements")]
    [XmlArrayItem("ErrorReplacement", typeof(ErrorReplacement))]
    public ErrorReplacement[] ErrorReplacements { get; set; }

    [XmlAttribute]
    public string[] Modes { get; set; }
  }
}
