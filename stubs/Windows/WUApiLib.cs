// Stand-in for WUApiLib, the Windows Update agent. Pending updates are the machine description's
// "pendingUpdates" (title, isDownloaded, browseOnly, isHidden) and the history its
// "installedUpdates" (title, date, and the names of operation and resultCode, by default
// uoInstallation and orcSucceeded) (Stubs.Machine).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Stubs;

namespace WUApiLib
{
    public enum ServerSelection
    {
        ssDefault = 0,
        ssManagedServer,
        ssWindowsUpdate,
        ssOthers,
    }

    public enum OperationResultCode
    {
        orcNotStarted = 0,
        orcInProgress,
        orcSucceeded,
        orcSucceededWithErrors,
        orcFailed,
        orcAborted,
    }

    public enum UpdateOperation
    {
        uoInstallation = 1,
        uoUninstallation,
    }

    public interface IUpdate
    {
        string Title { get; }
        bool IsDownloaded { get; }
        bool IsHidden { get; }
    }

    public interface IUpdate3 : IUpdate
    {
        bool BrowseOnly { get; }
    }

    public interface IUpdateHistoryEntry
    {
        string Title { get; }
        DateTime Date { get; }
        UpdateOperation Operation { get; }
        OperationResultCode ResultCode { get; }
    }

    public class UpdateCollection : List<IUpdate3>
    {
    }

    public interface ISearchResult
    {
        OperationResultCode ResultCode { get; }
        UpdateCollection Updates { get; }
    }

    public interface ISearchJob
    {
        void RequestAbort();
    }

    public interface ISearchCompletedCallbackArgs
    {
    }

    public interface ISearchCompletedCallback
    {
        void Invoke(ISearchJob searchJob, ISearchCompletedCallbackArgs callbackArgs);
    }

    public interface IUpdateSearcher
    {
        bool Online { get; set; }
        bool IncludePotentiallySupersededUpdates { get; set; }
        ServerSelection ServerSelection { get; set; }
        ISearchResult Search(string criteria);
        ISearchJob BeginSearch(string criteria, object onCompleted, object state);
        ISearchResult EndSearch(ISearchJob searchJob);
        int GetTotalHistoryCount();
        List<IUpdateHistoryEntry> QueryHistory(int startIndex, int count);
    }

    public interface UpdateSearcher : IUpdateSearcher
    {
    }

    public class UpdateSession
    {
        public IUpdateSearcher CreateUpdateSearcher()
        {
            return new UpdateSearcherClass();
        }
    }

    public class UpdateSearcherClass : UpdateSearcher
    {
        private class Update : IUpdate3, IUpdateHistoryEntry
        {
            public string Title { get; set; }
            public bool IsDownloaded { get; set; }
            public bool IsHidden { get; set; }
            public bool BrowseOnly { get; set; }
            public DateTime Date { get; set; }
            public UpdateOperation Operation { get; set; }
            public OperationResultCode ResultCode { get; set; }
        }

        private class SearchResult : ISearchResult, ISearchCompletedCallbackArgs
        {
            public OperationResultCode ResultCode { get; set; }
            public UpdateCollection Updates { get; set; }
        }

        private class SearchJob : ISearchJob
        {
            public bool Aborted { get; private set; }
            public Task<SearchResult> Search { get; set; }

            public void RequestAbort()
            {
                Aborted = true;
            }
        }

        /// <summary>
        /// These are stored only. Search always reads the description whatever they hold, while the
        /// agent uses them to choose the server and the set of updates.
        /// </summary>
        public bool Online { get; set; }
        public bool IncludePotentiallySupersededUpdates { get; set; }
        public ServerSelection ServerSelection { get; set; }

        /// <summary>
        /// The pending updates; "IsHidden=0" in the criteria leaves the hidden ones out.
        /// </summary>
        public ISearchResult Search(string criteria)
        {
            var updates = new UpdateCollection();
            foreach (var update in Machine.List("pendingUpdates"))
            {
                var pending = new Update
                {
                    Title = (string)update["title"],
                    IsDownloaded = (bool?)update["isDownloaded"] ?? false,
                    IsHidden = (bool?)update["isHidden"] ?? false,
                    BrowseOnly = (bool?)update["browseOnly"] ?? false,
                };
                // Apart from IsHidden=0 with spaces removed, the criteria are ignored. For
                // example, "IsInstalled=0 and Type='Software'" returns every pending update,
                // hidden ones included. The agent evaluates the whole criteria string.
                if (!(pending.IsHidden && criteria.Replace(" ", "").Contains("IsHidden=0")))
                {
                    updates.Add(pending);
                }
            }
            return new SearchResult { ResultCode = OperationResultCode.orcSucceeded, Updates = updates };
        }

        public ISearchJob BeginSearch(string criteria, object onCompleted, object state)
        {
            var job = new SearchJob();
            job.Search = Task.Run(() => (SearchResult)Search(criteria));
            job.Search.ContinueWith(t => (onCompleted as ISearchCompletedCallback)?.Invoke(job, t.Result));
            return job;
        }

        public ISearchResult EndSearch(ISearchJob searchJob)
        {
            var job = (SearchJob)searchJob;
            return job.Aborted ? new SearchResult { ResultCode = OperationResultCode.orcAborted, Updates = new UpdateCollection() } : job.Search.Result;
        }

        public int GetTotalHistoryCount()
        {
            return Machine.List("installedUpdates").Count;
        }

        public List<IUpdateHistoryEntry> QueryHistory(int startIndex, int count)
        {
            return Machine.List("installedUpdates").Skip(startIndex).Take(count)
                .Select(update => (IUpdateHistoryEntry)new Update
                {
                    Title = (string)update["title"],
                    Date = (DateTime)update["date"],
                    Operation = (UpdateOperation)Enum.Parse(typeof(UpdateOperation), (string)update["operation"] ?? "uoInstallation"),
                    ResultCode = (OperationResultCode)Enum.Parse(typeof(OperationResultCode), (string)update["resultCode"] ?? "orcSucceeded"),
                }).ToList();
        }
    }
}
