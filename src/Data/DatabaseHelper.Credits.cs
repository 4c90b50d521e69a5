/*
 * Inserts one repayment allocation row into CreditPayments, using the connection and transaction
 * carried in a RepaymentTransactionContext that the caller fills once and passes by reference.
 * Each call shares the context's sale id, payment date and notes, and only the method, amount and
 * reference vary.
 */
using MySqlConnector;
using System;
using System.Data.Common;
using System.Runtime.InteropServices;

namespace DalleTra.Data
{
    public static partial class DatabaseHelper
    {
        private static void AddCreditRepaymentAllocation(
            string method,
            decimal value,
            string reference,
            ref RepaymentTransactionContext context)
        {
            using var command =
                context.connection.CreateCommand();

            command.Transaction =
                context.transaction;

            command.CommandText =
                @"INSERT INTO CreditPayments
  (CreditSaleId, PaymentDate, Amount,
   PaymentMethod, Reference, Notes)
VALUES
  (@CreditSaleId, @PaymentDate, @Amount,
   @PaymentMethod, @Reference, @Notes);";

            command.Parameters.AddWithValue(
                "@CreditSaleId",
                context.creditSaleId);

            // The date goes in as text with whole seconds, so any fractional seconds on
            // context.paymentDate are dropped.
            command.Parameters.AddWithValue(
                "@PaymentDate",
                context.paymentDate
                    .ToString("yyyy-MM-dd HH:mm:ss"));

            command.Parameters.AddWithValue(
                "@Amount",
                value);

            command.Parameters.AddWithValue(
                "@PaymentMethod",
                method);

            // A null, empty or whitespace-only reference is stored as NULL; any other reference is
            // stored with surrounding whitespace trimmed.
            command.Parameters.AddWithValue(
                "@Reference",
                string.IsNullOrWhiteSpace(reference)
                    ? (object)DBNull.Value
                    : reference.Trim());

            command.Parameters.AddWithValue(
                "@Notes",
                context.savedNotes);

            int rows =
                command.ExecuteNonQuery();

            // Any count other than one throws, so the exception reaches whoever owns
            // context.transaction; rows already written in that transaction are not undone here.
            if (rows != 1)
            {
                throw new InvalidOperationException(
                    "A repayment allocation could not be saved.");
            }
        }

        /// <summary>
        /// Holds the shared state for one repayment's allocations. LayoutKind.Auto lets the runtime
        /// order the fields.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct RepaymentTransactionContext
        {
            public MySqlConnection connection;
            public MySqlTransaction? transaction;
            public int creditSaleId;
            public DateTime paymentDate;
            public string savedNotes;
        }
    }
}
