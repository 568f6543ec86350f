// Stand-in for the metering service's client, which is not reachable here: feature use is kept in
// memory (ApiV3DataAdaptor.Metering.MeteringLog) instead of being sent. It never throws into the caller.
using System.Collections.Generic;

namespace ApiV3DataAdaptor.Metering
{
    public static class MeteringLog
    {
        /// <summary>The metering events of this process, in order.</summary>
        public static readonly List<string> Events = new List<string>();

        internal static void Send(string text)
        {
            lock (Events) Events.Add(text);
        }
    }
}

namespace Talrotro.Util
{
    public static class ToolMetering
    {
        public static void MeterPowerToolsFeature(string featureName) => ApiV3DataAdaptor.Metering.MeteringLog.Send(featureName);

        public static void SendBevoEvent(string feature, System.Guid eventId, bool isUserAction, string action, string details) =>
            ApiV3DataAdaptor.Metering.MeteringLog.Send(feature + ":" + action + (details.Length > 0 ? ":" + details : ""));

        public static void SendMeteringTail(params KeyValuePair<string, string>[] tail)
        {
            foreach (var pair in tail) ApiV3DataAdaptor.Metering.MeteringLog.Send(pair.Key + "=" + pair.Value);
        }

        public static void SendMeteringTailAsync(string tail) =>
            System.Threading.Tasks.Task.Run(() => ApiV3DataAdaptor.Metering.MeteringLog.Send(tail));
    }
}
