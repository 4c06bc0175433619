/*
 * Builds the type-6, version-1 refund command frame. OrderType decides whether the order id goes
 * under oriOrderNo or outOrderId. refundAmount is written as a quoted string, unlike the amounts
 * in the other commands.
 */
using System.Collections.Generic;
using System.Linq;

namespace KrPosSpSDK
{
    public class RefundCommand:DataFrame
    {
        public OrderType OType { get; private set; }
        public string OrderId { get; private set; }
        public int Amount { get; private set; }

        /// <summary>
        /// An OrderType value outside these two keys makes the indexer in the constructor throw
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<OrderType, string> fieldNameDic = new Dictionary<OrderType, string>()
        {
            [OrderType.Internal]="oriOrderNo",
            [OrderType.Extend]="outOrderId",
        };

        public RefundCommand(OrderType oType,string orderId,int amount,string name): base(1, 6, GetSeq())
        {
            OType = oType;
            OrderId = orderId;
            Amount = amount;
            Data = string.Format("{{\"target\": \"KR\", \"from\":\"{0}\", \"platform\":\"android\", \"content\":{{\"{1}\": \"{2}\", \"refundAmount\":\"{3}\"}}}}",name,fieldNameDic[OType],OrderId, amount);
        }
    }
}
