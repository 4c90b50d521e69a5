/*
 * Runs the checkout screen: products are filtered from the database, added to an in-memory cart of
 * SaleItemData lines, and every change to the cart, discount or payment fields redraws the figures
 * through ShowCart and ShowPayment. CompleteSale collects the payment details for the chosen
 * method, which may mean opening the split or deposit dialog, then records everything in one
 * DatabaseHelper.CompleteSale call. HoldOrder and ShowHeldOrders save carts to PendingOrderStore
 * and load them back, and _pendingOrder links the cart on screen to its stored order. Both
 * held-order paths first pass through PendingOrdersReadyAsync, which can launch the server's
 * schema upgrade.
 */
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using DalleTra.Data;
using DalleTra.Helpers;
using DalleTra.Licensing;

namespace DalleTra.Views
{
    /// <summary>
    /// The checkout: a cart of products and custom lines with a discount, paid by one method,
    /// on credit, split over several methods or from a customer deposit, and recorded through
    /// DatabaseHelper.CompleteSale. A cart can be held as a pending order, resumed later, and
    /// completed with the held order's id and revision.
    /// </summary>
    public class SalesView : UserControl
    {
        /// <summary>
        /// The methods that pay the amount due directly. The main method list adds split, credit
        /// and deposit to these, and the initial-payment list adds only split.
        /// </summary>
        private static readonly string[] PaidMethods = { "Cash", "Mobile Money", "Card", "Bank Transfer", "Other" };
        /// <summary>
        /// Called after a sale is recorded and the cart is emptied, just before the receipt opens.
        /// </summary>
        private readonly Action _saleCompleted;
        /// <summary>
        /// The cart itself. The cart grid is rebuilt from this list in order, so a grid row index
        /// is also the index of its item here.
        /// </summary>
        private readonly List<SaleItemData> _items = new();
        // The held order on screen: set when a cart is resumed, cleared with the cart.
        private PendingOrderData? _pendingOrder;
        /// <summary>
        /// The product table's view. Its RowFilter hides inactive products and applies the search
        /// text.
        /// </summary>
        private DataView? _productRows;
        private readonly TextBox _search = new();
        private readonly DataGridView _products = Grid(Column("Name", "Product"), Column("Category", "Category"), Column("SellingPrice", "Price"));
        /// <summary>
        /// Quantity to add with the next product, set back to 1 after each add.
        /// </summary>
        private readonly NumericUpDown _quantity = new() { DecimalPlaces = 2, Minimum = 0.01m, Maximum = 100000m, Value = 1m };
        private readonly DataGridView _cart = Grid(Column("Description", "Item"), Column("Quantity", "Qty"), Column("UnitPrice", "Unit Price"), Column("LineTotal", "Line Total"));
        private readonly Label _order = new() { AutoSize = true, ForeColor = Color.DarkOrange, Font = new Font("Segoe UI", 11F, FontStyle.Bold) };
        private readonly Label _subtotal = Figure(), _total = Figure(), _change = Figure();
        private readonly ComboBox _discountType = Choice("None", "Amount", "Percent");
        private readonly NumericUpDown _discount = Amount();
        /// <summary>
        /// The three methods after the paid ones are handled apart in CompleteSale: split opens its
        /// dialog, credit takes an initial payment, and deposit opens the deposit checkout.
        /// </summary>
        private readonly ComboBox _method = Choice(PaidMethods.Concat(new[] { "Split Payment", "Credit", "Customer Deposit" }).ToArray());
        // Typed or picked; a name that matches a customer selects that customer.
        private readonly ComboBox _customer = new() { DropDownStyle = ComboBoxStyle.DropDown, AutoCompleteMode = AutoCompleteMode.SuggestAppend, AutoCompleteSource = AutoCompleteSource.ListItems };
        /// <summary>
        /// Amount paid now on a credit sale. It is enabled only when the method is Credit.
        /// </summary>
        private readonly NumericUpDown _initial = Amount();
        /// <summary>
        /// An initial credit payment can be cash, any other paid method or a split, but never
        /// credit or deposit.
        /// </summary>
        private readonly ComboBox _initialMethod = Choice(PaidMethods.Concat(new[] { "Split Payment" }).ToArray());
        /// <summary>
        /// Enabled only when cash is the thing being paid, either the whole total or the initial
        /// credit payment.
        /// </summary>
        private readonly NumericUpDown _tendered = Amount();
        private readonly Button _complete = CreateButton("Complete Sale", Color.Teal);
        private readonly Button _hold = CreateButton("Hold Order", Color.DarkOrange);

