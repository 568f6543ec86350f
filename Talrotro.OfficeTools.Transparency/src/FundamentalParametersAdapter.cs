namespace Talrotro.OfficeTools.Transparency
{
    /// <summary>
    /// Splits the blending tail off a date argument: the period blending that follows the date
    /// after a "|", as in "3/31/2020|BLEND=Y".
    /// </summary>
    public static class FundamentalParametersAdapter
    {
        private const char BLENDING_SEPARATOR = '|';

        /// <summary>The date part of the value; the tail, separator included, or "" goes to blendingTail.</summary>
        public static string TrimBlendingTail(string value, out string blendingTail)
        {
            int index = value == null ? -1 : value.IndexOf(BLENDING_SEPARATOR);
            blendingTail = index < 0 ? string.Empty : value.Substring(index);
            return index < 0 ? value : value.Substring(0, index).Trim();
        }
    }
}
