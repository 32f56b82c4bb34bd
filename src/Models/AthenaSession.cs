/*
 * Bundles one user's session data: the user id, an optional broker account id, a flag for using
 * the app without a broker account, and an AthenaClient for that user.
 */
using POST.DataSources;
using System;


namespace POST.Models
{
    public class AthenaSession
    {
        public string UserId { get; }
        public string BrokerAccountId { get; }
        public bool UseAppWithoutBrokerAccount { get; }

        public AthenaClient Client { get; }

        /// <summary>
        /// A null userId throws, but brokerAccountId may be null. This overload builds its own
        /// AthenaClient from userId.
        /// </summary>
        public AthenaSession(string userId, string brokerAccountId, bool useAppWithoutBrokerAccount)
        {
            UserId = userId ?? throw new ArgumentNullException(nameof(userId));
            BrokerAccountId = brokerAccountId;
            UseAppWithoutBrokerAccount = useAppWithoutBrokerAccount;

            Client = new AthenaClient(userId);
        }

        /// <summary>
        /// Takes a caller-supplied client and stores it exactly as given, so the caller controls
        /// how that client is set up.
        /// </summary>
        public AthenaSession(string userId, string brokerAccountId, bool useAppWithoutBrokerAccount, AthenaClient client)
        {
            UserId = userId ?? throw new ArgumentNullException(nameof(userId));
            BrokerAccountId = brokerAccountId;
            UseAppWithoutBrokerAccount = useAppWithoutBrokerAccount;
            Client = client;
        }
    }
}
