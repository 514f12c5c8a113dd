/*
 * Writes timestamped debug messages to a plugin-specific log file under App_Data, and lets callers
 * clear it, get its name or path, or read its bytes. The constructor builds the file name from
 * PluginLog.SystemName, resolves the file provider from the engine container and maps the path
 * once, so every method works on the same file. Writing happens only when debug output was enabled
 * at construction, and the file is deleted once it grows past 10 MB. Errors are swallowed, and the
 * reader returns null instead of throwing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;
using Nop.Core;

namespace MelveVo.Plugin.Misc.CustomerInterests.Logger
{
    public class ZENDATRALogger
    {
        #region Fields

        private readonly INopFileProvider _fileProvider;
        private readonly bool _showDebugInfo;
        private string _ext;
        private string _fileLog;

        #endregion

        #region Ctor

        /// <summary>
        /// Create logger instance
        /// </summary>
        /// <param name="showDebugInfo">Write debug messages to the log file</param>
        public ZENDATRALogger(bool showDebugInfo = false)
        {
            _showDebugInfo = showDebugInfo;
            _ext = PluginLog.SystemName;
            // Dots are removed so the name forms one file name segment, for example "A.B" becomes
            // "AB.log".
            _ext = _ext.Replace(".", "");
            // An empty system name falls back to "_", giving "_.log".
            if (_ext.Length == 0)
            {
                _ext = "_";
            }
            _fileProvider =  EngineContext.Current.Resolve<INopFileProvider>();
            _fileLog = _fileProvider.MapPath("~/App_Data/" + _ext + ".log");
        }

        #endregion

        /// <summary>
        /// Write log message to log file
        /// </summary>
        /// <param name="message"></param>
        public async Task LogMessageAsync(string message)
        {
            try
            {
                // With debug output off, every call returns without opening or creating the file.
                if (!_showDebugInfo)
                {
                    return;
                }

                // The "\r\n" and Environment.NewLine together put the message two line breaks
                // below the "timestamp:" header.
                message = string.Format("{0}: {1}\r\n{2}", DateTime.Now.ToString("dd MMM yyyy HH:mm:ss"), System.Environment.NewLine, message);
                try
                {
                    // 10485760 bytes is 10 MiB. Past that, the file is deleted and the append
                    // below starts a new one. Errors in this check are ignored so the write is
                    // still attempted.
                    if (_fileProvider.FileExists(_fileLog) && (_fileProvider.FileLength(_fileLog) > 10485760))
                    {
                        _fileProvider.DeleteFile(_fileLog);
                    }
                }
                catch { }

                // FileMode.Append creates the file if it is missing, and FileShare.Read lets other
                // code read it while this write is open.
                using (FileStream fs = new FileStream(@_fileLog, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        await sw.WriteLineAsync(message);
                    }
                }
            }
            catch  {  }
        }

        public void ClearLogFile()
        {
            try
            {
                if (_fileProvider.FileExists(_fileLog))
                {
                    _fileProvider.DeleteFile(_fileLog);
                }
            }
            catch { }
        }

        public string GetFileName()
        {
            return _fileProvider.GetFileName(_fileLog);
        }

        public string GetLogFilePath()
        {
            return _fileLog;
        }

        public async Task<byte[]> ReadAllBytesAsync()
        {
            // A missing file and a failed read both give null rather than an empty array, so
            // callers must check for null.
            if (!_fileProvider.FileExists(_fileLog))
            {
                return null;
            }
            try
            {
                return await _fileProvider.ReadAllBytesAsync(_fileLog);
            }
            catch
            {
                return null;
            }
        }
        
    }

    
}
