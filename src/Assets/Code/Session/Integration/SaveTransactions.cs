/*
 * Keeps a numbered journal of pending save transactions in PlayerPrefs under "SaveTransactions",
 * rewriting it after every start and finish. The numbers come from a persisted counter, so they do
 * not repeat across runs. HasHash tells whether a local save hash belongs to a transaction that
 * has not yet finished.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

internal class SaveTransaction
{
    public string LocalSaveHash;
    public string LocalDescription;
    public string RemoteSaveHash;
    /// <summary>
    /// Local time, taken when the object is constructed.
    /// </summary>
    public DateTime Date = DateTime.Now;
}

internal class SaveTransactions
{
    public int lastTransactionNumber;
    public Dictionary<int, SaveTransaction> transactions = new Dictionary<int, SaveTransaction>();

    public int StartTransaction(SaveTransaction transaction)
    {
        // The counter starts at 0, so the first transaction gets number 1.
        lastTransactionNumber++;
        transactions.Add(lastTransactionNumber, transaction);
        Save();
        return lastTransactionNumber;
    }

    public void FinishTransaction(int transaction)
    {
        // An unknown number removes nothing but still saves.
        transactions.Remove(transaction);
        Save();
    }

    public static SaveTransactions Create()
    {
        // Missing, empty or unreadable stored data yields an empty journal instead of an
        // exception.
        try
        {
            string data = PlayerPrefs.GetString("SaveTransactions");
            if (!string.IsNullOrEmpty(data))
            {
                return JsonReader.Deserialize<SaveTransactions>(data);
            }
            return new SaveTransactions();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            return new SaveTransactions();
        }
    }

    public void Save()
    {
        try
        {
            string data = JsonWriter.Serialize(this);
            PlayerPrefs.SetString("SaveTransactions", data);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    public bool HasHash(string saveHash)
    {
        foreach (var transaction in transactions)
        {
            if (transaction.Value.LocalSaveHash == saveHash)
            {
                return true;
            }
        }
        return false;
    }
}
