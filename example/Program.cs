/*
 * Sends one start-pay command for the amount given as the second argument to the serial port named
 * by the first, at 9600 baud, and exits 0 if any frame comes back within five seconds, otherwise
 * 1.
 */
using System;
using System.Threading;

namespace KrPosSpSDK
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: dotnet run --project example -- PORT AMOUNT");
                return 1;
            }
            // Set by the receive handler so Main can block until the first reply arrives.
            var replied = new ManualResetEvent(false);
            var client = new KrSpClient(args[0], 9600, null);
            client.RecvData += (sender, e) =>
            {
                Console.WriteLine(string.Format("recv type:{0} seq:{1} data:{2}", e.Source.Type, e.Source.Seq, e.Source.Data));
                replied.Set();
            };
            client.Start();
            var cmd = new StartPayCommand(int.Parse(args[1]), "example");
            Console.WriteLine(string.Format("send type:{0} seq:{1} data:{2}", cmd.Type, cmd.Seq, cmd.Data));
            client.SendCommand(cmd);
            var ok = replied.WaitOne(5000);
            client.Close();
            return ok ? 0 : 1;
        }
    }
}
