/*
 * Asks the eqfdm service three kinds of question about a security: a figure's transparency
 * components, a field's description and a period's notes. Each request class lazily opens one
 * shared EqfdmServiceClient, makes the call, and passes the service's out error to Report. Report
 * turns that error into the 0 or 1 that Execute returns and forwards any error to an error
 * handler. Disposing drops the client, and the next call opens a fresh one, so a request object
 * can be reused after Dispose.
 */
using System;
using System.Collections.Generic;
using eqfdmsrv;
using Talrotro.Util.Api.DataTypes;

namespace Talrotro.OfficeTools.DataModel
{
    /// <summary>The eqfdm "transparency" question: the components that make up a figure. 0 on success.</summary>
    public interface ITransparencyRequest
    {
        /// <summary>
        /// Besides the return code, the caller gets the raw response and whether the service cut
        /// the result list short; onError receives any error for this call only.
        /// </summary>
        int Execute(Security security, string fieldId, string fiscalYear, string fiscalPeriod, string fiscalPeriodRaw,
                    string expectedValue, string periodicity, CalendarTypeXSD calendarType, string startDate, string endDate,
                    int offsetFromCurrent, ParentConsolidatedChoice consolidation, FilingStatusType filingStatus, string currency,
                    string correlationId, bool isBdp, Dictionary<string, string> overrides, Action<ErrorInfoResponse> onError,
                    out IGetTransparencyResponse response, out bool hasResultsOverflowed);
    }

    /// <summary>The eqfdm GetFieldInformation question: a field's description. 0 on success.</summary>
    public interface IFieldDescriptionRequest
    {
        int Execute(Security security, string templateLevel, int templateId, string currency, string filingStatus, string consolidation,
                    string fieldId, string fiscalYear, string fiscalPeriod, out string fieldDescription);
    }

    /// <summary>The eqfdm GetNotes question: the notes of a period, lines separated by "\n". 0 on success.</summary>
    public interface ITransparencyPeriodNotesRequest
    {
        int Execute(Security security, string templateLevel, int templateId, string currency, string filingStatus, string consolidation,
                    string fieldId, string fiscalYear, string fiscalPeriod, out string periodNotes);
    }

    /// <summary>The base of the eqfdm requests: the service client, and the error that a failed call reports.</summary>
    public abstract class EqfdmRequest : IDisposable
    {
        /// <summary>
        /// The only two codes Report returns, so callers can test Execute's result against 0.
        /// </summary>
        protected const int Success = 0;
        protected const int Failure = 1;
        /// <summary>
        /// May be null; Report then relies on a per-call handler, and with neither the error is
        /// dropped but Failure is still returned.
        /// </summary>
        private readonly Action<ErrorInfoResponse> _onError;
        private EqfdmServiceClient _client;

        protected EqfdmRequest(Action<ErrorInfoResponse> onError)
        {
            _onError = onError;
        }

        /// <summary>
        /// Created on first use and kept until Dispose, so several Execute calls on one request
        /// share one service connection.
        /// </summary>
        protected EqfdmServiceClient Client
        {
            get { return _client ?? (_client = new EqfdmServiceClient()); }
        }

        /// <summary>0 without an error; otherwise the error goes to the handler given, or else to the one of construction.</summary>
        protected int Report(ErrorInfoResponse error, Action<ErrorInfoResponse> onError = null)
        {
            // A null error means success, whatever the service's answer holds.
            if (error == null)
                return Success;
            (onError ?? _onError)?.Invoke(error);
            return Failure;
        }

        /// <summary>
        /// Safe to call twice or before any call: the null check skips a client never created, and
        /// clearing it lets Client build a new one later.
        /// </summary>
        public void Dispose()
        {
            _client?.Dispose();
            _client = null;
        }
    }

    public class EqfdmTransparencyRequest : EqfdmRequest, ITransparencyRequest
    {
        /// <summary>
        /// Built without a handler because errors go to the onError passed to each Execute call.
        /// </summary>
        public EqfdmTransparencyRequest() : base(null)
        {
        }

        public int Execute(Security security, string fieldId, string fiscalYear, string fiscalPeriod, string fiscalPeriodRaw,
                           string expectedValue, string periodicity, CalendarTypeXSD calendarType, string startDate, string endDate,
                           int offsetFromCurrent, ParentConsolidatedChoice consolidation, FilingStatusType filingStatus, string currency,
                           string correlationId, bool isBdp, Dictionary<string, string> overrides, Action<ErrorInfoResponse> onError,
                           out IGetTransparencyResponse response, out bool hasResultsOverflowed)
        {
            ErrorInfoResponse error;
            // Of the Execute arguments, only the ones set here reach the service; the security is
            // sent as its ticker.
            var answer = Client.getTransparency(new GetTransparencyRequest
            {
                security = security.Ticker, fieldId = fieldId, fiscalYear = fiscalYear, fiscalPeriod = fiscalPeriod,
                periodicity = periodicity, calendarType = calendarType, startDate = startDate, endDate = endDate,
                offsetFromCurrent = offsetFromCurrent, consolidation = consolidation, filingStatus = filingStatus, currency = currency
            }, out error);
            response = answer;
            // A null answer, as after a failed call, counts as not overflowed, and response is
            // then null too.
            hasResultsOverflowed = answer != null && answer.hasResultsOverflowed;
            // The per-call handler receives the error; since the base handler is null, a null
            // onError here means the error is only reported through the return code.
            return Report(error, onError);
        }
    }

    public class EqfdmFieldDescriptionRequest : EqfdmRequest, IFieldDescriptionRequest
    {
        public EqfdmFieldDescriptionRequest(Action<ErrorInfoResponse> onError) : base(onError)
        {
        }

        public int Execute(Security security, string templateLevel, int templateId, string currency, string filingStatus, string consolidation,
                           string fieldId, string fiscalYear, string fiscalPeriod, out string fieldDescription)
        {
            ErrorInfoResponse error;
            // The error comes back through the out argument and goes to the handler given at
            // construction.
            fieldDescription = Client.getFieldInformation(security.Ticker, fieldId, out error);
            return Report(error);
        }
    }

    public class EqfdmTransparencyPeriodNotesRequest : EqfdmRequest, ITransparencyPeriodNotesRequest
    {
        public EqfdmTransparencyPeriodNotesRequest(Action<ErrorInfoResponse> onError) : base(onError)
        {
        }

        public int Execute(Security security, string templateLevel, int templateId, string currency, string filingStatus, string consolidation,
                           string fieldId, string fiscalYear, string fiscalPeriod, out string periodNotes)
        {
            ErrorInfoResponse error;
            // Notes are looked up by ticker, fiscal year and fiscal period; an error goes to the
            // construction handler.
            periodNotes = Client.getNotes(security.Ticker, fiscalYear, fiscalPeriod, out error);
            return Report(error);
        }
    }
}
