//Stand-in for the KR payment terminal, a device that can't be had here.
//It opens PORT with the library's own KrSpClient and answers every frame it receives
//with a frame of the same VERSION, TYPE and SEQ whose DATA is {"code": 0, "request": <the DATA received>}.
//It runs until it is stopped.
using System;
using System.Threading;

namespace KrPosSpSDK
{
    class Program
    {
        static void Main(string[] args)
        {
            var terminal = new KrSpClient(args[0], 9600, null);
            terminal.RecvData += (sender, e) =>
            {
                var request = e.Source;
                terminal.SendCommand(new DataFrame(request.Version, request.Type, request.Seq, "{\"code\": 0, \"request\": " + request.Data + "}"));
            };
            terminal.Start();
            Console.WriteLine("terminal ready on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
