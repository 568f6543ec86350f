namespace Talrotro.OfficeTools.Infrastructure.Office.Contracts
{
    /// <summary>
    /// The office component of a PowerPoint host.
    /// </summary>
    public interface IPowerPointComponent : IOfficeComponent
    {
    }
}
