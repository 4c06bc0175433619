/*
 * Builds the type-7, version-1 command frame that asks about one order by its external id, with
 * name written into "from".
 */
using System.Linq;

namespace KrPosSpSDK
{
    public class FindOrderCommand:DataFrame
    {
        public string ExtendOrderId { get; private set; }
        public FindOrderCommand(string extendOrderId,string name) : base(1, 7, GetSeq())
        {
            ExtendOrderId = extendOrderId;
            // Concatenation turns a null id or name into empty text inside the quotes.
            Data = "{\"target\": \"KR\", \"from\":\"" + name + "\", \"platform\":\"android\", \"content\":{\"outOrderId\": \"" + ExtendOrderId + "\"}}";
        }
    }
}
