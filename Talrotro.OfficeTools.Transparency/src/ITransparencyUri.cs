using System;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Provides transparency URI generation.
    /// </summary>
    public interface ITransparencyUri
    {
        /// <summary>
        /// Transparencies the URI.
        /// </summary>
        /// <param name="docId">The document identifier.</param>
        /// <param name="fiscalYear">The fiscal year.</param>
        /// <param name="fiscalPeriod">The fiscal period.</param>
        /// <param name="fieldId">The field identifier.</param>
        /// <returns>Uri.</returns>
        Uri TransparencyUri(string docId, string fiscalYear, string fiscalPeriod, string fieldId);
    }
}
