namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Specifies the request manager type.
    /// </summary>
    public enum RequestManagerType
    {
        /// <summary>
        /// None.
        /// </summary>
        None,
        /// <summary>
        /// The transparency request manager.
        /// </summary>
        TransparencyRequestManager,
        /// <summary>
        /// The field description request manager
        /// </summary>
        FieldDescriptionRequestManager,
        /// <summary>
        /// The period notes request manager
        /// </summary>
        PeriodNotesRequestManager
    }
}
