/*
 * One rule pairing an error value with replacement text and a mode, all stored as XML attributes;
 * Mode defaults to DoNotReplace, one of ErrorSubstitution's four modes.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{

  [Serializable()]
  public class ErrorReplacement
  {
    public ErrorReplacement() 
    {
      this.Mode = "DoNotReplace";
    }

    [XmlAttribute]
    public string ErrorValue { get; set; }

    [XmlAttribute]
    public string ReplacementText { get; set; }

    [XmlAttribute]
    public string Mode { get; set; }

    [XmlAttribute]
    public bool CannotEditError { get; set; }
  }
}
