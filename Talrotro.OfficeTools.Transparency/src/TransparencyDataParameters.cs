/*
 * Carries the periodicity, calendar type and period text that a period code maps to.
 */
namespace Talrotro.OfficeTools.Transparency
{
    public class TransparencyDataParameters
    {

        public string Periodicity { get; set; }
        public string CalendarType { get; set; }
        public string PeriodString { get; set; }
    }
}