        /// <summary>
        /// Lays out every control at fixed coordinates, wires the events, then loads the products
        /// and customers and draws the empty cart.
        /// </summary>
        public SalesView(Action saleCompleted)
        {
            _saleCompleted = saleCompleted;
            Font = new Font("Segoe UI", 10F);
            BackColor = Color.White;
            Controls.Add(new Label { Text = "Sales", Font = new Font("Segoe UI", 15F, FontStyle.Bold), AutoSize = true, Location = new Point(20, 12) });
            _order.Location = new Point(560, 20);
            Controls.Add(_order);

            Field("Search products", _search, 20, 55, 520);
            _products.SetBounds(20, 110, 520, 520);
            _products.Columns["SellingPrice"].DefaultCellStyle.Format = "N2";
            Controls.Add(_products);
            Field("Quantity", _quantity, 20, 640, 120);
            AddButton("Add to Cart", Color.SteelBlue, 155, 662, 150).Click += (_, _) => AddProduct();
            AddButton("Custom Sale", Color.SteelBlue, 315, 662, 150).Click += (_, _) => AddCustomLine();

            _cart.SetBounds(560, 55, 700, 290);
            Controls.Add(_cart);
            AddButton("Remove Line", Color.Firebrick, 560, 355, 130).Click += (_, _) => RemoveLine();
            AddButton("Clear Cart", Color.Firebrick, 700, 355, 130).Click += (_, _) => ClearCart();

            Field("Subtotal", _subtotal, 560, 405, 150);
            Field("Discount", _discountType, 720, 405, 120);
            Field("Discount value", _discount, 850, 405, 130);
            Field("Total", _total, 1000, 405, 150);
            Field("Payment method", _method, 560, 470, 180);
            Field("Customer (credit, deposit or held order)", _customer, 760, 470, 300);
            AddButton("New Customer", Color.SteelBlue, 1070, 490, 140).Click += (_, _) => AddCustomer();
            Field("Initial payment (credit)", _initial, 560, 535, 180);
            Field("Initial payment method", _initialMethod, 760, 535, 180);
            Field("Cash tendered", _tendered, 960, 535, 140);
            Field("Change", _change, 1110, 535, 120);

            Place(_complete, 560, 610, 200);
            Place(_hold, 775, 610, 150);
            AddButton("Held Orders", Color.SteelBlue, 940, 610, 150).Click += (_, _) => ShowHeldOrders();
            // The two main action buttons are taller than the 34-pixel default that Place gives.
            _complete.Height = _hold.Height = 45;
            _complete.Click += (_, _) => CompleteSale();
            _hold.Click += (_, _) => HoldOrder();

            _search.TextChanged += (_, _) => FilterProducts();
            _products.CellDoubleClick += (_, e) => { if (e.RowIndex >= 0) AddProduct(); };
            // Choice selected "None" before this handler was attached, so the handler has not run
            // yet. That is why the discount box is disabled explicitly further down.
            _discountType.SelectedIndexChanged += (_, _) =>
            {
                // "None" carries no value; a percentage goes up to 100.
                _discount.Enabled = _discountType.Text != "None";
                _discount.Maximum = _discountType.Text == "Percent" ? 100m : 999999999m;
                if (!_discount.Enabled) _discount.Value = 0m;
                ShowCart();
            };
            // Any change to the discount value redraws the totals, and the change as well.
            _discount.ValueChanged += (_, _) => ShowCart();
            _discount.Enabled = false;
            // The payment fields only affect what is enabled and the change shown, so they call
            // ShowPayment and not ShowCart.
            _method.SelectedIndexChanged += (_, _) => ShowPayment();
            _initialMethod.SelectedIndexChanged += (_, _) => ShowPayment();
            _initial.ValueChanged += (_, _) => ShowPayment();
            _tendered.ValueChanged += (_, _) => ShowPayment();

            RefreshSalesGlobal();
            ShowCart();
        }

