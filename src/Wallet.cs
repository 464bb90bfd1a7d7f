using System;
using UnityEngine.Events;

[Serializable]
public class WalletEvent : UnityEvent<int, int> {}

[Serializable]
public class Wallet
{
    public int balance;
    public WalletEvent OnBalanceChange;

    public Wallet(int initialBalance = 0)
    {
        balance = initialBalance;
        OnBalanceChange = new WalletEvent();
    }

    public bool Pay(int amount)
    {
        // dont accept negative amounts
        if (amount < 0) { return false; }
        
        // do they have enough
        if (balance >= amount)
        {
            int oldBalance = balance;
            balance -= amount;
            OnBalanceChange.Invoke(oldBalance, balance);
            return true;
        }

        // no, insufficient balance
        return false;
    }

    public void Add(int amount)
    {
        // dont accept negative amounts
        if (amount < 0) { return; }

        // do the add and invoke
        int oldBalance = balance;
        balance += amount;
        OnBalanceChange.Invoke(oldBalance, balance);
    }
}
