/*
 * Wraps a call's result together with an int status code and log text, and adds two helpers: a
 * success check against HTTP 200 and an indexed walk over a dictionary.
 */
using System;
using System.Collections.Generic;

namespace ValleTo.Clases
{
    public class Transaction<T>
    {
        public Transaction()
        {
        }

        public T Result { get; set; }

        public int StatusCode { get; set; }

        public String Log { get; set; }
    }

    public static class TransactionExtension
    {
        public static Boolean IsSuccess<T>(this Transaction<T> transaction)
        {
            // Only exactly 200 counts as success, so 201, 204 or any other code returns false.
            return transaction.StatusCode == (Int32)System.Net.HttpStatusCode.OK;
        }

        public static void Foreach<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Action<Int32, TKey, TValue> action)
        {
            // Starts at 0 and uses post-increment, so the first pair receives index 0, the
            // second 1, and so on.
            Int32 i = 0;

            // A null dictionary returns at once; a null action still walks every pair but invokes
            // nothing.
            if (dictionary == null)
                return;

            foreach (var keyValuePair in dictionary)
            {
                action?.Invoke(i++, keyValuePair.Key, keyValuePair.Value);
            }
        }
    }
}
