/*
 * Four SmartTrace switches stored as XML attributes. The constructor turns AutoSelects,
 * CloseOnEnterKey and ShowValues on and leaves AutoOpenWorkbooks off, and these values hold when
 * an attribute is absent.
 */
using System.Xml.Serialization;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
	[System.Serializable, XmlType("SmartTracePreferences")]
	public class SmartTracePreferences
	{
		public SmartTracePreferences()
		{
			this.AutoSelects = true;
			this.CloseOnEnterKey = true;
			this.AutoOpenWorkbooks = false;
			this.ShowValues = true;
		}

		[XmlAttribute]
		public bool AutoSelects
		{
			get;
			set;
		}

		[XmlAttribute]
		public bool ShowValues
		{
			get;
			set;
		}

    [XmlAttribute]
    public bool AutoOpenWorkbooks
    {
      get;
      set;
    }

    [XmlAttribute]
    public bool CloseOnEnterKey
    {
      get;
      set;
    }
	}
}
