/*
 * Builds the type-2, version-1 command frame, whose JSON content carries the amount and the
 * external order id, with name written into "from".
 */
using System;
using System.Linq;

namespace KrPosSpSDK
{
    public class ConfirmPayCommand:DataFrame
    {
        public string ExtendOrderId { get; private set; }
        public int Amount { get; private set; }

        public ConfirmPayCommand(int amount, string extendOrderId, string name) : base(1, 2, GetSeq())
        {
            // By the time this throws, the base constructor has already taken a sequence number.
            if(string.IsNullOrEmpty(extendOrderId))
            {
                throw new ArgumentNullException(nameof(extendOrderId));
            }
            Amount = amount;
            ExtendOrderId = extendOrderId;
            Data = string.Format("{{\"target\": \"KR\", \"from\":\"{0}\", \"platform\":\"android\", \"content\":{{\"amount\": {1}, \"outOrderId\": \"{2}\"}}}}", name,amount,ExtendOrderId);
        }
    }
}
