namespace Talrotro.OfficeTools.Infrastructure.Office.Contracts
{
    /// <summary>
    /// The office component of a Word host.
    /// </summary>
    public interface IWordComponent : IOfficeComponent
    {
    }
}
