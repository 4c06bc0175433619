/*
 * Exchanges DataFrame packets with a device over a serial port. Bytes arrive through the port's
 * DataReceived callback and collect in buffer. parse splits them into complete frames and
 * DataFrame.Parse checks each one. Valid frames go into a locked queue and dataReady is signalled.
 * A background thread started in the constructor empties that queue and raises RecvData for each
 * frame, so handlers run off the port's callback thread. Outgoing commands are serialised by
 * format and written directly, with the port opened first if needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Threading;

namespace KrPosSpSDK
{
    public class KrSpClient
    {
        public event Action<object, KrRcvDataEvent<DataFrame>> RecvData;

        private SerialPort clientSp;
        /// <summary>
        /// Holds received bytes that do not yet form a complete frame and is touched only from the
        /// DataReceived handler.
        /// </summary>
        private List<byte> buffer = new List<byte>();
        /// <summary>
        /// Shared between the receive callback, which fills it, and EventWorker, which empties it;
        /// every access locks on the queue itself.
        /// </summary>
        private Queue<DataFrame> dataBuffer = new Queue<DataFrame>();
        private AutoResetEvent dataReady=new AutoResetEvent(false);
        private Thread EventThread;

        ILogger logger;

        public KrSpClient(string portName,int baudRate,ILogger logger) {
            this.logger = logger ?? new DefaultLogger();

            clientSp = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
            clientSp.DataReceived += ClientSp_DataReceived;

            this.EventThread = new Thread(EventWorker);
            this.EventThread.IsBackground = true;
            // Marked as background so the endless worker loop does not keep the process alive.
            this.EventThread.Start();
        }

        /// <summary>
        /// The AutoResetEvent wakes this loop once per signal, so several Set calls before it wakes
        /// merge into one; emptying the queue completely each time means no frame is left waiting.
        /// </summary>
        private void EventWorker()
        {
            while(true)
            {   
                //如果信号量标识false则一直阻塞
                if (this.dataReady.WaitOne(Timeout.Infinite))
                {
                    //信号量位true时，清空队列，信号量标识false
                    while (true)
                    {
                        //从队列中取消息
                        DataFrame dataFrame = null;
                        lock (this.dataBuffer)
                        {
                            if (this.dataBuffer.Count > 0)
                            {
                                dataFrame = this.dataBuffer.Dequeue();
                            }
                            else
                            {
                                break;
                            }
                        }
                        //处理消息
                        if (dataFrame != null)
                        {
                            // Copying the delegate first stops a handler removed at the same
                            // moment from turning it null between the check and the call, and the
                            // call runs outside the queue lock so receiving can keep adding
                            // frames.
                            Action<object, KrRcvDataEvent<DataFrame>> action = this.RecvData;
                            if (action != null)
                            {
                                logger.Info(string.Format("invoke start Callback:RecvData, seq:{0}", dataFrame.Seq));
                                // A handler that throws is logged, and the next frame is still
                                // delivered.
                                try
                                {
                                    action(this, new KrRcvDataEvent<DataFrame>(dataFrame));
                                }
                                catch (Exception ex)
                                {
                                    logger.Error(ex);
                                }
                                logger.Info(string.Format("invoke end Callback:RecvData, seq:{0}", dataFrame.Seq));
                            }
                        }
                    }
                }
            }
        }

        private void ClientSp_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
               

                // Reads only the bytes already available, since a frame may arrive split across
                // several callbacks and is completed in buffer.
                int LenBuff = clientSp.BytesToRead;
                byte[] packageBuff = new byte[LenBuff];
                int readLen = clientSp.Read(packageBuff, 0, LenBuff);
                logger.Info(string.Format("recv data real:{0} buf:{1} data:{2}",readLen,LenBuff,BitConverter.ToString(packageBuff)));

                buffer.AddRange(packageBuff);
                //parse pkg
                var packageList = parse(buffer);
                bool hasData = false;
                foreach (var pkg in packageList)
                {
                    DataFrame tmp = null;
                    try
                    {
                        // A frame with a bad length or checksum is logged and dropped, while the
                        // other frames from the same read are still queued.
                        tmp = DataFrame.Parse(pkg);
                    }
                    catch (Exception ex)
                    {
                        this.logger.Error(ex);
                    }
                    if (tmp != null)
                    {
                        lock (this.dataBuffer)
                        {
                            this.dataBuffer.Enqueue(tmp);
                        }

                        this.logger.Info(string.Format("parse data success, seq:{0}, data:{1}", tmp.Seq, BitConverter.ToString(pkg)));
                        hasData = true;
                    }

                }
                //缓冲区有数据，信号量ready状态
                if (hasData)
                {
                    dataReady.Set();
                }
            }
            catch (Exception ex)
            {
                this.logger.Error(ex);
            }
        }

        public void Start()
        {
            this.logger.Warn("app start sp!");
            // Locking on the instance serialises opening and closing with the reopen attempts in
            // SendCommand.
            lock (this)
            {
                if(this.clientSp.IsOpen)
                {
                    return;
                }
                this.clientSp.Open();
            }
        }

        public void Close()
        {
            this.logger.Warn("app close sp!");
            lock (this)
            {
                this.clientSp.Close();
            }
        }
        //分包
        public static List<byte[]> parse(List<byte> package)
        {
            // Scans for 0xA5 0xC3, reads the length and cuts out each complete frame, removing it
            // and every byte before it from package, so that only a partial tail stays. Example:
            // 01 A5 C3, then a length of 3 and 5 more bytes gives i=1 and len=11, so 11 bytes are
            // copied and 12 removed.
            List<byte[]> dataset = new List<byte[]>();
            for (int i = 0; i < package.Count - 1;)
            {
                if (package[i] == 0xA5 && package[i + 1] == 0xC3)
                {
                    // Fewer than six bytes from the header means the length field has not fully
                    // arrived, so scanning stops until more data comes.
                    if (package.Count < i + 6)
                    {
                        break;
                    }
                    //length field: VERSION+TYPE+SEQ+DATA, at least 3 bytes
                    int lenField = BitConverter.ToInt32(new byte[] { package[i + 2], package[i + 3], package[i + 4], package[i + 5] }, 0);
                    // An impossible length means the header bytes were chance data, so they are
                    // skipped and scanning goes on; the upper bound also keeps lenField + 8 from
                    // overflowing.
                    if (lenField < 3 || lenField > int.MaxValue - 8)
                    {
                        i += 2;
                        continue;
                    }
                    int len = lenField + 8;
                    //length enough
                    if (len <= package.Count - i)
                    {
                        byte[] frame = new byte[len];
                        for (int j = 0; j < len; j++)
                        {
                            frame[j] = package[j + i];
                        }
                        //add it to ret
                        dataset.Add(frame);
                        //remove it from buffer
                        package.RemoveRange(0, len + i);
                        // Scanning restarts from the front because the removal shifted the
                        // remaining bytes down.
                        i = 0;
                        continue;
                    }
                }
                // Reached for non-header bytes and for a header whose frame is still incomplete,
                // in which case scanning continues past that header.
                i++;
            }
            return dataset;
        }

        public void SendCommand(DataFrame df)
        {
            //if close ,try 3 times
            if(!this.clientSp.IsOpen)
            {
                Exception ex = null;
                lock (this)
                {
                    // Up to three attempts, pausing one second after each failure, and a
                    // successful open breaks out at once.
                    int retry = 3;
                    while (retry-- > 0)
                    {
                        try
                        {
                            this.clientSp.Open();
                            break;
                        }
                        catch (Exception e)
                        {
                            ex = e;
                            Thread.Sleep(1000);
                        }
                    }
                    if (!clientSp.IsOpen)
                    {
                        // The exception from the last failed open is kept as the inner exception.
                        throw new Exception("数据线断开!请稍后重试", ex);
                    }
                }
            }

           
            // Frames built by Parse are sent again with their original bytes.
            var buff = df.format();
            //send message
            this.logger.Info("try send command, msg:" + BitConverter.ToString(buff));
            clientSp.Write(buff, 0, buff.Length);
        }
    }
}
