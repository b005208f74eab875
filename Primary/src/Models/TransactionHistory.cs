using System.Collections.Generic;
using History = BRIVABEX.Models.History;

namespace Primary.Models
{
    /// <summary>
    /// Reply of /client/getTransactionHistory: the balance change records of one client
    /// (CustomerBalanceChangeRecordViewModel shows <c>list</c>).
    /// </summary>
    public class TransactionHistory
    {
        public List<History> list { get; set; }
    }
}
