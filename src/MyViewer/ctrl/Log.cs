/*
 * Stores, for each opened path, the last viewed index and time in an XML file next to the
 * executable. Each call re-reads the whole file, with no cache. AddIndexToLog loads the list,
 * updates or appends the record, and rewrites the file. SaveLogXml keeps only the 20 most recently
 * opened records. GetIndexFromLog searches the same loaded list and falls back to 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace MyViewer.ctrl
{
    /// <summary>
    /// ログの構造体です。
    /// </summary>
    [Serializable]
    public class LogStruct
    {
        /// <summary>
        /// ファイルパスです。
        /// </summary>
        public string FilePath;
        /// <summary>
        /// フォルダ内のインデックスです。
        /// </summary>
        public int Index;
        /// <summary>
        /// 最終読込日時です。
        /// </summary>
        public DateTime? lastOpenDateTime = null;
    }

    /// <summary>
    /// ログを扱うクラスです。
    /// </summary>
    class Log
    {
        /// <summary>
        /// ログを最大何件保持するかです。
        /// </summary>
        static readonly int _maxLogRecordCount = 20;

        /// <summary>
        /// ログファイルの場所です。
        /// </summary>
        static readonly string _logFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\MyViewerLog.xml";
        /// <summary>
        /// ログファイルのパスです。
        /// </summary>
        public static string LogFilePath 
        {
            // The path is the directory of the running assembly joined with "\MyViewerLog.xml",
            // and is fixed for the process.
            get { return _logFilePath; }
        }

        /// <summary>
        /// ログファイルを読込みます。
        /// </summary>
        /// <returns></returns>
        public static List<LogStruct> LoadLogXml()
        {
            try
            {
                var logList = new List<LogStruct>();
                // A missing file is not an error, and gives an empty list.
                if (File.Exists(LogFilePath))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<LogStruct>));
                    using (var fileStream = new FileStream(LogFilePath, FileMode.Open))
                    {
                        // The list is sorted oldest first by time, with records without a time
                        // first and ties broken by path.
                        logList = ((List<LogStruct>)serializer.Deserialize(fileStream))
                            .OrderBy(dat => dat.lastOpenDateTime)
                            .ThenBy(dat => dat.FilePath)
                            .ToList();
                    }
                }
                return logList;
            }
            catch(Exception)
            {
                // Any read or parse failure gives null rather than an empty list, so callers must
                // check for null.
                return null;
            }
        }


        /// <summary>
        /// ログファイルから場所を取得します。
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static int GetIndexFromLog(string filePath)
        {
            var logList = LoadLogXml();
            if (logList != null)
            {
                foreach (var log in logList)
                {
                    // The path match is exact and case-sensitive; if several records share a path,
                    // the first in the loaded sort order wins.
                    if (log.FilePath == filePath)
                    {
                        return log.Index;
                    }
                }
            }

            // Zero means "start at the first image", both for unknown paths and for an unreadable
            // log.
            return 0;
        }

        /// <summary>
        /// ログファイルに場所を追加します。
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileIndex"></param>
        /// <returns></returns>
        public static bool AddIndexToLog(string filePath, int fileIndex)
        {
            // A null or empty path counts as success and leaves the file untouched.
            if (string.IsNullOrEmpty(filePath))
            {
                return true;
            }

            var logList = LoadLogXml();
            // An unreadable log is replaced by a fresh list, so saving overwrites the damaged file
            // with this one record.
            if (logList == null)
            {
                logList = new List<LogStruct>();
            }

            var isFound = false;
            foreach (var log in logList)
            {
                if (log.FilePath == filePath)
                {
                    log.Index = fileIndex;
                    log.lastOpenDateTime = DateTime.Now;               
                    isFound = true;
                    break;
                }
            }

            // A new path is appended with the current time, which makes it the newest record, so
            // it survives the trim in SaveLogXml.
            if (!isFound)
            {
                var addLog = new LogStruct();
                addLog.FilePath = filePath;
                addLog.Index = fileIndex;
                addLog.lastOpenDateTime = DateTime.Now;

                logList.Add(addLog);
            }

            // The result is whatever SaveLogXml returns, which is false when writing fails.
            return SaveLogXml(logList);
        }

        /// <summary>
        /// ログを保存します。
        /// </summary>
        /// <param name="logList"></param>
        /// <returns></returns>
        static bool SaveLogXml(List<LogStruct> logList)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<LogStruct>));
                // FileMode.Create empties any existing file before the new list is written.
                using (FileStream fileStream = new FileStream(LogFilePath, FileMode.Create))
                {
                    if (fileStream.CanWrite)
                    {
                        // Newest first, then the first 20 are kept; with 21 records, the one
                        // opened longest ago is dropped.
                        var saveList = logList
                            .OrderByDescending(dat => dat.lastOpenDateTime)
                            .ThenBy(dat => dat.FilePath)
                            .Take(_maxLogRecordCount)
                            .ToList();
                        serializer.Serialize(fileStream, saveList);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                // Any serialization or file error is reported as false, not thrown.
                return false;
            }

        }
    }
}
