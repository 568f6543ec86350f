namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// What the pane shows while a request runs and when it brings nothing back.
    /// </summary>
    public static class TransparencyAdapter
    {
        public const string REQUESTING = "Requesting...";
        public const string NOT_AVAILABLE = "Not available";

        public static ITransparencyItem Requesting
        {
            get { return new TransparencyItem(0, string.Empty, REQUESTING, string.Empty, string.Empty, null, string.Empty); }
        }

        public static ITransparencyItem NotAvailable
        {
            get { return new TransparencyItem(0, string.Empty, NOT_AVAILABLE, string.Empty, string.Empty, null, string.Empty); }
        }
    }
}
