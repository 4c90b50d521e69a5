/*
 * Holds one pending order in memory: its scalar fields match the PendingOrders columns of the same
 * names, and Items holds its lines as SaleItemData; the "None" and "Pending" defaults equal the
 * table's column defaults.
 */
namespace DalleTra.Data;

internal sealed class PendingOrderData
{
    internal int Id { get; set; }
    internal string OrderNumber { get; set; } = string.Empty;
    internal string CustomerName { get; set; } = string.Empty;
    internal string CustomerPhone { get; set; } = string.Empty;
    internal string Notes { get; set; } = string.Empty;
    internal string DiscountType { get; set; } = "None";
    internal decimal DiscountValue { get; set; }
    internal decimal Subtotal { get; set; }
    internal decimal TotalAmount { get; set; }
    internal string Status { get; set; } = "Pending";
    internal int Revision { get; set; }
    internal Guid? CheckoutLeaseToken { get; set; }
    internal List<SaleItemData> Items { get; set; } = new();
}
