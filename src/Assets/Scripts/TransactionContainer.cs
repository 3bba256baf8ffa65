/*
 * Queue of transactions; every queued entry is counted as unreported.
 */
using System.Collections.Generic;
using System;
using Random = UnityEngine.Random;

public class TransactionContainer {

    public List<Transaction> transactionQueue = new List<Transaction>();

    public int GetUnreportedTransactionsCount()
    {
        return transactionQueue.Count;
    }
}
