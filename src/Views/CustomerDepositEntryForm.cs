/*
 * Collects a new customer deposit, an added payment on an existing deposit, or a refund, and
 * exposes the entered values through read-only properties once the dialog closes with OK. The
 * constructor lays out controls top to bottom by passing a running y offset through AddCaption,
 * and it creates the customer, job and expected-date controls only when isNew is set. Confirm
 * validates the input, may open SplitPaymentForm to allocate the amount, asks for a final yes, and
 * only then sets DialogResult to OK. A nested dialog can add a customer through DatabaseHelper and
 * reselect it in the customer list.
 */
using System.Data;
using System.Globalization;
using DalleTra.Data;
namespace DalleTra.Views;

internal sealed class CustomerDepositEntryForm : Form
{
    private readonly bool _isNew;
    private readonly bool _isRefund;
    private readonly ComboBox _customer, _method; private readonly TextBox _job, _reference, _notes;
    private readonly DateTimePicker _expected; private readonly NumericUpDown _amount; private readonly Button _newCustomer;
    /// <summary>
    /// Generated once when the form is constructed, so it keeps the same value across repeated
    /// Confirm attempts on this instance.
    /// </summary>
    public Guid OperationId { get; } = Guid.NewGuid();
    /// <summary>
    /// Yields 0 when nothing is selected or the selected value is not an int, and Confirm treats
    /// any value of 0 or less as no customer.
    /// </summary>
    public int CustomerId => _customer.SelectedValue is int id ? id : 0;
    public string Job => _job.Text.Trim();
    /// <summary>
    /// Null while the picker's checkbox is unchecked; otherwise the time part is dropped.
    /// </summary>
    public DateTime? ExpectedDate => _expected.Checked ? _expected.Value.Date : null;
    public decimal Amount => _amount.Value;
    public string PaymentMethod => _method.Text;
    public string Reference => _reference.Text.Trim();
    public string Notes => _notes.Text.Trim();
    /// <summary>
    /// Replaced on every Confirm pass, with an empty list unless a split allocation was accepted.
    /// </summary>
    public List<SalePaymentData> SplitPayments { get; private set; } = new();
    internal CustomerDepositEntryForm(bool isNew, bool isRefund = false)
    {
        _isNew = isNew; _isRefund = isRefund;
        Text = isNew ? "New Customer Deposit" : isRefund ? "Refund Customer Deposit" : "Add Deposit"; ShowIcon=false; StartPosition=FormStartPosition.CenterParent; FormBorderStyle=FormBorderStyle.FixedDialog; MaximizeBox=MinimizeBox=false; ShowInTaskbar=false;
        // The extra 215 pixels of height hold the three rows that exist only for a new deposit.
        ClientSize = new Size(535, isNew ? 560 : 345); Font = new Font("Segoe UI", 10); BackColor=Color.White;
        // Each row adds 24 for its caption in AddCaption, then 45 after the control, so a row
        // takes 69 pixels.
        int y = 18;
        if (isNew)
        {
            AddCaption("Customer", ref y);
            _customer=new ComboBox{DropDownStyle=ComboBoxStyle.DropDown}; _customer.SetBounds(20,y,365,29); Controls.Add(_customer);
            _newCustomer=new Button{Text="New Customer"}; _newCustomer.SetBounds(394,y,121,29); _newCustomer.Click += (_,_)=>AddNewCustomer(); Controls.Add(_newCustomer);
            y+=45; LoadCustomers();
            AddCaption("Product or Service Description", ref y);
            _job=new TextBox{MaxLength=500}; _job.SetBounds(20,y,495,29); _job.TextChanged += (_,_)=>CapitalizeWords(_job); Controls.Add(_job);
            y+=45; AddCaption("Expected collection date (Optional)", ref y);
            _expected=new DateTimePicker{Format=DateTimePickerFormat.Short,ShowCheckBox=true,Checked=false}; _expected.SetBounds(20,y,230,29); Controls.Add(_expected);
            y+=45;
        }
        AddCaption(_isRefund ? "Refund Amount" : "Deposit Received", ref y);
        _amount=new NumericUpDown{DecimalPlaces=2,Minimum=0,Maximum=999999999999m,ThousandsSeparator=true}; _amount.SetBounds(20,y,240,29); Controls.Add(_amount);
        y+=45;
        AddCaption(_isRefund ? "Refund Method" : "Payment Method", ref y);
        _method=new ComboBox{DropDownStyle=ComboBoxStyle.DropDownList}; _method.SetBounds(20,y,260,29); _method.Items.AddRange(["Cash","Mobile Money","Card","Bank Transfer","Other"]);
        // Only receipts offer a split, so a refund always has a single method and an empty
        // SplitPayments.
        if (!_isRefund) _method.Items.Add("Split Payment");
        // Selecting Cash up front means PaymentMethod is never empty, because a DropDownList
        // allows no typed text.
        _method.SelectedIndex=0; Controls.Add(_method);
        y+=45;
        AddCaption("Reference (Optional)", ref y);
        _reference=new TextBox{MaxLength=255}; _reference.SetBounds(20,y,495,29); Controls.Add(_reference);
        y+=45;
        AddCaption(_isRefund ? "Reason for refund (Required)" : "Notes (Optional)", ref y);
        _notes=new TextBox{MaxLength=500}; _notes.SetBounds(20,y,495,29); _notes.TextChanged += (_,_)=>CapitalizeWords(_notes); Controls.Add(_notes);
        y+=48;
        var save=new Button{Text=_isRefund?"Confirm Refund":isNew?"Create Deposit":"Receive Deposit",BackColor=Color.Teal,ForeColor=Color.White,FlatStyle=FlatStyle.Flat}; save.SetBounds(198,y,175,37); save.Click+=(_,_)=>Confirm(); Controls.Add(save);
        // AcceptButton sends Enter through Confirm, so validation still runs, while Cancel closes
        // the dialog directly through its DialogResult.
        var cancel=new Button{Text="Cancel",DialogResult=DialogResult.Cancel}; cancel.SetBounds(391,y,124,37); Controls.Add(cancel); AcceptButton=save; CancelButton=cancel;
    }
    private void AddCaption(string caption,ref int y)
    {
        var l=new Label{Text=caption,AutoSize=true}; l.SetBounds(20,y,485,21); Controls.Add(l); y+=24;
    }
    /// <summary>
    /// Assigning Text raises TextChanged again, and the equality check ends that second call once
    /// the text is already formatted.
    /// </summary>
    private static void CapitalizeWords(TextBox box)
    {
        var formatted = Helpers.TitleCaseHelper.Format(box.Text);
        if (formatted == box.Text) return;
        // The caret and selection are read before Text is replaced, because replacing Text resets
        // them, and they are restored afterwards so typing continues where it was.
        var cursor = box.SelectionStart;
        var length = box.SelectionLength;
        box.Text = formatted;
        box.Select(cursor, length);
    }
    /// <summary>
    /// Rebinds the list from the database, and with the default selectedId of 0 it keeps whatever
    /// item the binding selects.
    /// </summary>
    private void LoadCustomers(int selectedId=0){_customer.DataSource=DatabaseHelper.GetCustomers();_customer.DisplayMember="Name";_customer.ValueMember="Id";if(selectedId!=0)_customer.SelectedValue=selectedId;}
    private void AddNewCustomer()
    {
        using var dialog = new Form{Text="New Customer",StartPosition=FormStartPosition.CenterParent,FormBorderStyle=FormBorderStyle.FixedDialog,
            ShowIcon=false,MaximizeBox=false,MinimizeBox=false,ShowInTaskbar=false,ClientSize=new Size(420,215),Font=Font};
        dialog.Controls.Add(new Label{Text="Customer name",Location=new Point(18,18),AutoSize=true});
        var name=new TextBox{Location=new Point(18,42),Width=380,MaxLength=255};
        name.TextChanged += (_,_)=>CapitalizeWords(name);
        dialog.Controls.Add(name); dialog.Controls.Add(new Label{Text="Phone (optional)",Location=new Point(18,85),AutoSize=true});
        var phone=new TextBox{Location=new Point(18,109),Width=380}; dialog.Controls.Add(phone);
        var save=new Button{Text="Add customer",Location=new Point(160,163),Size=new Size(140,35)};
        var cancel=new Button{Text="Cancel",DialogResult=DialogResult.Cancel,Location=new Point(310,163),Size=new Size(88,35)};
        // Written by the save handler and stays 0 unless AddCustomer returns without throwing.
        int newId=0;
        // Setting the nested dialog's DialogResult closes it, and when AddCustomer throws the
        // dialog stays open and shows the error.
        save.Click+=(_,_)=>{if(string.IsNullOrWhiteSpace(name.Text)){MessageBox.Show(dialog,"Enter the customer's name.");return;}
            try{newId=DatabaseHelper.AddCustomer(name.Text.Trim(),phone.Text.Trim(),null,null,null);dialog.DialogResult=DialogResult.OK;}
            catch(Exception ex){MessageBox.Show(dialog,ex.Message,"Unable to save customer");}};
        dialog.Controls.Add(save);dialog.Controls.Add(cancel);dialog.AcceptButton=save;dialog.CancelButton=cancel;
        // Reloads the list only after a successful save, so the new customer appears and becomes
        // selected.
        if(dialog.ShowDialog(this)==DialogResult.OK)LoadCustomers(newId);
    }
    private void Confirm()
    {
        // Customer and job are checked only for a new deposit, because the other modes never
        // create those controls.
        if(_isNew&&(CustomerId<=0||string.IsNullOrWhiteSpace(Job))) { MessageBox.Show(this,"Select a customer and enter a job description.");return; }
        if(Amount<=0||(_isRefund&&string.IsNullOrWhiteSpace(Notes)))
        {
            MessageBox.Show(this,_isRefund?"Enter a positive refund amount and a reason.":"Enter a deposit amount greater than zero.");return;
        }
        // The split form receives Amount to allocate, and cancelling it returns to this form
        // without closing it.
        if(!_isRefund&&PaymentMethod=="Split Payment"){using var split=new SplitPaymentForm(Amount){Text="Allocate Deposit Payment"};
            if(split.ShowDialog(this)!=DialogResult.OK)return;SplitPayments=split.Payments;}
        else SplitPayments=new();
        var action=_isRefund?"refund":"deposit payment";
        // Button2 makes No the default answer, so pressing Enter at this prompt does not confirm
        // the transaction.
        if(MessageBox.Show(this,$"Confirm {action} of {Amount:N2} via {PaymentMethod}?","Confirm Deposit Transaction",MessageBoxButtons.YesNo,
            MessageBoxIcon.Question,MessageBoxDefaultButton.Button2)!=DialogResult.Yes)return;
        // Reached only after every check and the confirmation have passed, and it is the only
        // place where this form sets OK.
        DialogResult=DialogResult.OK; Close();
    }
}
