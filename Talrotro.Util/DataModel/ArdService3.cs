namespace Talrotro.OfficeTools.DataModel.ArdService3
{
    /// <summary>Consolidation levels of the fundamentals service, version 3.</summary>
    public enum ConsolidationLevelEnum
    {
        Default,
        Consolidated,
        Parent,
        ConsolidationLevelApplicable,
        ConsolidationLevelYes,
        ConsolidationLevelNo
    }

    /// <summary>Filing statuses of the fundamentals service, version 3.</summary>
    public enum FilingStatusEnum
    {
        MostRecent,
        Preliminary,
        Original,
        Recent,
        Restated
    }

    /// <summary>Template levels of the fundamentals service, version 3.</summary>
    public enum TemplateLevelEnum
    {
        Default
    }
}
