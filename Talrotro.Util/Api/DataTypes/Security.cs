namespace Talrotro.Util.Api.DataTypes
{
    /// <summary>
    /// A security as a formula names it: a ticker such as "IBM US Equity" or another identifier.
    /// </summary>
    public class Security
    {
        public Security(string identifier)
        {
            Ticker = (identifier ?? "").Trim();
        }

        public string Ticker { get; private set; }

        public override string ToString()
        {
            return Ticker;
        }
    }

    /// <summary>The securities of a set of reports.</summary>
    public class SecurityList
    {
        public SecurityList(Security[] securities)
        {
            Securities = securities;
        }

        public Security[] Securities { get; private set; }
    }
}
