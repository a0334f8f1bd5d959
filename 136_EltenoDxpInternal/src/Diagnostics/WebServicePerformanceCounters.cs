/*
 * Defines the web service performance counters: a static entry point registers or removes the
 * counter category and holds one shared WebServicePerformance instance, and that class creates the
 * counter handles and updates them as requests and WCF calls run. InstallCounters deletes the
 * current and an older category and, unless uninstalling, describes the counters for the chosen
 * availability level and registers them. The counter handles stay null until CreateCounters runs,
 * and every update checks for null, so calls made before then change nothing. Callers wrap each
 * request in the object returned by Collect: creating it counts the start, and disposing it
 * records the elapsed time and lowers the active counts. WcfSetCounters instead writes absolute
 * values that the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Internal.Diagnostics {
    /// <summary>
    /// InstallCounters registers or removes the category, CreateCounters prepares the handles of
    /// the shared instance, and WebService exposes that instance so the rest of the code can update
    /// it.
    /// </summary>
    internal static class WebServicePerformanceCounters {
        private const string CategoryDesc = "Runtime statistics on the web service calls in Elteno.";
        /// <summary>
        /// This name is only ever deleted, so a machine that still has counters under it loses them
        /// during install and never gets them back under that name.
        /// </summary>
        private const string OldCategoryName1 = "TIBCO Elteno Web Sevice";
        /// <summary>
        /// This instance is created once, when the class is first used, and it uses the same
        /// category name as InstallCounters so that both work on one category.
        /// </summary>
        private static readonly WebServicePerformance WebServicePerformance = new WebServicePerformance("Elteno Web Service");

        /// <summary>
        /// Every caller gets this one instance, so all counter updates in the process go through
        /// the same set of handles.
        /// </summary>
        internal static WebServicePerformance WebService {
            get {
                return WebServicePerformance;
            }
        }

        /// <summary>
        /// The result maps the category name to the counter descriptions that were registered for
        /// it. It is empty on non-Windows platforms and at Uninstall, so callers can iterate it
        /// without a special case.
        /// </summary>
        internal static Dictionary<string, CounterCreationDataCollectionWrapper> InstallCounters(AvailabilityLevel availability) {
            Dictionary<string, CounterCreationDataCollectionWrapper> wrapperDictionary = new Dictionary<string, CounterCreationDataCollectionWrapper>();
            // Performance counters are a Windows facility, so other platforms get an empty result
            // and no category is touched.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return wrapperDictionary;
            // The category is deleted before it is created, so the create step starts from no
            // category of this name, whatever level was installed before.
            PerformanceCounterUtils.DeleteCategory("Elteno Web Service");
            PerformanceCounterUtils.TryDeleteCategory(OldCategoryName1);
            // At Uninstall, the categories are only removed and nothing is returned for installation.
            if (availability != AvailabilityLevel.Uninstall) {
                // The fully qualified name picks the static method of the type rather than the
                // static field that has the same name.
                CounterCreationDataCollectionWrapper creationData = Elteno.Dxp.Internal.Diagnostics.WebServicePerformance.GetCounterCreationData(availability);
                PerformanceCounterUtils.CreateCountersToInstall("Elteno Web Service", CategoryDesc, creationData);
                // Only the current category name goes into the result; the old name is deleted but
                // never created again.
                wrapperDictionary.Add("Elteno Web Service", creationData);
            }
            return wrapperDictionary;
        }

        /// <summary>
        /// This forwards to the shared instance. Until it runs, Collect returns the no-op object
        /// and the other update methods skip every counter.
        /// </summary>
        internal static void CreateCounters() {
            WebService.CreateCounters();
        }
    }

    /// <summary>
    /// The base object gets the category name and the descriptions for level All. Each request type
    /// that has its own counters gets a group of four: active, started, started per second and
    /// total waiting time.
    /// </summary>
    internal class WebServicePerformance : PerformanceObject {
        /// <summary>
        /// Each of the seven values from Login through Preference has its own group of four
        /// counters; the remaining values update only the totals.
        /// </summary>
        internal enum RequestType {
            Login,
            License,
            Library,
            Bookmark,
            UserDirectory,
            InformationModel,
            Preference,
            Other,

            /// <summary>Licence administration; counted only in the totals, like Other.</summary>
            Admin,

            /// <summary>A licence look-up for an action; counted only in the totals, like Other.</summary>
            ActionExecution
        }

        /// <summary>
        /// This becomes true only as the last step of CreateCounters. If that method throws partway
        /// through, it stays false and Collect keeps returning the no-op object.
        /// </summary>
        private bool countersInstalled;

        /// <summary>
        /// This is the rate counter for all requests together. The other total names appear as
        /// literals in both GetCounterCreationData and CreateCounters, so renaming one means
        /// changing both places.
        /// </summary>
        private const string StartedRequestsRate = "# web service requests started/sec";

        /// <summary>
        /// Each request type follows one pattern of four names. Active goes up at start and down at
        /// Dispose. Started only goes up. Started per second is a rate counter raised on each
        /// start. Waiting time is the sum of elapsed milliseconds added at Dispose.
        /// </summary>
        private const string ActiveLoginRequests = "# Web service login requests active";
        private const string StartedLoginRequests = "# Web service login requests started";
        private const string StartedLoginRequestsRate = "# Web service login requests started/sec";
        private const string WaitingTimeLogin = "Web service login total waiting time in ms";

        private const string ActiveLicenseRequests = "# web service license requests active";
        private const string StartedLicenseRequests = "# web service license requests started";
        private const string StartedLicenseRequestsRate = "# web service license requests started/sec";
        private const string WaitingTimeLicense = "Web service license total waiting time in ms";

        private const string ActiveInformationModelRequests = "# Web service informationmodel requests active";
        private const string StartedInformationModelRequests = "# Web service informationmodel requests started";
        private const string StartedInformationModelRequestsRate = "# Web service informationmodel requests started/sec";
        private const string WaitingTimeInformationModel = "Web service informationmodel total waiting time in ms";

        private const string ActivePreferenceRequests = "# Web service preference requests active";
        private const string StartedPreferenceRequests = "# Web service preference requests started";
        private const string StartedPreferenceRequestsRate = "# Web service preference requests started/sec";
        private const string WaitingTimePreference = "Web service preference total waiting time in ms";

        private const string ActiveUserDirectoryRequests = "# Web service userdirectory requests active";
        private const string StartedUserDirectoryRequests = "# Web service userdirectory requests started";
        private const string StartedUserDirectoryRequestsRate = "# Web service userdirectory requests started/sec";
        private const string WaitingTimeUserDirectory = "Web service userdirectory total waiting time in ms";

        private const string ActiveLibraryRequests = "# Web service library requests active";
        private const string StartedLibraryRequests = "# Web service library requests started";
        private const string StartedLibraryRequestsRate = "# Web service library requests started/sec";
        private const string WaitingTimeLibrary = "Web service library total waiting time in ms";

        private const string ActiveBookmarkRequests = "# Web service bookmark requests active";
        private const string StartedBookmarkRequests = "# Web service bookmark requests started";
        private const string StartedBookmarkRequestsRate = "# Web service bookmark requests started/sec";
        private const string WaitingTimeBookmark = "Web service bookmark total waiting time in ms";

        /// <summary>
        /// The WCF counter names used below are one of these prefixes, a space, and one of the
        /// suffixes All, AnalysisService or AnalysisServiceStreaming. They are written out as full
        /// literals rather than built from these constants.
        /// </summary>
        private const string WcfCalls = "Acc # WCF Calls";
        private const string WcfCallsDuration = "Acc WCF Call duration ms";
        private const string WcfCallsRate = "# WCF Calls/sec";
        private const string WcfCallsOutstanding = "# active WCF Calls";
        private const string WcfCallsPercentOfMax = "WCF Calls % of max active";

        /// <summary>
        /// WcfSetCounters compares the two service names here with the type argument, ignoring
        /// case, to decide which service-specific set of WCF counters to write.
        /// </summary>
        private const string AnalysisService = "AnalysisService";
        private const string All = "All";
        private const string AnalysisServiceStreaming = "AnalysisServiceStreaming";

        /// <summary>
        /// The WCF handles come in three sets of five, one set per suffix. Each WcfSetCounters call
        /// writes the All set and at most one of the two service sets.
        /// </summary>
        private PerformanceCounterValueProducer wcfCallsAnalysisService;
        private PerformanceCounterValueProducer wcfCallsDurationAnalysisService;
        private PerformanceCounterValueProducer wcfCallsOutstandingAnalysisService;
        private PerformanceCounterValueProducer wcfCallsPercentOfMaxAnalysisService;
        private PerformanceCounterValueProducer wcfCallsRateAnalysisService;
        private PerformanceCounterValueProducer wcfCallsAnalysisServiceStreaming;
        private PerformanceCounterValueProducer wcfCallsDurationAnalysisServiceStreaming;
        private PerformanceCounterValueProducer wcfCallsOutstandingAnalysisServiceStreaming;
        private PerformanceCounterValueProducer wcfCallsPercentOfMaxAnalysisServiceStreaming;
        private PerformanceCounterValueProducer wcfCallsRateAnalysisServiceStreaming;
        private PerformanceCounterValueProducer wcfCallsAll;
        private PerformanceCounterValueProducer wcfCallsDurationAll;
        private PerformanceCounterValueProducer wcfCallsOutstandingAll;
        private PerformanceCounterValueProducer wcfCallsPercentOfMaxAll;
        private PerformanceCounterValueProducer wcfCallsRateAll;

        /// <summary>
        /// These handles hold the totals across all request types. Every handle field in this class
        /// stays null until CreateCounters assigns it.
        /// </summary>
        private PerformanceCounterValueProducer failedRequestsCounter;
        private PerformanceCounterValueProducer retriedRequestsCounter;
        private PerformanceCounterValueProducer activeRequestsCounter;
        private PerformanceCounterValueProducer startedRequestsCounter;
        private PerformanceCounterValueProducer startedRequestsRateCounter;
        private PerformanceCounterValueProducer waitingTimeCounter;

        private PerformanceCounterValueProducer activeLicenseRequestsCounter;
        private PerformanceCounterValueProducer startedLicenseRequestsCounter;
        private PerformanceCounterValueProducer startedLicenseRequestsRateCounter;
        private PerformanceCounterValueProducer waitingTimeLicenseCounter;

        private PerformanceCounterValueProducer activeLoginRequestsCounter;
        private PerformanceCounterValueProducer startedLoginRequestsCounter;
        private PerformanceCounterValueProducer startedLoginRequestsRateCounter;
        private PerformanceCounterValueProducer waitingTimeLoginCounter;

        private PerformanceCounterValueProducer activeBookmarkRequestsCounter;
        private PerformanceCounterValueProducer startedBookmarkRequestsCounter;
        private PerformanceCounterValueProducer startedBookmarkRequestsRateCounter;
        private PerformanceCounterValueProducer waitingTimeBookmarkCounter;

        private PerformanceCounterValueProducer activeInformationModelRequestsCounter;
        private PerformanceCounterValueProducer startedInformationModelRequestsCounter;
        private PerformanceCounterValueProducer startedInformationModelRequestsRateCounter;
        private PerformanceCounterValueProducer waitingTimeInformationModelCounter;

        private PerformanceCounterValueProducer activePreferenceRequestsCounter;
        private PerformanceCounterValueProducer startedPreferenceRequestsCounter;
        private PerformanceCounterValueProducer startedPreferenceRequestsRateCounter;
        private PerformanceCounterValueProducer waitingTimePreferenceCounter;

        private PerformanceCounterValueProducer activeLibraryRequestsCounter;
        private PerformanceCounterValueProducer startedLibraryRequestsCounter;
        private PerformanceCounterValueProducer startedLibraryRequestsRateCounter;
        private PerformanceCounterValueProducer waitingTimeLibraryCounter;

        private PerformanceCounterValueProducer activeUserDirectoryRequestsCounter;
        private PerformanceCounterValueProducer startedUserDirectoryRequestsCounter;
        private PerformanceCounterValueProducer startedUserDirectoryRequestsRateCounter;
        private PerformanceCounterValueProducer waitingTimeUserDirectoryCounter;


        /// <summary>
        /// The base object always gets the descriptions for level All, whatever level was passed to
        /// InstallCounters.
        /// </summary>
        public WebServicePerformance(string name)
            : base(name, GetCounterCreationData(AvailabilityLevel.All)) {}

        [DoNotUseOutsideAssembly]
        internal static CounterCreationDataCollectionWrapper GetCounterCreationData(AvailabilityLevel availability) {
            // Levels are compared with >=, so a level also gets the counters of every lower level.
            // This depends on the AvailabilityLevel values being ordered from least to most.
            var counters = new CounterCreationDataCollectionWrapper();
            if (availability >= AvailabilityLevel.Core) {
                // Core adds ten counters: failed, active, started, the started rate and the
                // waiting time for all requests, plus the five WCF counters with the All suffix.
                counters.Add(new EltenoCounterCreationData("# web service requests failed", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData("# web service requests active", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData("# web service requests started", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(StartedRequestsRate, EltenoPerformanceCounterType.RatePerSecond));
                counters.Add(new EltenoCounterCreationData("web service total waiting time in ms", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData("Acc # WCF Calls All", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData("Acc WCF Call duration ms All", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData("# active WCF Calls All", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData("WCF Calls % of max active All", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData("# WCF Calls/sec All", EltenoPerformanceCounterType.RatePerSecond));
                }
            if (availability >= AvailabilityLevel.Extended) {
                // Extended adds thirty-nine counters: the ten service-specific WCF counters, the
                // retries counter, and four counters for each of the seven request types.
                counters.Add(new EltenoCounterCreationData("Acc # WCF Calls AnalysisService", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData("Acc WCF Call duration ms AnalysisService", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData("# active WCF Calls AnalysisService", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData("WCF Calls % of max active AnalysisService", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData("# WCF Calls/sec AnalysisService", EltenoPerformanceCounterType.RatePerSecond));
                counters.Add(new EltenoCounterCreationData("Acc # WCF Calls AnalysisServiceStreaming", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData("Acc WCF Call duration ms AnalysisServiceStreaming", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData("# active WCF Calls AnalysisServiceStreaming", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData("WCF Calls % of max active AnalysisServiceStreaming", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData("# WCF Calls/sec AnalysisServiceStreaming", EltenoPerformanceCounterType.RatePerSecond));
                // The retries counter is in this set, not with the Core totals such as failed
                // requests.
                counters.Add(new EltenoCounterCreationData("# web service requests retries", EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(ActiveLoginRequests, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(StartedLoginRequests, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(StartedLoginRequestsRate, EltenoPerformanceCounterType.RatePerSecond));
                counters.Add(new EltenoCounterCreationData(WaitingTimeLogin, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(ActiveLicenseRequests, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(StartedLicenseRequests, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(StartedLicenseRequestsRate, EltenoPerformanceCounterType.RatePerSecond));
                counters.Add(new EltenoCounterCreationData(WaitingTimeLicense, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(ActiveLibraryRequests, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(StartedLibraryRequests, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(StartedLibraryRequestsRate, EltenoPerformanceCounterType.RatePerSecond));
                counters.Add(new EltenoCounterCreationData(WaitingTimeLibrary, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(ActiveBookmarkRequests, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(StartedBookmarkRequests, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(StartedBookmarkRequestsRate, EltenoPerformanceCounterType.RatePerSecond));
                counters.Add(new EltenoCounterCreationData(WaitingTimeBookmark, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(ActiveUserDirectoryRequests, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(StartedUserDirectoryRequests, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(StartedUserDirectoryRequestsRate, EltenoPerformanceCounterType.RatePerSecond));
                counters.Add(new EltenoCounterCreationData(WaitingTimeUserDirectory, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(ActiveInformationModelRequests, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(StartedInformationModelRequests, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(StartedInformationModelRequestsRate, EltenoPerformanceCounterType.RatePerSecond));
                counters.Add(new EltenoCounterCreationData(WaitingTimeInformationModel, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(ActivePreferenceRequests, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(StartedPreferenceRequests, EltenoPerformanceCounterType.Count));
                counters.Add(new EltenoCounterCreationData(StartedPreferenceRequestsRate, EltenoPerformanceCounterType.RatePerSecond));
                counters.Add(new EltenoCounterCreationData(WaitingTimePreference, EltenoPerformanceCounterType.Count));
            }
            // Each call builds a new collection, so the collection built for the constructor and
            // the one built for InstallCounters are separate objects.
            return counters;
        }

        [DoNotUseOutsideAssembly]
        internal void CreateCounters() {
            // The active counter is created first, without an existence flag, and its lookup sets
            // CategoryExists. Every later call reuses that result instead of checking the category
            // again. Moving another creation above this line would pass whatever CategoryExists
            // held before.
            activeRequestsCounter = CreatePerformanceCounter("# web service requests active");
            CategoryExists = activeRequestsCounter.CategoryExists;
            failedRequestsCounter = CreatePerformanceCounter("# web service requests failed", CategoryExists);
            retriedRequestsCounter = CreatePerformanceCounter("# web service requests retries", CategoryExists);
            startedRequestsCounter = CreatePerformanceCounter("# web service requests started", CategoryExists);
            startedRequestsRateCounter = CreatePerformanceCounter(StartedRequestsRate, CategoryExists);
            waitingTimeCounter = CreatePerformanceCounter("web service total waiting time in ms", CategoryExists);

            activeLicenseRequestsCounter = CreatePerformanceCounter(ActiveLicenseRequests, CategoryExists);
            startedLicenseRequestsCounter = CreatePerformanceCounter(StartedLicenseRequests, CategoryExists);
            startedLicenseRequestsRateCounter = CreatePerformanceCounter(StartedLicenseRequestsRate, CategoryExists);
            waitingTimeLicenseCounter = CreatePerformanceCounter(WaitingTimeLicense, CategoryExists);

            activeLoginRequestsCounter = CreatePerformanceCounter(ActiveLoginRequests, CategoryExists);
            startedLoginRequestsCounter = CreatePerformanceCounter(StartedLoginRequests, CategoryExists);
            startedLoginRequestsRateCounter = CreatePerformanceCounter(StartedLoginRequestsRate, CategoryExists);
            waitingTimeLoginCounter = CreatePerformanceCounter(WaitingTimeLogin, CategoryExists);

            activeBookmarkRequestsCounter = CreatePerformanceCounter(ActiveBookmarkRequests, CategoryExists);
            startedBookmarkRequestsCounter = CreatePerformanceCounter(StartedBookmarkRequests, CategoryExists);
            startedBookmarkRequestsRateCounter = CreatePerformanceCounter(StartedBookmarkRequestsRate, CategoryExists);
            waitingTimeBookmarkCounter = CreatePerformanceCounter(WaitingTimeBookmark, CategoryExists);

            wcfCallsAll = CreatePerformanceCounter("Acc # WCF Calls All", CategoryExists);
            wcfCallsAnalysisService = CreatePerformanceCounter("Acc # WCF Calls AnalysisService", CategoryExists);
            wcfCallsAnalysisServiceStreaming = CreatePerformanceCounter("Acc # WCF Calls AnalysisServiceStreaming",CategoryExists);
            wcfCallsDurationAll = CreatePerformanceCounter("Acc WCF Call duration ms All", CategoryExists);
            wcfCallsDurationAnalysisService = CreatePerformanceCounter("Acc WCF Call duration ms AnalysisService",CategoryExists);
            wcfCallsDurationAnalysisServiceStreaming = CreatePerformanceCounter("Acc WCF Call duration ms AnalysisServiceStreaming",CategoryExists);
            wcfCallsOutstandingAll = CreatePerformanceCounter("# active WCF Calls All", CategoryExists);
            wcfCallsOutstandingAnalysisService = CreatePerformanceCounter("# active WCF Calls AnalysisService",CategoryExists);
            wcfCallsOutstandingAnalysisServiceStreaming = CreatePerformanceCounter("# active WCF Calls AnalysisServiceStreaming",CategoryExists);
            wcfCallsPercentOfMaxAll = CreatePerformanceCounter("WCF Calls % of max active All", CategoryExists);
            wcfCallsPercentOfMaxAnalysisService = CreatePerformanceCounter("WCF Calls % of max active AnalysisService",CategoryExists);
            wcfCallsPercentOfMaxAnalysisServiceStreaming = CreatePerformanceCounter("WCF Calls % of max active AnalysisServiceStreaming",CategoryExists);
            wcfCallsRateAnalysisService = CreatePerformanceCounter("# WCF Calls/sec AnalysisService",CategoryExists);
            wcfCallsRateAnalysisServiceStreaming = CreatePerformanceCounter("# WCF Calls/sec AnalysisServiceStreaming",CategoryExists);
            wcfCallsRateAll = CreatePerformanceCounter("# WCF Calls/sec All", CategoryExists);
            
            activeLibraryRequestsCounter = CreatePerformanceCounter(ActiveLibraryRequests, CategoryExists);
            startedLibraryRequestsCounter = CreatePerformanceCounter(StartedLibraryRequests, CategoryExists);
            startedLibraryRequestsRateCounter = CreatePerformanceCounter(StartedLibraryRequestsRate, CategoryExists);
            waitingTimeLibraryCounter = CreatePerformanceCounter(WaitingTimeLibrary, CategoryExists);

            activeUserDirectoryRequestsCounter = CreatePerformanceCounter(ActiveUserDirectoryRequests, CategoryExists);
            startedUserDirectoryRequestsCounter = CreatePerformanceCounter(StartedUserDirectoryRequests, CategoryExists);
            startedUserDirectoryRequestsRateCounter = CreatePerformanceCounter(StartedUserDirectoryRequestsRate, CategoryExists);
            waitingTimeUserDirectoryCounter = CreatePerformanceCounter(WaitingTimeUserDirectory, CategoryExists);

            activeInformationModelRequestsCounter = CreatePerformanceCounter(ActiveInformationModelRequests, CategoryExists);
            startedInformationModelRequestsCounter = CreatePerformanceCounter(StartedInformationModelRequests, CategoryExists);
            startedInformationModelRequestsRateCounter = CreatePerformanceCounter(StartedInformationModelRequestsRate, CategoryExists);
            waitingTimeInformationModelCounter = CreatePerformanceCounter(WaitingTimeInformationModel, CategoryExists);

            activePreferenceRequestsCounter = CreatePerformanceCounter(ActivePreferenceRequests, CategoryExists);
            startedPreferenceRequestsCounter = CreatePerformanceCounter(StartedPreferenceRequests, CategoryExists);
            startedPreferenceRequestsRateCounter = CreatePerformanceCounter(StartedPreferenceRequestsRate, CategoryExists);
            waitingTimePreferenceCounter = CreatePerformanceCounter(WaitingTimePreference, CategoryExists);
            
            // This is set last, so Collect starts returning real statistics only after every
            // handle above has been assigned.
            countersInstalled = true;
        }

        /// <summary>
        /// Adds one to the retries count. Before CreateCounters the handle is null and the call
        /// does nothing.
        /// </summary>
        public void WebServiceRetry() {
            if(retriedRequestsCounter != null)
                retriedRequestsCounter.Increment();
        }

        /// <summary>
        /// Adds one to the failed count, with the same null check as retries.
        /// </summary>
        public void WebServiceFailed() {
            if(failedRequestsCounter != null)
                failedRequestsCounter.Increment();
        }

        /// <summary>
        /// Returns the outstanding WCF call count that WcfSetCounters last wrote to the All set,
        /// cast to int. Before CreateCounters it returns 0.
        /// </summary>
        public int OutstandingWcfCalls {
            get {
                return wcfCallsOutstandingAll != null ? (int) wcfCallsOutstandingAll.RawValue : 0;
            }
        }
        /// <summary>
        /// All numeric arguments are running totals kept by the caller and are written as raw
        /// values, not added. Only the rate counters are incremented, and only when isStart is
        /// true. A type that matches neither service name updates only the All set, and a null type
        /// throws at the first comparison.
        /// </summary>
        public void WcfSetCounters(string type, int maxConcurrentWebServiceCalls, long outstanding, long count, long duration,
            long outstandingService, long countService, long durationService, bool isStart) {
            if(wcfCallsAll != null)
                wcfCallsAll.RawValue = count;
            if(wcfCallsDurationAll != null)
                wcfCallsDurationAll.RawValue = duration;
            if(wcfCallsOutstandingAll != null)
                wcfCallsOutstandingAll.RawValue = outstanding;
            if(wcfCallsPercentOfMaxAll != null)
                wcfCallsPercentOfMaxAll.RawValue = (long)(100d*outstanding/maxConcurrentWebServiceCalls);
            // The rate counters count only starts, so a call with isStart false, such as one
            // reporting a finished call, leaves the per-second figure unchanged.
            if (isStart && wcfCallsRateAll != null)
                wcfCallsRateAll.Increment();
            
            if (type.Equals(AnalysisService, StringComparison.OrdinalIgnoreCase)) {
                if (wcfCallsAnalysisService != null)
                    wcfCallsAnalysisService.RawValue = countService;
                if (wcfCallsDurationAnalysisService != null)
                    wcfCallsDurationAnalysisService.RawValue = durationService;
                if (wcfCallsOutstandingAnalysisService != null)
                    wcfCallsOutstandingAnalysisService.RawValue = outstandingService;
                if (wcfCallsPercentOfMaxAnalysisService != null)
                    wcfCallsPercentOfMaxAnalysisService.RawValue = (long)(100d*outstandingService/maxConcurrentWebServiceCalls);
                if (isStart && wcfCallsRateAnalysisService != null)
                    wcfCallsRateAnalysisService.Increment();
            } else if (type.Equals(AnalysisServiceStreaming, StringComparison.OrdinalIgnoreCase)) {
                if (wcfCallsAnalysisServiceStreaming != null)
                    wcfCallsAnalysisServiceStreaming.RawValue = countService;
                if (wcfCallsDurationAnalysisServiceStreaming != null)
                    wcfCallsDurationAnalysisServiceStreaming.RawValue = durationService;
                if (wcfCallsOutstandingAnalysisServiceStreaming != null)
                    wcfCallsOutstandingAnalysisServiceStreaming.RawValue = outstandingService;
                if (wcfCallsPercentOfMaxAnalysisServiceStreaming != null)
                    wcfCallsPercentOfMaxAnalysisServiceStreaming.RawValue = (long)(100d * outstandingService / maxConcurrentWebServiceCalls);
                if (isStart && wcfCallsRateAnalysisServiceStreaming != null)
                    wcfCallsRateAnalysisServiceStreaming.Increment();
            }
        }
        
        /// <summary>
        /// The caller should dispose the returned object exactly once when the request ends,
        /// usually through using. Before CreateCounters finishes, this returns the shared no-op
        /// object. A request started in that window is never counted, so its Dispose cannot lower
        /// counters it never raised.
        /// </summary>
        public IDisposable Collect(RequestType type) {
            if(!countersInstalled)
                return NoStatistics.Instance;

            IDisposable statistics = new Statistics(this, type);
            return statistics;
        }
        #region Inner classes

        /// <summary>
        /// Each instance stands for one request in progress. The constructor raises the per-type
        /// and total started, rate and active counters, and Dispose lowers the active counts and
        /// adds the elapsed time.
        /// </summary>
        private class Statistics : IDisposable {
            private readonly int ticks;
            private readonly WebServicePerformance wsp;
            private readonly RequestType type;

            public Statistics(WebServicePerformance wsp, RequestType type) {
                this.wsp = wsp;
                // Environment.TickCount is an int count of milliseconds since the system started,
                // and it wraps around. In an unchecked context, the subtraction in Dispose still
                // gives the correct elapsed time across a wrap, as long as the interval is shorter
                // than about 24.9 days.
                ticks = Environment.TickCount;
                this.type = type;

                // The switch has no default branch, so a value with no case leaves every per-type
                // counter unchanged, the same as the empty Other case.
                switch (type)
                {
                    case RequestType.License:
                        wsp.startedLicenseRequestsCounter?.Increment();
                        wsp.startedLicenseRequestsRateCounter?.Increment();
                        wsp.activeLicenseRequestsCounter?.Increment();
                        break;
                    case RequestType.Login:
                        wsp.startedLoginRequestsCounter?.Increment();
                        wsp.startedLoginRequestsRateCounter?.Increment();
                        wsp.activeLoginRequestsCounter?.Increment();
                        break;
                    case RequestType.UserDirectory:
                        wsp.startedUserDirectoryRequestsCounter?.Increment();
                        wsp.startedUserDirectoryRequestsRateCounter?.Increment();
                        wsp.activeUserDirectoryRequestsCounter?.Increment();
                        break;
                    case RequestType.InformationModel:
                        wsp.startedInformationModelRequestsCounter?.Increment();
                        wsp.startedInformationModelRequestsRateCounter?.Increment();
                        wsp.activeInformationModelRequestsCounter?.Increment();
                        break;
                    case RequestType.Preference:
                        wsp.startedPreferenceRequestsCounter?.Increment();
                        wsp.startedPreferenceRequestsRateCounter?.Increment();
                        wsp.activePreferenceRequestsCounter?.Increment();
                        break;
                    case RequestType.Bookmark:
                        wsp.startedBookmarkRequestsCounter?.Increment();
                        wsp.startedBookmarkRequestsRateCounter?.Increment();
                        wsp.activeBookmarkRequestsCounter?.Increment();
                        break;
                    case RequestType.Library:
                        wsp.startedLibraryRequestsCounter?.Increment();
                        wsp.startedLibraryRequestsRateCounter?.Increment();
                        wsp.activeLibraryRequestsCounter?.Increment();
                        break;
                    case RequestType.Other:
                        break;
                }

                // The totals are raised for every request, whatever its type, so they include
                // requests of types that have no group of their own.
                wsp.startedRequestsCounter?.Increment();
                wsp.startedRequestsRateCounter?.Increment();
                wsp.activeRequestsCounter?.Increment();
            }

            /// <summary>
            /// A second call would lower the active counts again and add the time again, so each
            /// instance must be disposed exactly once.
            /// </summary>
            public void Dispose() {
                // Example: a request started at tick 1000 and disposed at tick 1450 adds 450 ms to
                // its per-type waiting time and to the total waiting time.
                int timeUsed = Environment.TickCount - ticks;

                // The type saved by the constructor is used here, so Dispose changes the same
                // per-type group that the constructor raised.
                switch (type) {
                    case RequestType.Login:
                        wsp.waitingTimeLoginCounter?.IncrementBy(timeUsed);
                        wsp.activeLoginRequestsCounter?.Decrement();
                        break;
                    case RequestType.License:
                        wsp.waitingTimeLicenseCounter?.IncrementBy(timeUsed);
                        wsp.activeLicenseRequestsCounter?.Decrement();
                        break;
                    case RequestType.UserDirectory:
                        wsp.waitingTimeUserDirectoryCounter?.IncrementBy(timeUsed);
                        wsp.activeUserDirectoryRequestsCounter?.Decrement();
                        break;
                    case RequestType.InformationModel:
                        wsp.waitingTimeInformationModelCounter?.IncrementBy(timeUsed);
                        wsp.activeInformationModelRequestsCounter?.Decrement();
                        break;
                    case RequestType.Preference:
                        wsp.waitingTimePreferenceCounter?.IncrementBy(timeUsed);
                        wsp.activePreferenceRequestsCounter?.Decrement();
                        break;
                    case RequestType.Library:
                        wsp.waitingTimeLibraryCounter?.IncrementBy(timeUsed);
                        wsp.activeLibraryRequestsCounter?.Decrement();
                        break;
                    case RequestType.Bookmark:
                        wsp.waitingTimeBookmarkCounter?.IncrementBy(timeUsed);
                        wsp.activeBookmarkRequestsCounter?.Decrement();
                        break;
                    case RequestType.Other:
                        break;
                }

                // This mirrors the total increments in the constructor, so the active total counts
                // requests whose Statistics object has not yet been disposed.
                wsp.waitingTimeCounter?.IncrementBy(timeUsed);
                wsp.activeRequestsCounter?.Decrement();
            }
        }

        /// <summary>
        /// A single shared instance with an empty Dispose. Collect returns it while the counters
        /// are not installed, so callers keep the same using pattern without allocating anything or
        /// touching any counter.
        /// </summary>
        private class NoStatistics : IDisposable {
            private static readonly NoStatistics No = new NoStatistics();

            public void Dispose() {}

            public static IDisposable Instance {
                get {
                    return No;
                }
            }
        }
        #endregion
    }
}
