/*
 * Wraps one System.Diagnostics.EventLog instance for a chosen log and source. The LogName and
 * SourceName setters keep the local fields and that instance in step. Create registers the source,
 * Write adds entries, and Clear and Delete remove records or the whole log. Every system call is
 * wrapped so that failures become false or are silently ignored, and no exception reaches the
 * caller. LogName has to be set before Write does anything.
 */
using System.Diagnostics;

namespace Net.Core.SystemEx
{
    /**************************************
     * How to use to write log message to
     * system EventLog
     * ***********************************/
    public class EventLogHandler
    {
        #region Private Fields

        /// <summary>
        /// The source and log names are kept here as well so the existence checks can test them
        /// without reading back from log.
        /// </summary>
        private string srcName;
        private string logName;
        private EventLog log;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// 小心使用，有Create會覆蓋原本設定
        /// </summary>
        public EventLogHandler()
        {
            srcName = string.Empty;
            logName = string.Empty;
            // Both names start out empty, so the instance is unbound until LogName and SourceName
            // are set.
            log = new EventLog();
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// 設定LogName，會依照此log註冊SrcName，自動進行Source註冊
        /// </summary>
        public string LogName
        {
            get
            {
                return logName;
            }
            set
            {
                logName = value;
                // Binding the log name to the instance decides which log Clear and WriteEntry act
                // on.
                log.Log = logName;
            }
        }

        /// <summary>
        /// 設定SrcName，會依照此SrcName進行Source註冊
        /// </summary>
        public string SourceName
        {
            get
            {
                return srcName;
            }
            set
            {
                srcName = value;
                // WriteEntry records entries under this source name.
                log.Source = srcName;
            }
        }

        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// 依照指定的SourceName註冊Source，若有指定logName，也會一併創建Log；
        /// </summary>
        /// <returns></returns>
        public bool Create()
        {
            // Returns false when the source is already registered; an error during the check
            // counts as not registered, so creation is still tried.
            if (SourceExists())
                return false;

            try
            {
                // With an empty logName the platform registers the source in the Application log;
                // a failure, such as missing rights, returns false.
                EventLog.CreateEventSource(srcName, logName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 檢查OS中SourceName是否已存在
        /// </summary>
        /// <returns></returns>
        public bool CheckExist()
        {
            return SourceExists();
        }

        /// <summary>
        /// 清空現在LogName中所儲存的Log記錄
        /// </summary>
        public void Clear()
        {
            try
            {
                // Any failure to clear, such as a log that does not exist, is ignored.
                log.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 刪除SourceName中所有與LogName相關的訊息，並移除Log與Source。
        /// </summary>
        public void Delete()
        {
            try
            {
                // EventLog.Delete removes the whole log with its records and the sources
                // registered to it, not only this instance's source.
                if (LogExists())
                    EventLog.Delete(logName);
            }
            catch
            {
            }
        }

        #endregion Public Methods

        #region Private Methods

        private bool LogNameExists()
        {
            return !string.IsNullOrEmpty(logName);
        }

        private bool LogExists()
        {
            try
            {
                // An error while checking counts as the log being absent.
                return EventLog.Exists(logName);
            }
            catch
            {
                return false;
            }
        }

        private bool SourceNameExists()
        {
            return !string.IsNullOrEmpty(srcName);
        }

        private bool SourceExists()
        {
            try
            {
                return EventLog.SourceExists(srcName);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Write System Log，先確認需要的物件是否已存在，若不存在則直接跳出
        /// </summary>
        /// <param name="message">Log內容</param>
        /// <param name="type">EventLogEntryType類型</param>
        /// <param name="eventID">EventID</param>
        public void Write(string message, EventLogEntryType type, int eventID)
        {
            // Does nothing unless a log name is set and that log exists; the source is not checked
            // here.
            if (!LogNameExists() || !LogExists())
                return;

            try
            {
                log.WriteEntry(message, type, eventID);
            }
            catch
            {
            }
        }

        #endregion Private Methods
    }
}
