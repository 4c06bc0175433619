/*
 * Event argument that carries one parsed DataFrame to KrSpClient.RecvData handlers.
 */
using System;

namespace KrPosSpSDK
{
    public class KrRcvDataEvent<T>:EventArgs where T:DataFrame
    {
        public T Source { get; private set; }

        public KrRcvDataEvent(T df)
        {
            Source = df;
        }
    }
}
