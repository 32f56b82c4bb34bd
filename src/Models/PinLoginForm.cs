/*
 * Carries one broker account id, set in the constructor and read-only after that.
 */
namespace POST.Models
{
    public class PinLoginForm
    {
        public string BrokerAccountId
        {
            get;
        }

        public PinLoginForm(
            string brokerAccountId)
        {
            BrokerAccountId = brokerAccountId;
        }
    }
}
