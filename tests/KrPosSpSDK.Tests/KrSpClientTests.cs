/*
 * Drives KrSpClient over a socat pseudo-terminal pair, with a plain SerialPort playing the
 * terminal on the far end. A handler added in the constructor queues every received frame into a
 * BlockingCollection, so tests can wait for replies in order with a timeout. Each test gets its
 * own temp folder, socat process, port and client, and Dispose tears them all down.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Xunit;

namespace KrPosSpSDK.Tests
{
    //a socat pty pair as the cable: the client opens dir/sdk, the test plays the terminal on dir/terminal
    public class KrSpClientTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;
        private readonly Process socat;
        private readonly SerialPort terminal;
        private readonly KrSpClient client;
        private readonly BlockingCollection<DataFrame> received = new BlockingCollection<DataFrame>();

        public KrSpClientTests()
        {
            // socat creates the two links asynchronously, so the loop below polls every 20 ms for
            // up to five seconds before either port is opened.
            socat = Process.Start("socat", $"pty,raw,echo=0,link={dir}/sdk pty,raw,echo=0,link={dir}/terminal");
            var watch = Stopwatch.StartNew();
            while (!File.Exists(dir + "/sdk") || !File.Exists(dir + "/terminal"))
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "socat made no pty pair");
                Thread.Sleep(20);
            }
            terminal = new SerialPort(dir + "/terminal", 9600) { ReadTimeout = 5000 };
            terminal.Open();
            client = new KrSpClient(dir + "/sdk", 9600, null);
            client.RecvData += (sender, e) => received.Add(e.Source);
        }

        public void Dispose()
        {
            client.Close();
            terminal.Close();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(dir, true);
        }

        private void AssertTerminalReads(DataFrame cmd)
        {
            // A serial read can return fewer bytes than asked for, so the loop keeps reading until
            // exactly one formatted frame's length has arrived. The five-second ReadTimeout ends a
            // wait that never fills.
            var buff = new byte[cmd.format().Length];
            for (int n = 0; n < buff.Length;)
            {
                n += terminal.Read(buff, n, buff.Length - n);
            }
            Assert.Equal(cmd.format(), buff);
        }

        private void TerminalWrites(params DataFrame[] replies)
        {
            var buff = replies.SelectMany(df => df.format()).ToArray();
            terminal.Write(buff, 0, buff.Length);
        }

        private (byte, byte, string) NextReceived(int timeout = 5000)
        {
            // On timeout df stays null and the default tuple (0, 0, null) is returned, which tests
            // compare against to assert that nothing arrived.
            received.TryTake(out var df, timeout);
            return df == null ? default : (df.Type, df.Seq, df.Data);
        }

        [Fact]
        public void SendsCommandAndRaisesEachReply()
        {
            client.Start();
            var cmd = new StartPayCommand(100, "shop");
            client.SendCommand(cmd);
            AssertTerminalReads(cmd);
            // Both replies go out in one write, and the second carries a sequence number unrelated
            // to the command, yet each is expected to be raised.
            TerminalWrites(new DataFrame(1, 1, cmd.Seq, "{\"code\": 0}"), new DataFrame(1, 2, 7, "{\"code\": 1}"));
            Assert.Equal(((byte)1, cmd.Seq, "{\"code\": 0}"), NextReceived());
            Assert.Equal(((byte)2, (byte)7, "{\"code\": 1}"), NextReceived());
        }

        [Fact]
        public void BadFrameOrThrowingHandlerLosesNoOtherReply()
        {
            // Registered after the constructor's queuing handler, so the client must keep raising
            // frames even though a handler throws.
            client.RecvData += (sender, e) => throw new Exception("handler failed");
            client.Start();
            var bad = new DataFrame(1, 2, 2, "{}").format();
            // Bumping the next-to-last byte breaks the checksum, as ParseRefusesBrokenFrame shows,
            // so frame 2 must be dropped while frames 1 and 3 around it still arrive.
            bad[bad.Length - 2]++;
            var buff = new DataFrame(1, 1, 1, "{}").format().Concat(bad).Concat(new DataFrame(1, 3, 3, "{}").format()).ToArray();
            terminal.Write(buff, 0, buff.Length);
            Assert.Equal(((byte)1, (byte)1, "{}"), NextReceived());
            Assert.Equal(((byte)3, (byte)3, "{}"), NextReceived());
        }

        [Fact]
        public void CloseStopsReceivingUntilSendCommandReopens()
        {
            client.Start();
            client.Close();
            TerminalWrites(new DataFrame(1, 4, 1, "{\"code\": 0}"));
            // Half a second with nothing raised shows that Close stopped reception.
            Assert.Equal(default, NextReceived(500));
            var cmd = new FindOrderCommand("o1", "shop");
            client.SendCommand(cmd);
            AssertTerminalReads(cmd);
            TerminalWrites(new DataFrame(1, 7, cmd.Seq, "{\"code\": 0}"));
            //the pty keeps what was written while closed and may hand it over on reopen
            var next = NextReceived();
            Assert.Equal(((byte)7, cmd.Seq, "{\"code\": 0}"), next.Item1 == 4 ? NextReceived() : next);
        }

        [Fact]
        public void SendCommandOnMissingPortThrowsAfterThreeTries()
        {
            var missing = new KrSpClient(dir + "/none", 9600, null);
            var watch = Stopwatch.StartNew();
            // The test expects this exception only after at least 2.9 seconds of attempts on a
            // port that does not exist.
            var ex = Assert.Throws<Exception>(() => missing.SendCommand(new StartPayCommand(100, "shop")));
            Assert.Equal("数据线断开!请稍后重试", ex.Message);
            Assert.True(watch.ElapsedMilliseconds >= 2900);
        }
    }
}
