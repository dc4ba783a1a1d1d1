// Stand-in for the Mobage platform SDK (sign-in, bank, analytics): BankDebit, the bank's debit of gold for a
// transaction the game server created. The bank is unpaid: every authorize/continue is refused, unless a test marks
// it paid (see the test-only section). Answers arrive on a later frame through the game's NDKPlugin.

namespace Mobage {
	public class BankDebit {
		public delegate void getTransaction_onCompleteCallback(SimpleAPIStatus status, Error error, Transaction transaction);
		public delegate void authorizeTransaction_onCompleteCallback(SimpleAPIStatus status, Error error, Transaction transaction);
		public delegate void continueTransaction_onCompleteCallback(CancelableAPIStatus status, Error error, Transaction transaction);
		public delegate void cancelTransaction_onCompleteCallback(SimpleAPIStatus status, Error error, Transaction transaction);

		/// <summary>Whether payments go through; false unless a test calls TestMarkPaid(true).</summary>
		internal static bool sPaid = false;
		/// <summary>The user's gold coin balance, as getCurrentBalance answers it.</summary>
		internal static int sBalance = 0;

		/// <summary>
		/// Answers OK with the transaction of that id (Error and no transaction when the id is empty).
		/// </summary>
		public static void getTransaction(string transactionId, getTransaction_onCompleteCallback onComplete) {
			SimpleAPIStatus status = SimpleAPIStatus.SimpleAPIStatusOK;
			Error error = null;
			Transaction transaction = null;
			if (string.IsNullOrEmpty(transactionId)) {
				status = SimpleAPIStatus.SimpleAPIStatusError;
				error = new Error(404, "No such transaction.");
			} else {
				transaction = new Transaction(transactionId, "new");
			}
			NativeCallbacks.Post("BankDebit_getTransactionCallbackPing", delegate {
				if (onComplete != null) onComplete(status, error, transaction);
			});
		}

		/// <summary>
		/// Debits the transaction: refused (Error, no transaction) while unpaid; OK with the transaction when paid.
		/// </summary>
		public static void authorizeTransaction(Transaction transaction, authorizeTransaction_onCompleteCallback onComplete) {
			Transaction answer = Debit(transaction, "authorized");
			SimpleAPIStatus status = answer != null ? SimpleAPIStatus.SimpleAPIStatusOK : SimpleAPIStatus.SimpleAPIStatusError;
			Error error = answer != null ? null : new Error(402, "Payment refused.");
			NativeCallbacks.Post("BankDebit_authorizeTransactionCallbackPing", delegate {
				if (onComplete != null) onComplete(status, error, answer);
			});
		}

		/// <summary>
		/// Continues the transaction: refused (Error, no transaction) while unpaid; OK with the transaction when paid.
		/// </summary>
		public static void continueTransaction(Transaction transaction, continueTransaction_onCompleteCallback onComplete) {
			Transaction answer = Debit(transaction, "closed");
			CancelableAPIStatus status = answer != null ? CancelableAPIStatus.CancelableAPIStatusOK : CancelableAPIStatus.CancelableAPIStatusError;
			Error error = answer != null ? null : new Error(402, "Payment refused.");
			NativeCallbacks.Post("BankDebit_continueTransactionCallbackPing", delegate {
				if (onComplete != null) onComplete(status, error, answer);
			});
		}

		/// <summary>
		/// Cancels the transaction and answers OK with it.
		/// </summary>
		public static void cancelTransaction(Transaction transaction, cancelTransaction_onCompleteCallback onComplete) {
			if (transaction != null) {
				transaction.mState = "canceled";
			}
			NativeCallbacks.Post("BankDebit_cancelTransactionCallbackPing", delegate {
				if (onComplete != null) onComplete(SimpleAPIStatus.SimpleAPIStatusOK, null, transaction);
			});
		}

		static Transaction Debit(Transaction transaction, string state) {
			if (transaction == null || !sPaid || transaction.mState == "canceled") {
				return null;
			}
			transaction.mState = state;
			return transaction;
		}

		#region Test-only: not part of the SDK; called by tests only, never by the game
		/// <summary>
		/// Test-only switch: true makes the bank paid (debits and shop purchases go through, and a shop purchase
		/// raises the balance by the item's price); false makes it unpaid again (the default).
		/// </summary>
		public static void TestMarkPaid(bool paid) {
			sPaid = paid;
		}
		#endregion
	}
}
