/*
 * Boolean switches for the link manager, written under the XML type name LinkManagerPreferences.
 * The constructor sets all six switches, with only HideFormAfterCompletion and UseVersion2
 * starting true. These values hold for any element the XML omits.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
  [System.Serializable, XmlType("LinkManagerPreferences")]
  public class LinkManagerPreferences
  {
    public LinkManagerPreferences( )
    {
      this.HideFormAfterCompletion = true;
      this.SimpleViewNoThumbnails = false;
      this.UseVersion2 = true;
      this.EnforceFileMaskMatching = false;
      this.DisableEmfCache = false;
      this.AlwaysUpdateFromCurrent = false;
    }

    public bool HideFormAfterCompletion
    { 
      get; 
      set; 
    }

    public bool SimpleViewNoThumbnails
    { 
      get; 
      set;
    }

    public bool EnforceFileMaskMatching
    { 
      get; 
      set;
    }

    public bool UseVersion2
    { 
      get; 
      set; 
    }

    public bool DisableEmfCache
    { 
      get; 
      set; 
    }

    public bool AlwaysUpdateFromCurrent
    { 
      get; 
      set; 
    }
  }
}
