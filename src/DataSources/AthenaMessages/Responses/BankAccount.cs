namespace POST.DataSources.AthenaMessages.Responses
{
    /// <summary>
    /// The bank account an account's withdrawals are paid to, and its investor fund account (RDN).
    /// </summary>
    public class BankAccount
    {
        public string BankName { get; set; }
        public string BankAccountNumber { get; set; }
        public string RdnAccountNumber { get; set; }
        public string BankAccountHolderName { get; set; }
    }
}
