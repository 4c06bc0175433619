/*
 * Builds the type-1, version-1 command frame, which carries the amount as a JSON number, with name
 * written into "from".
 */
using System.Linq;

namespace KrPosSpSDK
{
    public class StartPayCommand:DataFrame
    {
        public int Amount { get; private set; }

        /// <summary>
        /// Each construction takes one value from the shared sequence counter.
        /// </summary>
        public StartPayCommand(int amount,string name):base(1,1,GetSeq())
        {
            Amount = amount;
            Data = string.Format("{{\"target\": \"KR\", \"from\":\"{0}\", \"platform\":\"android\", \"content\":{{\"amount\": {1}}}}}", name, amount);
        }
    }
}
