/*
 * Root settings object, named configuration in XML, that holds one child object for each feature's
 * preferences. The constructor builds a default instance of every section, so no section is null
 * on a new object. A section missing from the XML keeps that default after XmlSerializer fills in
 * the rest. Sections present in the XML are built through their own constructors, so their inner
 * defaults apply as well.
 */
using System.Xml.Serialization;
using Talrotro.Util;

namespace Talrotro.OfficeTools.Infrastructure.Preferences
{
	[System.Serializable, XmlType("configuration")]
	public class Preferences
	{
		public Preferences()
		{
			this.SmartTracePreferences = new SmartTracePreferences();
			this.SlideLibraryPreferences = new SlideLibraryPreferences();
			this.ShapeLibraryPreferences = new ShapeLibraryPreferences();
			this.LogoLibraryPreferences = new LogoLibraryPreferences();
			this.TableOfContentsPreferences = new TOCPreferences();
			this.SlideFooterPreferences = new FooterPreferences();
			this.SectionDividerPreferences = new DividerPreferences();
			this.AutoColorPreferences = new AutoColorPreferences();
			this.ErrorSubstitution = new ErrorSubstitution();
			this.NewPresentationPreferences = new NewPresentationPreferences();
      this.Globals = new Globals();
			this.CopyToPowerPoint = new CopyToPowerPoint();
      this.WordSectionPreferences = new WordSectionPreferences();
      this.DocumentPreferences = new DocumentPreferences();
      this.LinkManagerPreferences = new LinkManagerPreferences();
      this.DataInWordPreferences = new DataInWordPreferences();
      this.IntelliClonePreferences = new IntelliClonePreferences();
		}

		public SmartTracePreferences SmartTracePreferences
		{
			get;
			set;
		}

		public SlideLibraryPreferences SlideLibraryPreferences
		{
			get;
			set;
		}

		public ShapeLibraryPreferences ShapeLibraryPreferences
		{
			get;
			set;
		}

    public LogoLibraryPreferences LogoLibraryPreferences
    {
      get;
      set;
    }

    public NewPresentationPreferences NewPresentationPreferences
    {
      get;
      set;
    }

    public DocumentPreferences DocumentPreferences
    {
      get;
      set;
    }

    public LinkManagerPreferences LinkManagerPreferences
    {
      get;
      set;
    }

    public DataInWordPreferences DataInWordPreferences
    {
      get;
      set;
    }

    /// <summary>
    /// These six sections use XML element names that differ from their property names, so renaming
    /// the property leaves existing files readable; the other sections take their property names as
    /// element names.
    /// </summary>
    [XmlElement("TableOfContents")]
		public TOCPreferences TableOfContentsPreferences
		{
			get;
			set;
		}

		[XmlElement("SectionDivider")]
		public DividerPreferences SectionDividerPreferences
		{
			get;
			set;
		}

		[XmlElement("Footer")]
		public FooterPreferences SlideFooterPreferences
		{
			get;
			set;
		}

		[XmlElement("AutoColor")]
		public AutoColorPreferences AutoColorPreferences
		{
			get;
			set;
		}

    [XmlElement("WordSection")]
    public WordSectionPreferences WordSectionPreferences
    {
      get;
      set;
    }

		public ErrorSubstitution ErrorSubstitution
		{
			get;
			set;
		}

    public Globals Globals
    {
      get;
      set;
    }


    public CopyToPowerPoint CopyToPowerPoint
		{
			get;
			set;
		}

    [XmlElement("IntelliClone")]
    public IntelliClonePreferences IntelliClonePreferences
    {
      get;
      set;
    }

    /// <summary>
    /// Used by IntelliClonePreferences.CopyReferencing, which defaults to Range. XmlSerializer
    /// writes the member name, so renaming a member stops existing files from being read.
    /// </summary>
    public enum CopyReferencingEnum
		{
      Range,
			AdjacentReference
		}
  }
}
