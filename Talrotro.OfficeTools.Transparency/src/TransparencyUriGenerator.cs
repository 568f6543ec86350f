/*
 * Builds transparency URIs from a base URI plus a consolidation flag that is fixed once in the
 * constructor. The flag is "Y", "N", empty or null depending on the consolidation choice.
 * `TransparencyUri` passes the base URI, the document and period values and this flag to
 * `DataTransparencyFactory.GetTransparencyUri`.
 */
using System;
using eqfdmsrv;

namespace Talrotro.OfficeTools.Transparency
{
    public class TransparencyUriGenerator: ITransparencyUri
    {
        private readonly String baseUri;
        private readonly String consolidationString;

        /// <summary>
        /// The default level `ConsolidationLevelApplicable` matches neither Yes nor No, so the flag
        /// stays null.
        /// </summary>
        public TransparencyUriGenerator(String baseUri) : this(baseUri, DataModel.ArdService3.ConsolidationLevelEnum.ConsolidationLevelApplicable)
        {
        }

        /// <summary>
        /// Yes maps to "Y" and No to "N"; any other level leaves the flag null.
        /// </summary>
        public TransparencyUriGenerator(String baseUri, DataModel.ArdService3.ConsolidationLevelEnum consolidation )
        {
            this.baseUri = baseUri;
            if (consolidation == DataModel.ArdService3.ConsolidationLevelEnum.ConsolidationLevelYes)
            {
                consolidationString = "Y";
            }
            else if (consolidation == DataModel.ArdService3.ConsolidationLevelEnum.ConsolidationLevelNo)
            {
                consolidationString = "N";
            }
        }

        public TransparencyUriGenerator(String baseUri, ParentConsolidatedChoice consolidation, bool isConsolidationLevelApplicable)
        {
            this.baseUri = baseUri;
            // When consolidation is not applicable the flag is empty. When applicable but the
            // choice is neither Consolidated nor Parent (or a BDH's NotConsolidated), it stays null.
            if (isConsolidationLevelApplicable)
            {
                if (consolidation == ParentConsolidatedChoice.Consolidated)
                {
                    consolidationString = "Y";
                }
                else if (consolidation == ParentConsolidatedChoice.Parent || consolidation == ParentConsolidatedChoice.NotConsolidated)
                {
                    consolidationString = "N";
                }
            }
            else
            {
                consolidationString = String.Empty;
            }
        }

        /// <summary>
        /// Every URI from one instance carries the same consolidation flag.
        /// </summary>
        public System.Uri TransparencyUri(String docId, String fiscalYear, String fiscalPeriod, String fieldId)
        {
            return DataTransparencyFactory.GetTransparencyUri(baseUri, docId, fiscalYear, fiscalPeriod, fieldId, consolidationString);
        }
    }
}
