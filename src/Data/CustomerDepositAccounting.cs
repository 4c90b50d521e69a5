/*
 * Adds customer deposit money to payment summaries and reports deposit totals. ReadNetMovement
 * turns deposit receipts and refunds in a time range into one net amount per payment method. The
 * two Add methods fold those amounts into the first row of a summary table the caller has already
 * built, using the caller's open connection. GetDepositTotals opens its own connection and returns
 * today's receipts and refunds along with the all-time deposit balance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;

namespace DalleTra.Data
{
    internal static class CustomerDepositAccounting
    {
        /// <summary>
        /// Accepted payment method values. A grouped row with any other value makes ReadNetMovement
        /// throw, which is why AddToDailyReconciliation can look up every key in its column map
        /// without a miss.
        /// </summary>
        private static readonly string[] Methods = { "Cash", "Mobile Money", "Card", "Bank Transfer", "Other" };

        // Net deposit money per payment method: receipts minus refunds,
        // excluding internal restores tied to a sale.
        private static Dictionary<string, decimal> ReadNetMovement(MySqlConnection connection, DateTime from, DateTime toExclusive)
        {
            using var cmd = connection.CreateCommand();
            // The range is half-open, so a row stamped exactly at toExclusive belongs to the next
            // period.
            cmd.CommandText = @"SELECT PaymentMethod,
    SUM(CASE TransactionType
        WHEN 'Received' THEN Amount
        WHEN 'Refund' THEN -Amount
        ELSE 0 END) AS NetAmount
FROM CustomerDepositTransactions
WHERE CreatedAt >= @from AND CreatedAt < @to
  AND TransactionType IN ('Received', 'Refund')
  AND SaleId IS NULL -- internal restore is NOT money collected
GROUP BY PaymentMethod;";
            cmd.Parameters.AddWithValue("@from", from);
            cmd.Parameters.AddWithValue("@to", toExclusive);
            using var reader = cmd.ExecuteReader();
            var result = new Dictionary<string, decimal>(StringComparer.Ordinal);
            while (reader.Read())
            {
                if (reader.IsDBNull(0))
                {
                    throw new DataException("A deposit receipt or refund has no payment method.");
                }

                var method = reader.GetString(0);
                if (Array.IndexOf(Methods, method) < 0)
                {
                    throw new DataException("An unrecognized deposit payment method was recorded.");
                }

                // Example: cash receipts of 500 and a cash refund of 200 give 300; a method whose
                // refunds exceed its receipts yields a negative value.
                result[method] = Convert.ToDecimal(reader.GetValue(1));
            }

            return result;
        }

        internal static DataTable AddToDailyReconciliation(MySqlConnection connection, DataTable result, DateTime date)
        {
            // With no summary row there is nothing to add to, so the table comes back unchanged
            // and the database is not queried.
            if (result.Rows.Count == 0)
            {
                return result;
            }

            var row = result.Rows[0];
            var columns = new Dictionary<string, string>(StringComparer.Ordinal)
            { ["Cash"] = "CashReceived", ["Mobile Money"] = "MobileMoneyReceived", ["Card"] = "CardReceived", ["Bank Transfer"] = "BankTransferReceived", ["Other"] = "OtherReceived" };
            // The day runs from midnight of date to the next midnight, whatever time of day date
            // carries.
            foreach (var movement in ReadNetMovement(connection, date.Date, date.Date.AddDays(1)))
            {
                // Adds to the existing figure instead of replacing it, so calling this twice on
                // the same table counts the deposits twice.
                row[columns[movement.Key]] = Convert.ToDecimal(row[columns[movement.Key]]) + movement.Value;
            }

            return result;
        }

        internal static DataTable AddToDashboardCollections(MySqlConnection connection, DataTable result, DateTime from, DateTime toExclusive)
        {
            if (result.Rows.Count == 0)
            {
                return result;
            }

            var row = result.Rows[0];
            foreach (var movement in ReadNetMovement(connection, from, toExclusive))
            {
                // Each method feeds TotalReceived and exactly one of CashReceived or
                // NonCashReceived; a net 150 by Mobile Money adds 150 to NonCashReceived,
                // MobileMoneyReceived and TotalReceived.
                decimal amount = movement.Value;
                if (movement.Key == "Cash")
                {
                    row["CashReceived"] = Convert.ToDecimal(row["CashReceived"]) + amount;
                }
                else
                {
                    row["NonCashReceived"] = Convert.ToDecimal(row["NonCashReceived"]) + amount;
                }

                if (movement.Key == "Mobile Money")
                {
                    row["MobileMoneyReceived"] = Convert.ToDecimal(row["MobileMoneyReceived"]) + amount;
                }

                row["TotalReceived"] = Convert.ToDecimal(row["TotalReceived"]) + amount;
            }

            return result;
        }

        internal static (decimal Collected, decimal Refunded, decimal Liability) GetDepositTotals()
        {
            using var connection = DatabaseHelper.GetConnection();
            connection.Open();
            using var cmd = connection.CreateCommand();
            // Collected counts only today's receipts not tied to a sale, while Refunded counts all
            // of today's refunds. Liability ignores dates: all receipts minus refunds minus
            // amounts applied to sales. COALESCE turns an empty table into zeros.
            cmd.CommandText = @"SELECT
    COALESCE(SUM(CASE WHEN TransactionType = 'Received'
        AND SaleId IS NULL
        AND CreatedAt >= @today AND CreatedAt < @tomorrow THEN Amount ELSE 0 END),0),
    COALESCE(SUM(CASE WHEN TransactionType = 'Refund'
        AND CreatedAt >= @today AND CreatedAt < @tomorrow THEN Amount ELSE 0 END),0),
    COALESCE(SUM(CASE TransactionType
        WHEN 'Received' THEN Amount
        WHEN 'Refund' THEN -Amount
        WHEN 'AppliedToSale' THEN -Amount
        ELSE 0 END),0)
FROM CustomerDepositTransactions;";
            cmd.Parameters.AddWithValue("@today", DateTime.Today);
            cmd.Parameters.AddWithValue("@tomorrow", DateTime.Today.AddDays(1));
            using var reader = cmd.ExecuteReader();
            if (!reader.Read())
            {
                throw new DataException("Deposit totals could not be calculated.");
            }

            var collected = Convert.ToDecimal(reader.GetValue(0));
            var refunded = Convert.ToDecimal(reader.GetValue(1));
            var liability = Convert.ToDecimal(reader.GetValue(2));
            // A negative balance means more was refunded or applied than received, so it is raised
            // as an error instead of returned.
            if (liability < 0)
            {
                throw new DataException("Deposit liability is negative. Investigate deposit transactions.");
            }

            return (collected, refunded, liability);
        }
    }
}
