// Stand-in for the generated client of the eqfdm data service, which cannot be reached from these
// machines: the contract types that the suite names, and a small service that answers from the data
// file EqfdmData.xml beside this assembly (figures with their component trees, field descriptions and
// period notes). Each answer is looked up from the request; nothing matching gives an ErrorInfoResponse.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace eqfdmsrv
{
    public enum CalendarTypeXSD { BUSINESS_CALENDAR, FISCAL_YEAR, ANNUAL_YEAR, CALENDAR_YEAR }

    public enum ParentConsolidatedChoice { UltimateConsolidatedParent, Consolidated, Parent, NotConsolidated }

    public enum FilingStatusType { MostRecent, Preliminary, Original, Restated, Reclassified }

    public enum Periodicity { Annual, Quarterly, Semi_Annual, Daily, Weekly, Monthly }

    /// <summary>A component of a figure, in tree order: level 0 is the figure itself.</summary>
    public class TransparencyTreeNode
    {
        public int level;
        public string fieldId;
        public string label;
        public string value;
        public string formula;
        public string units;
        public string documentId;
        public string url;
        public int fiscalYear;
        public string fiscalPeriod;
    }

    public interface IGetTransparencyResponse
    {
        TransparencyTreeNode[] transparencyTreeData { get; }
    }

    public class GetTransparencyResponse : IGetTransparencyResponse
    {
        public TransparencyTreeNode[] transparencyTreeData { get; set; }
        public bool hasResultsOverflowed { get; set; }
    }

    public class ErrorInfoResponse
    {
        public string ErrorMessage { get; set; }
        public int ErrorCode { get; set; }
    }

    /// <summary>What a transparency question names: the figure of a security's field for a period.</summary>
    public class GetTransparencyRequest
    {
        public string security;
        public string fieldId;
        public string fiscalYear;
        public string fiscalPeriod;
        public string periodicity;
        public CalendarTypeXSD calendarType;
        public string startDate;
        public string endDate;
        public int offsetFromCurrent;
        public ParentConsolidatedChoice consolidation;
        public FilingStatusType filingStatus;
        public string currency;
    }

    public class EqfdmServiceClient : IDisposable
    {
        public const int NotFound = 404;
        private readonly XElement _data;

        public EqfdmServiceClient()
            : this(Path.Combine(Path.GetDirectoryName(typeof(EqfdmServiceClient).Assembly.Location), "EqfdmData.xml"))
        {
        }

        public EqfdmServiceClient(string dataFile)
        {
            _data = XElement.Load(dataFile);
        }

        /// <summary>
        /// The component tree of the figure that the request selects: by fiscal year and period (its
        /// name, such as Q3, or its service code, such as 3000) when both are given, otherwise the period that lies offsetFromCurrent periods back from the
        /// latest one of the periodicity between the start and end dates.
        /// </summary>
        public GetTransparencyResponse getTransparency(GetTransparencyRequest request, out ErrorInfoResponse error)
        {
            var figures = Figures(request.security, request.fieldId).ToList();
            XElement figure;
            if (!string.IsNullOrEmpty(request.fiscalYear) && !string.IsNullOrEmpty(request.fiscalPeriod))
            {
                figure = figures.FirstOrDefault(f => (string)f.Attribute("fiscalYear") == request.fiscalYear
                    && (request.fiscalPeriod == (string)f.Attribute("periodCode") || Same(request.fiscalPeriod, (string)f.Attribute("fiscalPeriod"))));
            }
            else
            {
                DateTime start, end;
                var inRange = figures
                    .Where(f => string.IsNullOrEmpty(request.periodicity) || SamePeriodicity((string)f.Attribute("periodicity"), request.periodicity))
                    .Where(f => !TryDate(request.startDate, out start) || PeriodEnd(f) >= start)
                    .Where(f => !TryDate(request.endDate, out end) || PeriodEnd(f) <= end)
                    .OrderByDescending(PeriodEnd).ToList();
                figure = request.offsetFromCurrent >= 0 && request.offsetFromCurrent < inRange.Count ? inRange[request.offsetFromCurrent] : null;
            }
            if (figure == null)
            {
                error = new ErrorInfoResponse { ErrorCode = NotFound, ErrorMessage = "No figure of " + request.fieldId + " for " + request.security + " in the requested period" };
                return null;
            }
            error = null;
            var nodes = new List<TransparencyTreeNode>();
            Flatten(figure.Element("node"), 0, figure, nodes);
            return new GetTransparencyResponse { transparencyTreeData = nodes.ToArray() };
        }

        /// <summary>The description of a field, or null with an error for a field the service does not know.</summary>
        public string getFieldInformation(string security, string fieldId, out ErrorInfoResponse error)
        {
            var field = _data.Elements("field").FirstOrDefault(f => (string)f.Attribute("id") == fieldId);
            error = field == null ? new ErrorInfoResponse { ErrorCode = NotFound, ErrorMessage = "Unknown field " + fieldId } : null;
            return field?.Value;
        }

        /// <summary>The notes of a security's period (by its service code), or null with an error when it has none.</summary>
        public string getNotes(string security, string fiscalYear, string fiscalPeriod, out ErrorInfoResponse error)
        {
            var notes = _data.Elements("notes").FirstOrDefault(n => Same((string)n.Attribute("security"), security)
                && (string)n.Attribute("fiscalYear") == fiscalYear && (string)n.Attribute("periodCode") == fiscalPeriod);
            error = notes == null ? new ErrorInfoResponse { ErrorCode = NotFound, ErrorMessage = "No notes for " + security + " " + fiscalYear + "/" + fiscalPeriod } : null;
            return notes?.Value;
        }

        public void Dispose()
        {
        }

        private IEnumerable<XElement> Figures(string security, string fieldId)
        {
            return _data.Elements("figure").Where(f => Same((string)f.Attribute("security"), security) && (string)f.Attribute("field") == fieldId);
        }

        private void Flatten(XElement node, int level, XElement figure, List<TransparencyTreeNode> nodes)
        {
            if (node == null) return;
            nodes.Add(new TransparencyTreeNode
            {
                level = level,
                fieldId = (string)node.Attribute("fieldId") ?? "",
                label = (string)node.Attribute("label") ?? "",
                value = (string)node.Attribute("value") ?? "",
                formula = (string)node.Attribute("formula") ?? "",
                units = (string)node.Attribute("units") ?? "",
                documentId = (string)node.Attribute("documentId") ?? "",
                url = (string)_data.Attribute("url"),
                fiscalYear = (int)figure.Attribute("fiscalYear"),
                fiscalPeriod = (string)figure.Attribute("fiscalPeriod")
            });
            foreach (var child in node.Elements("node"))
                Flatten(child, level + 1, figure, nodes);
        }

        private static DateTime PeriodEnd(XElement figure)
        {
            return DateTime.ParseExact((string)figure.Attribute("periodEnd"), "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        private static bool TryDate(string text, out DateTime date)
        {
            return DateTime.TryParseExact(text ?? "", "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(text ?? "", CultureInfo.CurrentCulture, DateTimeStyles.None, out date);
        }

        /// <summary>"Quarter" and "Quarterly", "SemiAnnual" and "Semi_Annual" name the same periodicity.</summary>
        private static bool SamePeriodicity(string a, string b)
        {
            a = (a ?? "").Replace("_", "").ToLowerInvariant();
            b = (b ?? "").Replace("_", "").ToLowerInvariant();
            return a.StartsWith(b) || b.StartsWith(a);
        }

        private static bool Same(string a, string b)
        {
            return string.Equals((a ?? "").Replace("_", ""), (b ?? "").Replace("_", ""), StringComparison.OrdinalIgnoreCase);
        }
    }
}