        /// <summary>
        /// Reloads the products and customers, keeping the current search filter and whatever was
        /// typed in the customer box.
        /// </summary>
        public void RefreshSalesGlobal()
        {
            _productRows = DatabaseHelper.GetProducts().DefaultView;
            // The filter is applied before binding, so the grid shows filtered rows from the
            // start.
            FilterProducts();
            _products.DataSource = _productRows;
            // Binding a new source and clearing the selection both change the combo box text. The
            // typed text is saved here and put back after.
            string typed = _customer.Text;
            _customer.DataSource = DatabaseHelper.GetCustomers();
            _customer.DisplayMember = "Name";
            _customer.ValueMember = "Id";
            // No customer is picked by default. The restored text then decides the customer
            // through SelectedCustomer's name match.
            _customer.SelectedIndex = -1;
            _customer.Text = typed;
        }

        /// <summary>
        /// Builds a read-only grid that selects one whole row at a time. Because
        /// AutoGenerateColumns is off, only the given columns appear.
        /// </summary>
        private static DataGridView Grid(params DataGridViewColumn[] columns)
        {
            var grid = new DataGridView
            {
                AutoGenerateColumns = false, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                MultiSelect = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, BackgroundColor = Color.White
            };
            grid.Columns.AddRange(columns);
            return grid;
        }

        /// <summary>
        /// The column's Name equals its data property, so a column can be found by property, as in
        /// Columns["SellingPrice"].
        /// </summary>
        private static DataGridViewColumn Column(string property, string header) =>
            new DataGridViewTextBoxColumn { Name = property, DataPropertyName = property, HeaderText = header };

        private static Label Figure() => new() { Text = "0.00", Font = new Font("Segoe UI", 12F, FontStyle.Bold) };

        /// <summary>
        /// A fixed list with its first item selected.
        /// </summary>
        private static ComboBox Choice(params string[] items)
        {
            var choice = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            choice.Items.AddRange(items);
            choice.SelectedIndex = 0;
            return choice;
        }

        /// <summary>
        /// An amount box from 0 to 999,999,999 with two decimals.
        /// </summary>
        private static NumericUpDown Amount() => new() { DecimalPlaces = 2, Maximum = 999999999m, ThousandsSeparator = true };

        private static Button CreateButton(string text, Color color) => new()
        {
            Text = text, BackColor = color, ForeColor = Color.White, FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand, Font = new Font("Segoe UI", 10F, FontStyle.Bold)
        };

        private Button AddButton(string text, Color color, int x, int y, int width) => Place(CreateButton(text, color), x, y, width);

