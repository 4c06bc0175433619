/*
 * Frames and unframes the serial packet format: header bytes 0xA5 0xC3, a 4-byte length in the
 * host's byte order, VERSION, TYPE, SEQ, GBK text, a checksum byte and a closing byte. The length
 * counts VERSION, TYPE, SEQ and the text. Parse checks a received byte array and keeps it as
 * Source. The public constructor and the command subclasses build outgoing frames, which format
 * turns into bytes. GetSeq hands out the shared, wrapping sequence number that every command
 * constructor takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace KrPosSpSDK
{
    public class DataFrame
    {
        public byte Version { get; protected set; }
        public byte Type { get; protected set; }
        public byte Seq { get; protected set; }
        public string Data { get; protected set; }
        public byte[] Source { get; protected set; }

        static DataFrame()
        {
            //gbk needs the code page provider outside .NET Framework
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static DataFrame Parse(byte[] data)
        {
            // Eleven bytes is the shortest valid frame: 2 header, 4 length, 3 fixed fields,
            // checksum and closing byte, with empty DATA.
            if (data == null || data.Length < 11)
            {
                throw new Exception("length error");
            }
            //HEADER:2 bytes (0xA5C3)
            if ((data[0] != 0xA5) || (data[1] != 0xC3))
            {
                throw new Exception("header err!");
            }
            //LENGTH:4 bytes  VERSION+TYPE+SEQ+DATA
            var lenField = BitConverter.ToInt32(data, 2);
            // The total must equal lenField plus 8 (header, length, checksum and closing byte),
            // and the long cast keeps a lenField near int.MaxValue from overflowing; for example,
            // 10 DATA bytes give lenField 13 and a 21-byte frame.
            if (lenField < 3 || data.Length != (long)lenField + 8)
            {
                throw new Exception("length error");
            }
            //VERSION: 1 byte
            var version = data[6];
            //TYPE: 1 byte
            var type = data[7];
            //SEQ: 1 byte
            var seq = data[8];
            //DATA: n bytes JSON(GBK编码)
            var DATA = Encoding.GetEncoding("gbk").GetString(data,9,lenField-3);
            //CHECKSUM: VERSION+TYPE+SEQ+DATA求和后的最后一个字节
            var checkSum= calCheckSum(data, lenField);
            // The checksum is read from the second-to-last byte, and the closing byte itself is
            // not inspected.
            if(checkSum!= data[data.Length - 2])
            {
                throw new Exception("checksum error");
            }
            // The raw array is kept so that format returns these exact bytes instead of rebuilding
            // them.
            return new DataFrame(version, type, seq, DATA, data);
        }

        /// <summary>
        /// Shared by every instance and subclass and guarded by seqLock.
        /// </summary>
        private static byte seqCounter = 0;
        private static object seqLock = new object();

        /// <summary>
        /// Returns the current value and then advances it, so values run 0, 1, …, 255, and after
        /// 255 has been returned the next call returns 0.
        /// </summary>
        public static byte GetSeq()
        {
            lock(seqLock)
            {
                var tmp = seqCounter;
                if(seqCounter==0xff)
                {
                    seqCounter = 0x00;
                }
                else
                {
                    seqCounter++;
                }
                return tmp;
            }
        }

        private DataFrame(byte version, byte type, byte seq, string data, byte[] source):this(version, type, seq ,data)
        {
            Source = source;
        }

        /// <summary>
        /// Sums lenField bytes starting at index 6 (VERSION onward) and keeps only the low byte;
        /// for example, bytes 01 01 FF sum to 0x101, giving 0x01.
        /// </summary>
        private static byte calCheckSum(byte[] data, int lenField)
        {
            int checkSumTmp = 0;
            for (int i = 0; i < lenField; i++)
            {
                checkSumTmp += data[i + 6];
                checkSumTmp %= 256;
            }
            return (byte)checkSumTmp;
        }

        /// <summary>
        /// Leaves Data unset, and subclasses assign it after base construction so that format has
        /// text to encode.
        /// </summary>
        protected DataFrame(byte version,byte type,byte seq)
        {
            Version = version;
            Type = type;
            Seq = seq;
        }

        public DataFrame(byte version, byte type, byte seq ,string data):this(version,type,seq)
        {
            Data = data;
        }

        public byte[] format()
        {
            // Parsed frames return their received bytes unchanged.
            if(Source!=null)
            {
                return Source;
            }
            var buff = Encoding.GetEncoding("gbk").GetBytes(Data);
            var ret = new List<byte>() { 0xA5, 0xC3 };
            var len = BitConverter.GetBytes(buff.Length + 3);
            ret.AddRange(len);
            ret.Add(Version);
            ret.Add(Type);
            ret.Add(Seq);
            ret.AddRange(buff);
            // The 0x00 reserves the checksum slot and is overwritten below once every byte it
            // covers is in place.
            ret.Add(0x00);
            ret.Add(0xBD);
            // buff.Length + 3 equals the length field written above, so the sum covers VERSION,
            // TYPE, SEQ and DATA, the same span Parse checks.
            var checkSum = calCheckSum(ret.ToArray(), buff.Length + 3);
            ret[ret.Count - 2] = checkSum;
            return ret.ToArray();
        }
    }
}
