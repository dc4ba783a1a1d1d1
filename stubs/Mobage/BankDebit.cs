// Stand-in for the Mobage platform SDK (sign-in, bank, analytics): BankDebit, the bank's debit of gold for a
// transaction the game server created. The bank is unpaid: every authorize/continue is refused, and nothing marks it
// paid. Answers arrive on a later frame through the game's NDKPlugin.

namespace Mobage
{
	public class BankDebit
	{
		public delegate void getTransaction_onCompleteCallback(SimpleAPIStatus status, Error error, Transaction transaction);
		public delegate void authorizeTransaction_onCompleteCallback(SimpleAPIStatus status, Error error, Transaction transaction);
		public delegate void continueTransaction_onCompleteCallback(CancelableAPIStatus status, Error error, Transaction transaction);
		public delegate void cancelTransaction_onCompleteCallback(SimpleAPIStatus status, Error error, Transaction transaction);

		/// <summary>
		/// Answers OK with the transaction of that id (Error and no transaction when the id is empty).
		/// </summary>
		public static void getTransaction(string transactionId, getTransaction_onCompleteCallback onComplete)
		{
			SimpleAPIStatus status = SimpleAPIStatus.SimpleAPIStatusOK;
			Error error = null;
			Transaction transaction = null;
			if (string.IsNullOrEmpty(transactionId))
			{
				status = SimpleAPIStatus.SimpleAPIStatusError;
				error = new Error(404, "No such transaction.");
			}
			else
			{
				transaction = new Transaction(transactionId, "new");
			}
			NativeCallbacks.Post("BankDebit_getTransactionCallbackPing", delegate
			{
				if (onComplete != null) onComplete(status, error, transaction);
			});
		}

		/// <summary>
		/// Debits the transaction: refused (Error, no transaction), as the bank is unpaid.
		/// </summary>
		public static void authorizeTransaction(Transaction transaction, authorizeTransaction_onCompleteCallback onComplete)
		{
			NativeCallbacks.Post("BankDebit_authorizeTransactionCallbackPing", delegate
			{
				if (onComplete != null) onComplete(SimpleAPIStatus.SimpleAPIStatusError, new Error(402, "Payment refused."), null);
			});
		}

		/// <summary>
		/// Continues the transaction: refused (Error, no transaction), as the bank is unpaid.
		/// </summary>
		public static void continueTransaction(Transaction transaction, continueTransaction_onCompleteCallback onComplete)
		{
			NativeCallbacks.Post("BankDebit_continueTransactionCallbackPing", delegate
			{
				if (onComplete != null) onComplete(CancelableAPIStatus.CancelableAPIStatusError, new Error(402, "Payment refused."), null);
			});
		}

		/// <summary>
		/// Cancels the transaction and answers OK with it.
		/// </summary>
		public static void cancelTransaction(Transaction transaction, cancelTransaction_onCompleteCallback onComplete)
		{
			if (transaction != null)
			{
				transaction.mState = "canceled";
			}
			NativeCallbacks.Post("BankDebit_cancelTransactionCallbackPing", delegate
			{
				if (onComplete != null) onComplete(SimpleAPIStatus.SimpleAPIStatusOK, null, transaction);
			});
		}
	}
}
