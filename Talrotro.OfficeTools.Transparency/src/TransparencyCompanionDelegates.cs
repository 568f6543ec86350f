namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Represents method that is used as callback for request completion events.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="e">Information about completed service request.</param>
    public delegate void RequestCompletedHandler(object sender, TransparencyCompletionRequestEventArg e);
}
