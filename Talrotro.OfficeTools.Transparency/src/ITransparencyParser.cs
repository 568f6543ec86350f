using System.Xml.Serialization;
using eqfdmsrv;

namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// ITransparencyParser
    /// </summary>
    public interface ITransparencyParser
    {
        /// <summary>
        /// Parses the specified transparency data.
        /// </summary>
        /// <param name="fieldLabel">The field label.</param>
        /// <param name="formula">The formula.</param>
        /// <param name="transparencyData">The transparency data.</param>
        /// <param name="uriGenerator">The URI generator.</param>
        /// <returns>ITransparencyItem.</returns>
        ITransparencyItem[] Parse(string[] fieldLabel, string[] formula, string[] transparencyData,
            ITransparencyUri uriGenerator);

        /// <summary>
        /// Parses the specified get transparency response.
        /// </summary>
        /// <param name="getTransparencyResponse">The get transparency response.</param>
        /// <param name="uriGenerator">The URI generator.</param>
        /// <returns>ITransparencyItem.</returns>
        ITransparencyItem Parse(IGetTransparencyResponse getTransparencyResponse, ITransparencyUri uriGenerator);
    }
}
