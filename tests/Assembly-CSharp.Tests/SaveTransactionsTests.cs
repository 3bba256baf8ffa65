/*
 * Checks that open save transactions persist in PlayerPrefs across a reload, while finished ones
 * are dropped.
 */
using UnityEngine;
using Xunit;

public class SaveTransactionsTests : GameTest
{
    [Fact]
    public void OpenTransactionsSurviveInPlayerPrefsUntilFinished()
    {
        var transactions = SaveTransactions.Create();
        int first = transactions.StartTransaction(new SaveTransaction { LocalSaveHash = "local1", RemoteSaveHash = "remote1" });
        transactions.StartTransaction(new SaveTransaction { LocalSaveHash = "local2" });
        transactions.FinishTransaction(first);

        PlayerPrefs.Reload();
        var loaded = SaveTransactions.Create();
        // The counter keeps counting started transactions: finishing the first does not lower it
        // from 2.
        Assert.Equal(2, loaded.lastTransactionNumber);
        Assert.True(loaded.HasHash("local2"));
        Assert.False(loaded.HasHash("local1"));
    }
}