        /// <summary>
        /// Gives the button the shared 34-pixel height and adds it to the view.
        /// </summary>
        private Button Place(Button button, int x, int y, int width)
        {
            button.SetBounds(x, y, width, 34);
            Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Puts the caption 22 pixels above the input. Label inputs get a height of 28, and other
        /// inputs keep their own height.
        /// </summary>
        private void Field(string caption, Control input, int x, int y, int width)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(x, y), AutoSize = true });
            input.SetBounds(x, y + 22, width, input is Label ? 28 : input.Height);
            Controls.Add(input);
        }

        /// <summary>Active products whose name holds the search text; LIKE's wildcards are taken literally.</summary>
        private void FilterProducts()
        {
            if (_productRows == null) return;
            // Each bracket, asterisk or percent sign is wrapped in brackets, and each apostrophe
            // is doubled. For example, 50% becomes 50[%], which matches a literal percent sign
            // inside the quoted LIKE pattern.
            string text = Regex.Replace(_search.Text.Trim(), @"[\[\]*%]", "[$0]").Replace("'", "''");
            _productRows.RowFilter = "Status = 'Yes' AND Name LIKE '%" + text + "%'";
        }

        /// <summary>
        /// Finds the first customer whose name equals the typed text, ignoring case and surrounding
        /// spaces. It returns null when nothing matches or no customer table is bound.
        /// </summary>
        private DataRow? SelectedCustomer => (_customer.DataSource as DataTable)?.Rows.Cast<DataRow>().FirstOrDefault(row =>
            string.Equals(Convert.ToString(row["Name"]), _customer.Text.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Each line total was already rounded to two places, so the subtotal is their exact sum.
        /// </summary>
        private decimal Subtotal => _items.Sum(item => item.LineTotal);

        // The total is computed as the held order stores it, so a resumed order checks out equal.
        private decimal Total => PendingOrderStore.Total(Subtotal, _discountType.Text, _discount.Value);

        /// <summary>
        /// Rebuilds the cart grid from _items and shows the subtotal, total and held-order label.
        /// Both actions are enabled only while the cart has a line.
        /// </summary>
        private void ShowCart()
        {
            _cart.Rows.Clear();
            foreach (SaleItemData item in _items)
            {
                // A quantity keeps up to four decimals without padding: 2 shows as 2, and 1.5
                // shows as 1.5.
                _cart.Rows.Add(item.Description, item.Quantity.ToString("0.####"), item.UnitPrice.ToString("N2"), item.LineTotal.ToString("N2"));
            }
            _subtotal.Text = Subtotal.ToString("N2");
            _total.Text = Total.ToString("N2");
            _order.Text = _pendingOrder == null ? "" : "Held order " + _pendingOrder.OrderNumber;
            _complete.Enabled = _hold.Enabled = _items.Count > 0;
            // The total may have changed, so the change owed is worked out again.
            ShowPayment();
        }

        /// <summary>
        /// Credit takes an initial payment now; cash, whether the whole total or the initial
        /// payment, takes the amount tendered and gives change.
        /// </summary>
        private void ShowPayment()
        {
            bool credit = _method.Text == "Credit";
            _initial.Enabled = _initialMethod.Enabled = credit;
            // What the cash covers: the initial payment on credit, otherwise the whole total.
            decimal due = credit ? _initial.Value : Total;
            _tendered.Enabled = credit ? _initial.Value > 0 && _initialMethod.Text == "Cash" : _method.Text == "Cash";
            // Change shows only for an enabled cash field that exceeds the amount due. For
            // example, a total of 950.00 with 1,000.00 tendered shows 50.00, and tendering less
            // shows 0.00.
            _change.Text = (_tendered.Enabled && _tendered.Value > due ? _tendered.Value - due : 0m).ToString("N2");
        }

        /// <summary>A product that tracks inventory without a mapping cannot be sold (CompleteSale refuses it).</summary>
        private void AddProduct()
        {
            // Works on the highlighted product row and does nothing when no row is current.
            if (_products.CurrentRow?.DataBoundItem is not DataRowView row) return;
            int productId = Convert.ToInt32(row["Id"]);
            try
            {
                if (DatabaseHelper.ProductRequiresInventoryMapping(productId))
                {
                    MessageBox.Show(this, row["Name"] + " has inventory tracking enabled but no inventory mapping configured, so it cannot be sold.\n\nConfigure its inventory mapping on the Products page first.",
                        "Sales", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            catch (Exception ex)
            {
                // A failed mapping check shows its message and adds nothing.
                MessageBox.Show(this, ex.Message, "Sales", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Adding a product already in the cart raises that line's quantity instead of adding a
            // second line.
            SaleItemData? line = _items.FirstOrDefault(item => item.ProductId == productId);
            if (line == null)
            {
                line = new SaleItemData { ProductId = productId, Description = Convert.ToString(row["Name"])!, UnitPrice = Convert.ToDecimal(row["SellingPrice"]) };
                _items.Add(line);
            }
            line.Quantity += _quantity.Value;
            // For example, 1.5 × 3.33 = 4.995, which is stored as 5.00.
            line.LineTotal = Math.Round(line.Quantity * line.UnitPrice, 2, MidpointRounding.AwayFromZero);
            _quantity.Value = 1m;
            ShowCart();
        }

        /// <summary>
        /// The dialog's item is added as a new line as it is, only when the dialog returns OK with
        /// an item.
        /// </summary>
        private void AddCustomLine()
        {
            using var custom = new CustomSaleForm();
            if (custom.ShowDialog(this) == DialogResult.OK && custom.CustomSaleItem != null)
            {
                _items.Add(custom.CustomSaleItem);
                ShowCart();
            }
        }

        private void RemoveLine()
        {
            if (_cart.CurrentRow == null) return;
            // This works because ShowCart adds grid rows in _items order.
            _items.RemoveAt(_cart.CurrentRow.Index);
            ShowCart();
        }

        /// <summary>
        /// Resets the cart, the held-order link, the discount, the method, the customer and the
        /// payment fields.
        /// </summary>
        private void ClearCart()
        {
            _items.Clear();
            _pendingOrder = null;
            // When the type actually changes back to "None", its handler disables the discount and
            // sets it to 0.
            _discountType.SelectedIndex = 0;
            _method.SelectedIndex = 0;
            _customer.Text = "";
            // Both amount fields are set to 0.
            _initial.Value = _tendered.Value = 0m;
            ShowCart();
        }

        private void AddCustomer()
        {
            try
            {
                // The new customer takes the typed name in title case, with the other four fields
                // left empty.
                int customerId = DatabaseHelper.AddCustomer(TitleCaseHelper.Format(_customer.Text.Trim()), "", "", "", "");
                RefreshSalesGlobal();
                // Selected by the returned id after the reload, so the new name appears in the
                // box.
                _customer.SelectedValue = customerId;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "New Customer", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Gathers the payment the chosen method needs (the split or deposit dialogs included),
        /// records the sale, empties the cart and shows the receipt. A resumed held order is
        /// completed with the id and revision it was loaded at.
        /// </summary>
        private void CompleteSale()
        {
            // All figures are taken once at the start, so the sale is recorded with the values
            // that were on screen.
            string method = _method.Text;
            decimal subtotal = Subtotal, total = Total, tendered = 0m, change = 0m, initial = 0m, applied = 0m;
            string? initialMethod = null;
            // Matched by name. Only a credit sale passes this id on to the save, but the deposit
            // dialog receives it for any sale.
            int? customerId = SelectedCustomer is DataRow customer ? Convert.ToInt32(customer["Id"]) : null;
            int? depositId = null;
            List<SalePaymentData>? payments = null;
            int saleId;
            try
            {
                if (method == "Customer Deposit")
                {
                    using var deposit = new CustomerDepositCheckoutForm(total, customerId);
                    // Cancelling the deposit, or later the split dialog, returns with the cart
                    // left as it was.
                    if (deposit.ShowDialog(this) != DialogResult.OK) return;
                    depositId = deposit.DepositId;
                    applied = deposit.AppliedAmount;
                    payments = deposit.NewPayments;
                    tendered = deposit.NewAmountTendered;
                    change = deposit.NewChange;
                }
                else
                {
                    bool credit = method == "Credit";
                    // A credit sale with no initial payment leaves initialMethod null, so
                    // dueMethod is empty and tendered falls through to a due amount of 0.
                    if (credit && _initial.Value > 0m)
                    {
                        initial = _initial.Value;
                        initialMethod = _initialMethod.Text;
                    }
                    decimal due = credit ? initial : total;
                    string dueMethod = credit ? initialMethod ?? "" : method;
                    if (dueMethod == "Split Payment")
                    {
                        // The split dialog is asked to allocate only the amount due, which is the
                        // initial payment on credit.
                        using var split = new SplitPaymentForm(due);
                        if (split.ShowDialog(this) != DialogResult.OK) return;
                        payments = split.Payments;
                        tendered = payments.Sum(payment => payment.AmountTendered);
                        change = payments.Sum(payment => payment.ChangeAmount);
                    }
                    else if (dueMethod == "Cash")
                    {
                        tendered = _tendered.Value;
                        // The exception is caught below and shown as a warning, and the cart
                        // stays.
                        if (tendered < due) throw new InvalidOperationException("The cash tendered is less than the amount due.");
                        change = tendered - due;
                    }
                    else
                    {
                        // Non-cash methods are tendered exactly the amount due, with no change.
                        tendered = due;
                    }
                }
                // The discount amount is the subtotal minus the total. A resumed held order also
                // passes its id and revision.
                saleId = DatabaseHelper.CompleteSale(NewSaleNumber(), method, subtotal, _discountType.Text, _discount.Value,
                    subtotal - total, total, tendered, change, _items, method == "Credit" ? customerId : null, initial,
                    initialMethod, payments, depositId, applied, _pendingOrder?.Id, _pendingOrder?.Revision);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Sales", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The cart is emptied before the callback and the receipt, so the screen is ready for
            // the next sale while the receipt is open.
            ClearCart();
            _saleCompleted();
            using var receipt = new ReceiptPreviewForm(saleId);
            receipt.ShowDialog(this);
        }

        /// <summary>Sale numbers are made as held-order and deposit numbers are: prefix, UTC date, 12 hex digits.</summary>
        private static string NewSaleNumber() =>
            "SALE-" + DateTime.UtcNow.ToString("yyMMdd", CultureInfo.InvariantCulture) + "-" +
            Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();

        /// <summary>
        /// Saves the cart as a pending order (a resumed order is updated at its revision) and
        /// empties the screen for the next customer.
        /// </summary>
        private async void HoldOrder()
        {
            // Stops here if the tables are missing and the upgrade was declined, refused or
            // failed.
            if (!await PendingOrdersReadyAsync()) return;
            // Reusing the resumed order object carries its id and revision into Save.
            PendingOrderData order = _pendingOrder ?? new PendingOrderData();
            order.CustomerName = _customer.Text.Trim();
            // If the typed name matches no customer, the phone already on the order is kept.
            order.CustomerPhone = SelectedCustomer is DataRow customer ? Convert.ToString(customer["Phone"]) : order.CustomerPhone;
            order.DiscountType = _discountType.Text;
            order.DiscountValue = _discount.Value;
            // A copy of the list, so ClearCart emptying _items after the save leaves the order's
            // items intact.
            order.Items = _items.ToList();
            try
            {
                PendingOrderStore.Save(order);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Hold Order", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            ClearCart();
            // The number shown is read from the order after Save.
            MessageBox.Show(this, "The order is held as " + order.OrderNumber + ".", "Hold Order", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>The held orders: resume one into the cart, or cancel one.</summary>
        private async void ShowHeldOrders()
        {
            if (!await PendingOrdersReadyAsync()) return;
            // The dialog is built on the spot and disposed when this method ends.
            using var dialog = new Form
            {
                Text = "Held Orders", StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(900, 470),
                ShowIcon = false, ShowInTaskbar = false, MinimizeBox = false, Font = Font, BackColor = Color.White
            };
            DataGridView list = Grid(Column("OrderNumber", "Order"), Column("CustomerName", "Customer"), Column("CustomerPhone", "Phone"),
                Column("TotalAmount", "Total"), Column("UpdatedAt", "Last Saved"), Column("UpdatedBy", "Saved By"));
            list.SetBounds(15, 15, 870, 390);
            list.Columns["TotalAmount"].DefaultCellStyle.Format = "N2";
            dialog.Controls.Add(list);
            // Adds a button that runs an action on the selected order and then reloads the list.
            // Any error is shown over the dialog, and the dialog stays open.
            void AddRowActionButton(string text, int x, Action<DataRow> act)
            {
                var button = new Button { Text = text, Location = new Point(x, 420), Size = new Size(140, 35) };
                button.Click += (_, _) =>
                {
                    if (list.CurrentRow?.DataBoundItem is not DataRowView row) return;
                    try
                    {
                        act(row.Row);
                        list.DataSource = PendingOrderStore.ListPending();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(dialog, ex.Message, "Held Orders", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                };
                dialog.Controls.Add(button);
            }
            AddRowActionButton("Resume", 15, row =>
            {
                // The order is loaded in full by id, since the list rows hold only summary
                // columns.
                PendingOrderData order = PendingOrderStore.Load(Convert.ToInt32(row["Id"]));
                // ClearCart sets _pendingOrder to null, so the loaded order is attached after it.
                ClearCart();
                _pendingOrder = order;
                _items.AddRange(order.Items);
                // The type is set before the value so its handler has set the allowed range and
                // enabled state first. Otherwise that handler could reset the value to 0.
                _discountType.SelectedItem = order.DiscountType;
                _discount.Value = order.DiscountValue;
                _customer.Text = order.CustomerName;
                ShowCart();
                // Setting DialogResult closes the modal dialog after the list reload in the button
                // handler.
                dialog.DialogResult = DialogResult.OK;
            });
            AddRowActionButton("Cancel Order", 165, row =>
            {
                // The default button is No.
                if (MessageBox.Show(dialog, "Cancel held order " + row["OrderNumber"] + "?", "Held Orders", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    // The revision comes from the listed row.
                    PendingOrderStore.Cancel(Convert.ToInt32(row["Id"]), Convert.ToInt32(row["Revision"]));
                }
            });
            var close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(745, 420), Size = new Size(140, 35) };
            dialog.Controls.Add(close);
            dialog.CancelButton = close;
            try
            {
                list.DataSource = PendingOrderStore.ListPending();
            }
            catch (Exception ex)
            {
                // If the first load fails, the dialog is never shown.
                MessageBox.Show(this, ex.Message, "Held Orders", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            dialog.ShowDialog(this);
        }

        /// <summary>
        /// Held orders need the pending order tables in their verified layout. When the SERVER's
        /// database does not have them, its schema upgrade is started elevated, as Administrative
        /// Tools starts the maintenance commands, and checkout goes on only when the upgrade
        /// reports success.
        /// </summary>
        private async Task<bool> PendingOrdersReadyAsync()
        {
            try
            {
                // If the tables are already in place, nothing else happens.
                if (PendingOrderStore.SchemaReady()) return true;
                if (MessageBox.Show(this, "Held orders need the pending order tables, which the SERVER's database does not have in the verified layout.\n\nStart the SERVER's schema upgrade now?",
                        "Held Orders", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return false;
                }
                if (!LanLicenseManager.IsServer)
                {
                    MessageBox.Show(this, "Database maintenance must be performed on the SERVER computer.", "DalleTraLAN",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                using Process process = Process.Start(new ProcessStartInfo
                {
                    FileName = Application.ExecutablePath,
                    Arguments = LanServerSchemaUpgradeExecutor.Command,
                    UseShellExecute = true,
                    Verb = "runas"
                }) ?? throw new InvalidOperationException("Windows could not start the maintenance process.");
                // Waits without blocking the UI thread. That is why the callers are async.
                await process.WaitForExitAsync();
                // Only the executor's success code lets held orders go ahead.
                return process.ExitCode == LanServerSchemaUpgradeExecutor.SuccessExitCode;
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
            {
                // UAC cancelled: nothing was changed.
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Held orders are unavailable.\n\n" + ex.Message, "Held Orders",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }
    }
}
