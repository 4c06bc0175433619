/*
 * Checks how DataFrame encodes and parses frames, and how KrSpClient.parse splits a byte buffer
 * into frames. Each command is formatted, parsed back, and its version, type code, sequence number
 * and JSON data are compared. A broken frame must fail with a specific message. The parse tests
 * pin down the buffer contract: whole frames are returned and removed from the list, a leading
 * stray byte is dropped, and an incomplete tail is kept for the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace KrPosSpSDK.Tests
{
    public class DataFrameTests
    {
        /// <summary>
        /// Every command's data is expected to start with this envelope; the command's own fields
        /// follow as the content object, and the final brace in each expected string closes it.
        /// </summary>
        const string Head = "{\"target\": \"KR\", \"from\":\"shop\", \"platform\":\"android\", \"content\":";

        /// <summary>
        /// Each row holds a command, its expected type code and its expected data. Both refund rows
        /// use type 6 and differ only in whether the order id goes under oriOrderNo or outOrderId.
        /// </summary>
        public static IEnumerable<object[]> Commands()
        {
            yield return new object[] { new StartPayCommand(100, "shop"), 1, Head + "{\"amount\": 100}}" };
            yield return new object[] { new ConfirmPayCommand(100, "o1", "shop"), 2, Head + "{\"amount\": 100, \"outOrderId\": \"o1\"}}" };
            yield return new object[] { new CancelPayCommand(100, "shop"), 4, Head + "{\"amount\": 100}}" };
            yield return new object[] { new RefundCommand(OrderType.Internal, "o1", 50, "shop"), 6, Head + "{\"oriOrderNo\": \"o1\", \"refundAmount\":\"50\"}}" };
            yield return new object[] { new RefundCommand(OrderType.Extend, "o1", 50, "shop"), 6, Head + "{\"outOrderId\": \"o1\", \"refundAmount\":\"50\"}}" };
            yield return new object[] { new FindOrderCommand("o1", "shop"), 7, Head + "{\"outOrderId\": \"o1\"}}" };
        }

        [Theory]
        [MemberData(nameof(Commands))]
        public void CommandsRoundTrip(DataFrame cmd, int type, string data)
        {
            var df = DataFrame.Parse(cmd.format());
            Assert.Equal(1, df.Version);
            Assert.Equal(type, df.Type);
            Assert.Equal(cmd.Seq, df.Seq);
            Assert.Equal(data, df.Data);
        }

        [Fact]
        public void ConfirmPayNeedsOrderId()
        {
            Assert.Throws<ArgumentNullException>(() => new ConfirmPayCommand(100, "", "shop"));
        }

        [Fact]
        public void ChineseDataRoundTripsAsGbk()
        {
            var frame = new DataFrame(1, 3, 9, "{\"msg\": \"支付成功\"}").format();
            // The data holds 11 ASCII bytes plus four CJK characters at two bytes each in GBK,
            // which makes 19 bytes, and the framing adds 11 more.
            Assert.Equal(19 + 11, frame.Length);
            Assert.Equal("{\"msg\": \"支付成功\"}", DataFrame.Parse(frame).Data);
        }

        [Theory]
        [InlineData(0, "header err!")]
        [InlineData(2, "length error")]
        [InlineData(-2, "checksum error")]
        public void ParseRefusesBrokenFrame(int index, string message)
        {
            var frame = new StartPayCommand(100, "shop").format();
            // A negative index counts from the end, so -2 bumps the next-to-last byte.
            // Incrementing that single byte is enough for Parse to refuse the frame with the
            // expected message.
            frame[index < 0 ? frame.Length + index : index]++;
            Assert.Equal(message, Assert.Throws<Exception>(() => DataFrame.Parse(frame)).Message);
        }

        [Fact]
        public void SplitsTwoFramesInOneChunk()
        {
            var a = new StartPayCommand(100, "shop").format();
            var b = new FindOrderCommand("o1", "shop").format();
            var buffer = a.Concat(b).ToList();
            var frames = KrSpClient.parse(buffer);
            Assert.Equal(new[] { a, b }, frames);
            Assert.Empty(buffer);
        }

        [Fact]
        public void FindsFrameAfterStrayByte()
        {
            var a = new StartPayCommand(100, "shop").format();
            var buffer = new[] { (byte)0x00 }.Concat(a).ToList();
            Assert.Equal(new[] { a }, KrSpClient.parse(buffer));
            Assert.Empty(buffer);
        }

        [Fact]
        public void KeepsPartialFrameUntilItsRestArrives()
        {
            var a = new StartPayCommand(100, "shop").format();
            var buffer = a.Take(20).ToList();
            Assert.Empty(KrSpClient.parse(buffer));
            Assert.Equal(20, buffer.Count);
            buffer.AddRange(a.Skip(20));
            Assert.Equal(new[] { a }, KrSpClient.parse(buffer));
            Assert.Empty(buffer);
        }
    }
}
