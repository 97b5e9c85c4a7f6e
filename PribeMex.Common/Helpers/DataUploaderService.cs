using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using PribeMex.Common.RestClient;
using PribeMex.Lib.Dto;

namespace PribeMex.Common.Helpers
{
    /// <summary>
    /// Uploads queued data sets one after another on a background thread while the caller goes on
    /// building more. Each set's models go to its endpoint under its extract log's crawl key, then
    /// the log itself, which tells the server the crawl's data drop.
    /// </summary>
    public class DataUploaderService
    {
        private const string ExtractLogEndPoint = "rvtExtractLogs";
        private readonly IItemsAsync _itemsAsync;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly SourceFileModel _baseSourceFile;
        private readonly Queue<BuiltDataSet> _queue = new Queue<BuiltDataSet>();
        private readonly object _lock = new object();
        private bool _running;
        private bool _busy;
        private int _remaining;
        private ExceptionDispatchInfo _error;

        /// <summary>
        /// Raised on the upload thread with the item count of each chunk uploaded.
        /// </summary>
        public event Action<int> ProgressIncrement;

        /// <summary>
        /// Database and project are the base source file's; each set's own source file gives its
        /// file id.
        /// </summary>
        public DataUploaderService(IItemsAsync itemsAsync, CancellationTokenSource cancellationTokenSource, SourceFileModel baseSourceFile)
        {
            _itemsAsync = itemsAsync;
            _cancellationTokenSource = cancellationTokenSource;
            _baseSourceFile = baseSourceFile;
        }

        public void Start()
        {
            _running = true;
            new Thread(Run) { IsBackground = true, Name = nameof(DataUploaderService) }.Start();
        }

        /// <summary>
        /// Ends the upload thread once the set in flight, if any, is done.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                _running = false;
                Monitor.PulseAll(_lock);
            }
        }

        public void AddItem(BuiltDataSet dataSet)
        {
            lock (_lock)
            {
                _queue.Enqueue(dataSet);
                Interlocked.Add(ref _remaining, dataSet.Models.Count + 1);
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// The items, models and extract logs, not yet uploaded.
        /// </summary>
        public int GetApproxUploadRemainingSize()
        {
            return _remaining;
        }

        /// <summary>
        /// True once the queue is empty and no set is in flight; throws the error that ended the
        /// uploads, if any.
        /// </summary>
        public bool IsComplete()
        {
            lock (_lock)
            {
                _error?.Throw();
                return _queue.Count == 0 && !_busy;
            }
        }

        private void Run()
        {
            while (true)
            {
                BuiltDataSet dataSet;
                lock (_lock)
                {
                    while (_running && _queue.Count == 0 && !_cancellationTokenSource.IsCancellationRequested)
                    {
                        Monitor.Wait(_lock, 500);
                    }

                    // A stopped or cancelled upload drops what is still queued, so IsComplete turns
                    // true.
                    if (!_running || _cancellationTokenSource.IsCancellationRequested)
                    {
                        DropQueue();
                        return;
                    }

                    dataSet = _queue.Dequeue();
                    _busy = true;
                }

                try
                {
                    Upload(dataSet);
                }
                catch (Exception e)
                {
                    lock (_lock)
                    {
                        _error = ExceptionDispatchInfo.Capture(e);
                        _running = false;
                    }
                }
                finally
                {
                    lock (_lock)
                    {
                        _busy = false;
                    }
                }
            }
        }

        private void DropQueue()
        {
            _queue.Clear();
            _remaining = 0;
        }

        private void Upload(BuiltDataSet dataSet)
        {
            var fileId = dataSet.SourceFileModel.Id;
            var crawlKey = dataSet.ExtractLogModel.RvtCrawlKey;
            _itemsAsync.UploadItems(_baseSourceFile.DatabaseId, _baseSourceFile.ProjectId, fileId, crawlKey,
                Uploaded, dataSet.Models, dataSet.EndPoint, _cancellationTokenSource);
            _itemsAsync.UploadItems(_baseSourceFile.DatabaseId, _baseSourceFile.ProjectId, fileId, crawlKey,
                Uploaded, new List<RvtExtractLogModel> { dataSet.ExtractLogModel }, ExtractLogEndPoint, _cancellationTokenSource);
        }

        private void Uploaded(int count)
        {
            Interlocked.Add(ref _remaining, -count);
            ProgressIncrement?.Invoke(count);
        }
    }
}
