/*
 * Builds the type-4, version-1 command frame, whose JSON content carries the amount as a number,
 * with name written into "from".
 */
using System.Linq;

namespace KrPosSpSDK
{
    public class CancelPayCommand:DataFrame
    {
        public int Amount { get; private set; }

        public CancelPayCommand(int amount,string name):base(1,4,GetSeq())
        {
            Amount = amount;
            Data = string.Format("{{\"target\": \"KR\", \"from\":\"{0}\", \"platform\":\"android\", \"content\":{{\"amount\": {1}}}}}", name, amount);
        }
    }
}
