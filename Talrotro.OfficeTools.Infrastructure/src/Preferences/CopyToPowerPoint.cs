/*
 * Two copy-to-PowerPoint options held as text; the constructor's values remain for any element the
 * XML omits.
 */
using System;
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
	[System.Serializable]
  public class CopyToPowerPoint 
  {
    public CopyToPowerPoint()
    {
      this.TextToBlack = "False";
      this.ContentToBlack = "0";
    }

    public string TextToBlack
    {
			get;
			set;
    }

    public string ContentToBlack
    {
			get;
			set;
    }
	}
}
