/*
 * Appends log lines to hourly files in one directory. Each ILogger call becomes a single write: it
 * opens the file for appending, writes one timestamped, level-tagged UTF-8 line and closes the
 * file. GetDefaultInstance lazily creates one shared logger that writes under ./kr_logs/, relative
 * to the working directory.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace KrPosSpSDK
{
    enum LogLevel
    {
        INFO,
        WARNING,
        ERROR
    }

    public class KrFileLogger : ILogger
    {
        //file path
        private string filePath;
        //shortcut
        private static KrFileLogger _DefaultInstance;

        //instance proxy
        public static KrFileLogger GetDefaultInstance()
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both passed the first check from each
            // constructing one.
            if (_DefaultInstance == null)
            {
                lock (typeof(KrFileLogger))
                {
                    if (_DefaultInstance == null)
                    {
                        _DefaultInstance = new KrFileLogger("./kr_logs/");
                    }
                }
            }
            return _DefaultInstance;
        }
        //constructor
        public KrFileLogger(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }
            // Ensures a trailing separator so that WriteToLogFile can append the file name
            // directly.
            if (!(filePath.EndsWith("/") || filePath.EndsWith("\\")))
            {
                filePath = filePath + "/";
            }
            this.filePath = filePath;
            //parent dir not exists
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
        }

        //write text to file
        private void WriteToLogFile(String text,LogLevel level)
        {
            var date = DateTime.Now;
            //calculate file name
            var file = filePath + date.ToString("yyyy-MM-dd-HH") + ".log";
            // Any failure to open or write the file is swallowed, so logging never throws into the
            // caller.
            try
            {
                //write log
                using (var stream = new FileStream(file, FileMode.Append))
                {
                    StreamWriter sw = new StreamWriter(stream, Encoding.UTF8);

                    // LogLevel prints by its name, giving lines such as "[timestamp]-[WARNING]
                    // text".
                    sw.WriteLine(string.Format("[{0}]-[{1}] {2}", date.ToString("yyyy-MM-dd HH:mm:ss.fff"),level,text));

                    sw.Flush();
                    sw.Close();
                }
            }
            catch
            {

            }
            
        }

        public void Error(Exception ex)
        {
            WriteToLogFile(ex.ToString(),LogLevel.ERROR);
        }

        public void Info(string message)
        {
            WriteToLogFile(message, LogLevel.INFO);
        }

        public void Warn(string message)
        {
            WriteToLogFile(message, LogLevel.WARNING);
        }
    }
}
