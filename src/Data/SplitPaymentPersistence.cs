/*
 * Checks that a sale's payment-allocation rows agree with its header figures, then inserts those
 * rows inside the caller's transaction. Validate branches on the payment method. A deposit sale
 * may need rows covering what the deposit leaves, a split sale must allocate its whole total, and
 * a credit sale whose initial payment is split must allocate that initial payment. Any other
 * method must carry no rows. ValidateAllocations checks each row, then requires the summed amount,
 * tendered and change to equal the targets. Save does no checking of its own.
 */
using System;
using System.Collections.Generic;
using MySqlConnector;

namespace DalleTra.Data;

/// <summary>
/// Persistence and validation helpers for a Split Payment sale.
/// </summary>
internal static class SplitPaymentPersistence
{
    internal static void Validate(
        string paymentMethod,
        decimal totalAmount,
        decimal amountTendered,
        decimal changeAmount,
        int? creditCustomerId,
        decimal creditInitialPayment,
        string creditInitialPaymentMethod,
        IReadOnlyList<SalePaymentData> payments,
        decimal depositApplied = 0m)
    {
        if (string.Equals(paymentMethod, "Customer Deposit", StringComparison.Ordinal))
        {
            // The deposit must be positive, no more than the total, and have at most two decimals;
            // 10.005 rounds to 10.00, which differs, so it fails. Credit fields must be empty.
            if (depositApplied <= 0 || depositApplied > totalAmount || decimal.Round(depositApplied, 2) != depositApplied ||
                creditCustomerId != null || creditInitialPayment != 0 || !string.IsNullOrWhiteSpace(creditInitialPaymentMethod))
                throw new InvalidOperationException("Invalid customer deposit settlement.");
            var remaining = totalAmount - depositApplied;
            // A deposit covering the whole total is accepted only with no rows and zero tendered
            // and change.
            if (remaining == 0 && (payments == null || payments.Count == 0) && amountTendered == 0 && changeAmount == 0)
                return;
            // Since the deposit cannot exceed the total, remaining is never negative here; zero
            // means the deposit covered everything yet rows or cash figures were still supplied.
            if (remaining <= 0 || payments == null || payments.Count == 0)
                throw new InvalidOperationException("Additional payments must exactly cover the remaining amount.");
            // For example, a total of 100 with a deposit of 40 needs rows summing to exactly 60.
            ValidateAllocations(payments, remaining, amountTendered, changeAmount);
            return;
        }
        // Every non-deposit method must pass a zero deposit.
        if (depositApplied != 0) throw new InvalidOperationException("Deposit amount supplied for a non-deposit sale.");
        bool isSplitSale = string.Equals(paymentMethod, "Split Payment", StringComparison.Ordinal);
        // A credit sale counts as split only when its initial payment method is Split Payment.
        bool isSplitCredit = string.Equals(paymentMethod, "Credit", StringComparison.Ordinal)
            && string.Equals(creditInitialPaymentMethod, "Split Payment", StringComparison.Ordinal);

        if (!isSplitSale && !isSplitCredit)
        {
            // For any other method, a null or empty list is accepted and any rows are rejected.
            if (payments != null && payments.Count > 0)
                throw new InvalidOperationException("Unexpected payment allocations were supplied for this sale.");
            return;
        }

        // A single row is rejected even if it covers the full amount.
        if (payments == null || payments.Count < 2)
            throw new InvalidOperationException("Split payment requires at least two payment entries.");

        // A credit sale of 500 with an initial payment of 200 by split needs rows summing to 200,
        // not 500.
        decimal allocationTarget = isSplitCredit ? creditInitialPayment : totalAmount;
        if (allocationTarget <= 0 || decimal.Round(allocationTarget, 2) != allocationTarget)
            throw new InvalidOperationException("The split amount must be positive and have two decimals.");

        if (isSplitSale && (creditCustomerId != null || creditInitialPayment != 0 || !string.IsNullOrWhiteSpace(creditInitialPaymentMethod)))
            throw new InvalidOperationException("A normal split-payment sale cannot contain credit details.");

        // The initial payment must stay below the total so a balance remains owed, and the
        // customer id must be positive.
        if (isSplitCredit && (creditCustomerId == null || creditCustomerId.Value <= 0 || creditInitialPayment >= totalAmount))
            throw new InvalidOperationException("Split initial payment requires a valid outstanding credit sale.");

        ValidateAllocations(payments, allocationTarget, amountTendered, changeAmount);
    }

