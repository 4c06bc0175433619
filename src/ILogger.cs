/*
 * Logging contract used by the serial client. DefaultLogger prints each call to the console,
 * prefixed by its level and a timestamp with milliseconds, and KrSpClient falls back to it when it
 * is given a null logger.
 */
using System;

namespace KrPosSpSDK
{
    public interface ILogger
    {
        void Info(string message);
        //丢包、短时间接收不到数据包等可恢复错误
        void Warn(string message);
        //程序异常、数据库操作异常、配置文件错误等重要错误，
        void Error(Exception ex);
    }

    class DefaultLogger : ILogger
    {
        public void Error(Exception ex)
        {
            Console.WriteLine("error:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + ex.ToString());
        }

        public void Info(string message)
        {
            Console.WriteLine("info:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
        }

        public void Warn(string message)
        {
            Console.WriteLine("warn:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
        }
    }
}
