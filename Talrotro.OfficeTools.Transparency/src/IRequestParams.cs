using System.Collections.Generic;
using Talrotro.Util;
using Talrotro.Util.Api.DataTypes;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Manages transparency request parameters.
    /// </summary>
    public interface IRequestParams
    {
        /// <summary>
        /// Gets the address.
        /// </summary>
        /// <value>The address.</value>
        ExcelAddress Address { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        bool IsValid { get; }

        /// <summary>
        /// Gets the template identifier.
        /// </summary>
        /// <value>The template identifier.</value>
        int TemplateId { get; }

        /// <summary>
        /// Gets the field identifier.
        /// </summary>
        /// <value>The field identifier.</value>
        string FieldId { get; }

        /// <summary>
        /// Gets or sets the fiscal year.
        /// </summary>
        /// <value>The fiscal year.</value>
        string FiscalYear { get; set; }

        /// <summary>
        /// Gets or sets the fiscal period.
        /// </summary>
        /// <value>The fiscal period.</value>
        string FiscalPeriod { get; set; }

        /// <summary>
        /// Gets or sets the fiscal period raw.
        /// </summary>
        /// <value>The fiscal period raw.</value>
        string FiscalPeriodRaw { get; set; }

        /// <summary>
        /// Gets the security typed.
        /// </summary>
        /// <value>The security typed.</value>
        Security SecurityTyped { get; }

        /// <summary>
        /// Gets the template level.
        /// </summary>
        /// <value>The template level.</value>
        string TemplateLevel { get; }

        /// <summary>
        /// Gets the filing status.
        /// </summary>
        /// <value>The filing status.</value>
        string FilingStatus { get; }

        /// <summary>
        /// Gets the consolidation.
        /// </summary>
        /// <value>The consolidation.</value>
        string Consolidation { get; }

        /// <summary>
        /// Gets the currency.
        /// </summary>
        /// <value>The currency.</value>
        string Currency { get; }

        /// <summary>
        /// Gets the expected value.
        /// </summary>
        /// <value>The expected value.</value>
        string ExpectedValue { get; }

        /// <summary>
        /// Gets the periodicity.
        /// </summary>
        /// <value>The periodicity.</value>
        string Periodicity { get; }

        /// <summary>
        /// Gets the start date.
        /// </summary>
        /// <value>The start date.</value>
        string StartDate { get; }

        /// <summary>
        /// Gets the end date.
        /// </summary>
        /// <value>The end date.</value>
        string EndDate { get; }

        /// <summary>
        /// Gets the offset from current.
        /// </summary>
        /// <value>The offset from current.</value>
        int OffsetFromCurrent { get; }

        /// <summary>
        /// Gets the type of the calendar.
        /// </summary>
        /// <value>The type of the calendar.</value>
        string CalendarType { get; }

        /// <summary>
        /// Gets the correlation identifier.
        /// </summary>
        /// <value>The correlation identifier.</value>
        string CorrelationId { get; }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>The error message.</value>
        string ErrorMessage { get; }

        /// <summary>
        /// Gets the overrides.
        /// </summary>
        /// <value>The overrides.</value>
        Dictionary<string, string> Overrides { get; }
    }
}