    private static void ValidateAllocations(
        IReadOnlyList<SalePaymentData> payments, decimal allocationTarget,
        decimal amountTendered, decimal changeAmount)
    {
        // Running totals, compared against the targets after every row passes its own checks.
        decimal sumAmount = 0m;
        decimal sumTendered = 0m;
        decimal sumChange = 0m;

        foreach (var p in payments)
        {
            if (p == null)
                throw new InvalidOperationException("An invalid payment entry was supplied.");

            // Method names are compared ordinally and case-sensitively, so "cash" is rejected.
            bool isCash = p.PaymentMethod == "Cash";
            bool isNonCash = p.PaymentMethod == "Mobile Money" ||
                             p.PaymentMethod == "Card" ||
                             p.PaymentMethod == "Bank Transfer" ||
                             p.PaymentMethod == "Other";
            if (!isCash && !isNonCash)
                throw new InvalidOperationException("An unsupported split-payment method was supplied.");
            // Each row needs a positive two-decimal amount, tendered at least the amount,
            // non-negative change, and change exactly equal to tendered minus amount; amount 30
            // with tendered 50 requires change 20.
            if (p.Amount <= 0 || decimal.Round(p.Amount, 2) != p.Amount ||
                p.AmountTendered < p.Amount || decimal.Round(p.AmountTendered, 2) != p.AmountTendered ||
                p.ChangeAmount < 0 || decimal.Round(p.ChangeAmount, 2) != p.ChangeAmount ||
                p.AmountTendered - p.Amount != p.ChangeAmount)
                throw new InvalidOperationException("A split-payment amount, tendered value, or change is invalid.");

            // Only cash rows may overpay and receive change.
            if (!isCash && (p.AmountTendered != p.Amount || p.ChangeAmount != 0))
                throw new InvalidOperationException("Non-cash split payments cannot include cash change.");
            if (p.Reference != null && p.Reference.Length > 255)
                throw new InvalidOperationException("Payment reference exceeds the allowed length.");

            sumAmount += p.Amount;
            sumTendered += p.AmountTendered;
            sumChange += p.ChangeAmount;
        }

        // Rows of Cash 30 (tendered 50, change 20) and Card 70 give 100, 120 and 20, so the header
        // must show tendered 120 and change 20.
        if (sumAmount != allocationTarget || sumTendered != amountTendered || sumChange != changeAmount)
            throw new InvalidOperationException("Split allocations do not reconcile with the amount due now.");
    }

    /// <summary>
    /// Saves child rows inside the caller's active sale transaction.
    /// </summary>
    internal static void Save(
        MySqlConnection connection,
        MySqlTransaction transaction,
        int saleId,
        IReadOnlyList<SalePaymentData> payments)
    {
        foreach (var payment in payments)
        {
            // Each row uses a fresh command enlisted in the caller's transaction; this method
            // neither commits nor rolls back.
            using var insert = connection.CreateCommand();
            insert.Transaction = transaction;
            insert.CommandText = @"INSERT INTO SalePayments
    (SaleId, PaymentMethod, Amount,
     AmountTendered, ChangeAmount, Reference)
VALUES
    (@SaleId, @PaymentMethod, @Amount,
     @AmountTendered, @ChangeAmount, @Reference);";
            insert.Parameters.AddWithValue("@SaleId", saleId);
            insert.Parameters.AddWithValue("@PaymentMethod", payment.PaymentMethod);
            insert.Parameters.AddWithValue("@Amount", payment.Amount);
            insert.Parameters.AddWithValue("@AmountTendered", payment.AmountTendered);
            insert.Parameters.AddWithValue("@ChangeAmount", payment.ChangeAmount);
            // Blank or whitespace-only references are stored as NULL.
            insert.Parameters.AddWithValue("@Reference",
                string.IsNullOrWhiteSpace(payment.Reference) ? DBNull.Value : payment.Reference);

            // Any row not reporting exactly one affected row stops the loop with an exception,
            // leaving earlier inserts to the caller's transaction.
            if (insert.ExecuteNonQuery() != 1)
                throw new InvalidOperationException(
                    "A split payment could not be saved. The entire sale was rolled back.");
        }
    }
}
