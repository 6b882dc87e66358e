/*
 * Holds PIMAccount objects in a private list and exposes them in a shape COM callers can use:
 * enumeration through _NewEnum or IEnumerable, lookup through Item, existence checks through
 * isItem, and a Count. Item and isItem share one lookup order. They first try an exact name match
 * on the argument's ToString text, then, only for a boxed int, a zero-based position. Any
 * exception during lookup is swallowed, so a failed lookup yields null or false rather than an
 * error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Proxy.Identity.PIMInterfaceLib
{
    /*
     * the COM interface does not support returning an actual List<T> type, hence this collection of PIMAccount
     */
    public class PIMAccountCollection: IPIMAccountCollection, IEnumerable
    {
        private  List<PIMAccount> accounts_;

        public PIMAccountCollection()
        {
            accounts_ = new List<PIMAccount>();
        }
        /// <summary>
        /// The list constructor copies the given sequence, so later changes to the source do not
        /// alter this collection.
        /// </summary>
        public PIMAccountCollection(IEnumerable<PIMAccount> Init)
        {
            accounts_ = new List<PIMAccount>(Init);
        }
        public IEnumerator _NewEnum()
        {
            return accounts_.GetEnumerator();
        }
        public IPIMAccount Item(object varIndex)
        {
            try
            {
                var strIndex = varIndex.ToString(); // might be a string or an integer here, we canuse ToString in either case

                // Name wins over position: given the int 1 and an account literally named "1",
                // that account is returned even if it sits at another index.
                var accountByName = accounts_.Find(account => account.name == strIndex as string);
                if (accountByName != null)
                    return accountByName;

                // Only an exact boxed int reaches the index path, so a long or a numeric string
                // that matches no name returns null. A null argument throws at ToString and ends
                // in the catch, which also returns null.
                if (varIndex.GetType() == typeof(int))
                {
                    int intIndex = (int)varIndex;
                    if (intIndex >= 0 && intIndex < this.Count)
                    {
                        return (accounts_[(int)varIndex]);
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
        public bool isItem(object varIndex)
        {
            try
            {
                var strIndex = varIndex.ToString(); // might be a string or an integer here, we canuse ToString in either case

                var accountByName = accounts_.Find(account => account.name == strIndex as string);
                if (accountByName != null)
                    return true;

                if (varIndex.GetType() == typeof(int))
                {
                    int intIndex = (int)varIndex;
                    if (intIndex >= 0 && intIndex < this.Count)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        public int Count
        {
            get
            {
                return accounts_.Count;
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return accounts_.GetEnumerator();
        }

        public void Add (PIMAccount item)
        {
            accounts_.Add(item);
        }
        /// <summary>
        /// Removes only the first matching entry. PIMAccount does not override Equals, so matching
        /// is by reference, and a separately built account with equal fields is not removed.
        /// </summary>
        public void Remove (PIMAccount item)
        {
            accounts_.Remove(item);
        }
    }
}
