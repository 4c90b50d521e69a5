/*
 * Turns plain receipt text into a narrow PDF and offers a small dialog for sharing it through the
 * WhatsApp desktop app, WhatsApp Web, an email link, or a saved file. ShowShareOptions builds the
 * dialog, and each of its buttons calls ExportAndShare. ExportAndShare either saves the PDF where
 * the user chooses or writes a temporary copy, opens the chosen target, and highlights that copy
 * in File Explorer so it can be attached by hand. SavePdf first splits the text into measured,
 * styled PdfLine entries with PrepareLines and WrapMeasured, then lays them out on pages with
 * DrawLine. File names come from references and date fields found in the receipt text.
 */
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace DalleTra.Printing;

/// <summary>
/// Creates a receipt-width PDF and exposes sharing options.
/// </summary>
internal static class ReceiptPdfExporter
{
    private const double PageWidthPoints = 226.7716535433071;
    /// <summary>
    /// The same margin is used on the left, right and top; SavePdf also adds 18 points (twice this
    /// value) to each page height.
    /// </summary>
    private const double MarginPoints = 9;
    private const double ContentWidthPoints = PageWidthPoints - (MarginPoints * 2);
    /// <summary>
    /// Every PdfLine, including blank and rule lines, takes exactly one slot of this height.
    /// </summary>
    private const double LineHeightPoints = 12.5;
    /// <summary>
    /// Caps the height of a single page; longer receipts continue on further pages.
    /// </summary>
    private const double MaximumPageHeightPoints = 2000;

    /// <summary>
    /// One output row. Amount is drawn right-aligned on the same row as Text. Rule is '\0' for
    /// ordinary rows, or the '-' or '=' character of a divider row.
    /// </summary>
    private sealed record PdfLine(
        string Text,
        string? Amount = null,
        bool Centered = false,
        bool Bold = false,
        bool BusinessName = false,
        char Rule = '\0');

    private enum ShareDestination
    {
        WhatsApp,
        WhatsAppWeb,
        Email,
        SavePdf
    }

    /// <summary>
    /// Returns at once, with only a message, when the text is blank. The dialog is modal and stays
    /// open until an export path closes it or the user dismisses it.
    /// </summary>
    internal static void ShowShareOptions(Form owner, string receiptText, string suggestedFileName)
    {
        if (string.IsNullOrWhiteSpace(receiptText))
        {
            MessageBox.Show(owner, "There is no receipt to share.", "Share Receipt",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        using var dialog = new Form
        {
            Text = "Share Receipt",
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            ClientSize = new Size(460, 214),
            MaximizeBox = false,
            MinimizeBox = false,
            ShowIcon = false,
            AutoScaleMode = AutoScaleMode.Font,
            Font = new Font("Segoe UI", 9.5f)
        };

        var help = new Label
        {
            Dock = DockStyle.Top,
            Font = dialog.Font,
            Padding = new Padding(12, 12, 12, 4),
            Text = "WhatsApp opens the installed Windows app. WhatsApp Web opens your browser. Email opens your configured email service.\n\n" +
                   "The receipt PDF is generated automatically and shown in File Explorer. Attach and send it manually.\n\n" +
                   "Use Save PDF to save a copy to your preferred folder."
        };
        // Leaves room for the label padding plus 16 points of slack: 460 - 24 - 16 = 420 pixels
        // available for wrapping.
        int textWidth = dialog.ClientSize.Width - help.Padding.Horizontal - 16;
        Size textSize = TextRenderer.MeasureText(help.Text, help.Font,
            new Size(textWidth, int.MaxValue), TextFormatFlags.WordBreak);
        // The label is sized to the wrapped text height, so the dialog grows with the help text
        // instead of clipping it.
        help.Height = textSize.Height + help.Padding.Vertical + 8;
        // The fixed 136 pixels below the label hold the two-by-two button grid.
        dialog.ClientSize = new Size(dialog.ClientSize.Width, help.Height + 136);

        var buttons = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 2,
            Padding = new Padding(10, 6, 10, 10)
        };
        buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        buttons.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
        buttons.RowStyles.Add(new RowStyle(SizeType.Percent, 50));

        // Each button captures the dialog and receipt arguments, so every click re-runs the whole
        // export for its own destination.
        void AddButton(string caption, ShareDestination destination, int column, int row)
        {
            var button = new Button
            {
                Text = caption,
                Dock = DockStyle.Fill,
                Margin = new Padding(4),
                Cursor = Cursors.Hand
            };
            button.Click += (_, _) => ExportAndShare(dialog, receiptText, suggestedFileName, destination);
            buttons.Controls.Add(button, column, row);
        }

        AddButton("WhatsApp", ShareDestination.WhatsApp, 0, 0);
        AddButton("WhatsApp Web", ShareDestination.WhatsAppWeb, 1, 0);
        AddButton("Email", ShareDestination.Email, 0, 1);
        AddButton("Save PDF", ShareDestination.SavePdf, 1, 1);

        // The Fill panel is added before the Top label because WinForms docks the last-added
        // control first; this lets the label take the top edge and the grid fill what remains.
        dialog.Controls.Add(buttons);
        dialog.Controls.Add(help);
        dialog.ShowDialog(owner);
    }

    private static void ExportAndShare(Form dialog, string receiptText, string suggestedFileName, ShareDestination destination)
    {
        // Temporary names leave out the date stamp, and CreateTemporaryReceipt adds its own unique
        // suffix to them.
        string baseName = MakeReceiptFileBaseName(receiptText, suggestedFileName, temporary: destination != ShareDestination.SavePdf);

        if (destination == ShareDestination.SavePdf)
        {
            using SaveFileDialog save = new()
            {
                Title = "Save Receipt PDF",
                Filter = "PDF document (*.pdf)|*.pdf",
                DefaultExt = "pdf",
                AddExtension = true,
                OverwritePrompt = true,
                RestoreDirectory = true,
                FileName = MakeSafeFileName(baseName)
            };
            // If the user cancels the save dialog, nothing is written and the share dialog stays
            // open.
            if (save.ShowDialog(dialog) != DialogResult.OK) return;
            try
            {
                SavePdf(receiptText, save.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(dialog, "The receipt PDF could not be created.\n\n" + ex.Message,
                    "Share Receipt", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // On failure the share dialog stays open so the user can try another option.
                return;
            }
            MessageBox.Show(dialog, "Receipt PDF saved successfully:\n\n" + save.FileName,
                "Share Receipt", MessageBoxButtons.OK, MessageBoxIcon.Information);
            dialog.Close();
            return;
        }

        // Only the desktop target is checked beforehand; the browser and mailto targets rely on
        // the shell to resolve them.
        if (destination == ShareDestination.WhatsApp && !IsWhatsAppDesktopInstalled())
        {
            MessageBox.Show(dialog,
                "WhatsApp for Windows was not found for this Windows user. If it is installed, open it once from the Start menu and try again. Otherwise, choose WhatsApp Web instead.",
                "WhatsApp", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        string temporaryPdfPath;
        try
        {
            // The PDF is written before any app is launched, so a write failure stops the share
            // before anything opens.
            temporaryPdfPath = CreateTemporaryReceipt(receiptText, baseName);
        }
        catch (Exception ex)
        {
            MessageBox.Show(dialog, "The temporary receipt PDF could not be created.\n\n" + ex.Message,
                "Share Receipt", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        string destinationName = destination == ShareDestination.WhatsApp ? "WhatsApp for Windows"
            : destination == ShareDestination.WhatsAppWeb ? "WhatsApp Web"
            : "the default email app";

        string openStatus;
        try
        {
            if (destination == ShareDestination.WhatsApp)
            {
                // Launches the packaged app through Explorer's AppsFolder shell namespace, using
                // the same package prefix that IsWhatsAppDesktopInstalled looks for.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = @"shell:AppsFolder\5319275A.WhatsAppDesktop_cv1g1gvanyjgm!App",
                    UseShellExecute = true
                });
            }
            else
            {
                // Both URLs go through the shell's default handler. The mailto link cannot carry
                // an attachment, which is why the PDF is shown in Explorer instead.
                Process.Start(new ProcessStartInfo
                {
                    FileName = destination == ShareDestination.WhatsAppWeb ? "https://web.whatsapp.com/"
                        : "mailto:?subject=Receipt&body=Please%20find%20the%20receipt%20attached.",
                    UseShellExecute = true
                });
            }
            openStatus = destinationName + " was requested to open.";
        }
        catch (Exception ex)
        {
            openStatus = "Windows could not open " + destinationName + ". You may need to open it manually.\n" + ex.Message;
        }

        string explorerStatus;
        try
        {
            // The /select switch opens the temp folder with the file highlighted; the path is
            // quoted because the temp path may contain spaces.
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = "/select,\"" + temporaryPdfPath + "\"",
                UseShellExecute = true
            });
            explorerStatus = "File Explorer was requested to highlight the PDF.";
        }
        catch (Exception ex)
        {
            explorerStatus = "File Explorer could not highlight the PDF. Use the path below to find it.\n" + ex.Message;
        }

        // Failures are detected through the message prefixes set in the catch blocks above, so
        // changing that wording means changing these checks too. When both steps succeed, no
        // message is shown.
        if (openStatus.StartsWith("Windows could not open", StringComparison.Ordinal) ||
            explorerStatus.StartsWith("File Explorer could not highlight", StringComparison.Ordinal))
        {
            MessageBox.Show(dialog,
                openStatus + "\n" + explorerStatus + "\n\nTemporary PDF:\n" + temporaryPdfPath,
                "Share Receipt", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        // The dialog closes even after a reported failure, because the temporary PDF already
        // exists and its path has been shown.
        dialog.Close();
    }

    /// <summary>
    /// Two independent checks run in turn: package subkeys in the current user's registry, then the
    /// package folder under local app data. Any exception in either check counts as not found
    /// rather than being passed on.
    /// </summary>
    private static bool IsWhatsAppDesktopInstalled()
    {
        try
        {
            using RegistryKey? packages = Registry.CurrentUser.OpenSubKey(
                @"Software\Classes\ActivatableClasses\Package");
            if (packages?.GetSubKeyNames().Any(name => name.StartsWith(
                    "5319275A.WhatsAppDesktop_", StringComparison.OrdinalIgnoreCase)) == true)
            {
                return true;
            }
        }
        catch { }

        try
        {
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string expected = Path.Combine(local, "Packages", "5319275A.WhatsAppDesktop_cv1g1gvanyjgm");
            return Directory.Exists(expected);
        }
        catch { return false; }
    }

    private static string CreateTemporaryReceipt(string receiptText, string suggestedFileName)
    {
        // All shared copies go into one fixed folder under the user's temp path, which is created
        // on demand.
        string directory = Path.Combine(Path.GetTempPath(), "DalleTraLAN", "ReceiptShares");
        Directory.CreateDirectory(directory);
        // Runs before each new file is written, so old shares are pruned only when another share
        // happens.
        CleanupOldTemporaryReceipts(directory);
        // MakeSafeFileName adds ".pdf", so the extension is removed here before the prefix and
        // suffix are added.
        string safeName = Path.GetFileNameWithoutExtension(MakeSafeFileName(suggestedFileName));
        // Eight hex characters from a new GUID keep repeated shares of the same receipt from
        // overwriting one another.
        string uniqueSuffix = Guid.NewGuid().ToString("N")[..8];
        string path = Path.Combine(directory, "share_" + safeName + "_" + uniqueSuffix + ".pdf");
        try
        {
            SavePdf(receiptText, path);
        }
        catch
        {
            // A partly written file is removed before the original exception is rethrown to
            // ExportAndShare.
            try
            {
                if (File.Exists(path)) File.Delete(path);
            }
            catch { }
            throw;
        }
        return path;
    }

    private static void CleanupOldTemporaryReceipts(string directory)
    {
        try
        {
            // Files last written more than seven days ago are deleted. A file that cannot be
            // deleted, or a folder that cannot be listed, is skipped silently.
            DateTime cutoff = DateTime.UtcNow.AddDays(-7);
            // Only files matching the share_ prefix are considered, so other files in the folder
            // are left alone.
            foreach (string file in Directory.EnumerateFiles(directory, "share_*.pdf", SearchOption.TopDirectoryOnly))
            {
                try
                {
                    if (File.GetLastWriteTimeUtc(file) < cutoff) File.Delete(file);
                }
                catch { }
            }
        }
        catch { }
    }

    /// <summary>
    /// Throws ArgumentException for blank text or a blank path. Other failures, from measuring,
    /// drawing or Document.Save, reach the caller unhandled.
    /// </summary>
    internal static void SavePdf(string receiptText, string filePath)
    {
        if (string.IsNullOrWhiteSpace(receiptText))
            throw new ArgumentException("The receipt text is empty.", nameof(receiptText));
        if (string.IsNullOrWhiteSpace(filePath))
            throw new ArgumentException("A PDF file path is required.", nameof(filePath));

        // Consolas at three sizes: regular body text, a slightly larger bold for emphasis, and the
        // largest bold for the business name.
        var normalFont = new XFont("Consolas", 8, XFontStyleEx.Regular);
        var boldFont = new XFont("Consolas", 8.1, XFontStyleEx.Bold);
        var businessFont = new XFont("Consolas", 9.5, XFontStyleEx.Bold);

        // A measure-only context lets lines be wrapped against real font widths before any page
        // exists.
        using var measure = XGraphics.CreateMeasureContext(new XSize(PageWidthPoints, MaximumPageHeightPoints), XGraphicsUnit.Point, XPageDirection.Downwards);
        List<PdfLine> lines = PrepareLines(receiptText, measure, normalFont, boldFont, businessFont);

        using var document = new PdfDocument();
        document.Info.Title = "Receipt";
        document.Info.Subject = "DalleTraLAN receipt";

        // With the current constants this is floor((2000 - 18) / 12.5) = 158 rows per page.
        int maxLinesPerPage = Math.Max(1, (int)Math.Floor((MaximumPageHeightPoints - 18) / LineHeightPoints));
        int index = 0;
        while (index < lines.Count)
        {
            int count = Math.Min(maxLinesPerPage, lines.Count - index);
            double height = (count * LineHeightPoints) + 18;
            // The height is clamped between just over the page width and the maximum. For example,
            // 10 rows give 125 + 18 = 143 points, which is raised to about 227.8, so short
            // receipts still have a portrait page.
            height = Math.Max(PageWidthPoints + 1, Math.Min(MaximumPageHeightPoints, height));

            PdfPage page = document.AddPage();
            page.Width = XUnit.FromPoint(PageWidthPoints);
            page.Height = XUnit.FromPoint(height);
            using XGraphics graphics = XGraphics.FromPdfPage(page);
            for (int lineOffset = 0; lineOffset < count; lineOffset++)
            {
                PdfLine line = lines[index + lineOffset];
                double top = MarginPoints + (lineOffset * LineHeightPoints);
                DrawLine(graphics, line, top, normalFont, boldFont, businessFont);
            }
            // Advancing by the full page capacity is correct because only the final page can hold
            // fewer rows, and the loop ends after it.
            index += maxLinesPerPage;
        }

        document.Save(filePath);
    }

    private static void DrawLine(XGraphics graphics, PdfLine line, double top, XFont normalFont, XFont boldFont, XFont businessFont)
    {
        // Divider rows draw a horizontal line across the content width at half the row height
        // (6.25 of 12.5); '=' gets a 1-point pen and '-' a 0.55-point pen.
        if (line.Rule != '\0')
        {
            var pen = new XPen(XColors.Black, line.Rule == '=' ? 1 : 0.55);
            double y = top + 6.25;
            graphics.DrawLine(pen, MarginPoints, y, PageWidthPoints - MarginPoints, y);
            return;
        }

        // Blank rows draw nothing but still use up their vertical slot, so they act as spacing.
        if (line.Text.Length == 0 && line.Amount is null) return;

        XFont font = line.BusinessName ? businessFont : line.Bold ? boldFont : normalFont;
        double left = MarginPoints;
        if (line.Centered)
        {
            double width = graphics.MeasureString(line.Text, font).Width;
            // Centering is measured with the row's own font; text wider than the content area
            // starts at the left margin instead of a negative offset.
            left += Math.Max(0, (ContentWidthPoints - width) / 2);
        }

        graphics.DrawString(line.Text, font, XBrushes.Black,
            new XRect(left, top, ContentWidthPoints, LineHeightPoints),
            XStringFormats.TopLeft);

        if (line.Amount is not null)
        {
            // The amount is right-aligned by hand: its rectangle ends at the right margin, with
            // one extra point so rounding does not clip it.
            double amountWidth = graphics.MeasureString(line.Amount, font).Width;
            graphics.DrawString(line.Amount, font, XBrushes.Black,
                new XRect(PageWidthPoints - MarginPoints - amountWidth, top, amountWidth + 1, LineHeightPoints),
                XStringFormats.TopLeft);
        }
    }

    private static List<PdfLine> PrepareLines(string receiptText, XGraphics measure,
        XFont normalFont, XFont boldFont, XFont businessFont)
    {
        var output = new List<PdfLine>();
        // Windows, old Mac and Unix line endings are all reduced to '\n' before splitting.
        string[] rawLines = receiptText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        // Trailing blank lines are dropped, while blank lines between content are kept as spacing
        // rows.
        int last = rawLines.Length - 1;
        while (last >= 0 && string.IsNullOrWhiteSpace(rawLines[last])) last--;

        bool firstNonEmpty = true;
        // This stays true only until the first divider, so every text line above the first rule is
        // centered. Later rules do not set it again.
        bool afterRule = true;

        for (int lineIndex = 0; lineIndex <= last; lineIndex++)
        {
            string raw = rawLines[lineIndex];
            string trimmed = raw.Trim();
            if (trimmed.Length == 0)
            {
                output.Add(new PdfLine(""));
                continue;
            }

            if (IsRule(trimmed))
            {
                output.Add(new PdfLine("", Rule: trimmed[0]));
                afterRule = false;
                continue;
            }

            // The first line that is neither blank nor a divider is treated as the business name,
            // whatever its content.
            bool isBusinessName = firstNonEmpty;
            firstNonEmpty = false;
            // A heading has at least one letter, all of its letters are uppercase, it contains no
            // ':' or '@', and it is not "Note". For example, "SALES RECEIPT" qualifies, while
            // "TOTAL: 5" and "Ref: x" do not. Headings only count toward bold text.
            bool isHeading = isBusinessName ||
                (trimmed.IndexOfAny(new[] { ':', '@' }) < 0 &&
                 trimmed != "Note" &&
                 trimmed.Any(char.IsLetter) &&
                 trimmed.All(c => !char.IsLetter(c) || char.IsUpper(c)));
            bool isStrong = isHeading ||
                            trimmed.StartsWith("TOTAL:", StringComparison.OrdinalIgnoreCase) ||
                            trimmed.StartsWith("NEW BALANCE:", StringComparison.OrdinalIgnoreCase) ||
                            trimmed.StartsWith("DEPOSIT BALANCE", StringComparison.OrdinalIgnoreCase) ||
                            trimmed.StartsWith("RECEIVED", StringComparison.OrdinalIgnoreCase) ||
                            trimmed.StartsWith("REFUNDED", StringComparison.OrdinalIgnoreCase) ||
                            trimmed.StartsWith("APPLIED TO SALE", StringComparison.OrdinalIgnoreCase) ||
                            trimmed.StartsWith("DEPOSIT RESTORED", StringComparison.OrdinalIgnoreCase);
            int indent = raw.Length - raw.TrimStart().Length;
            // Apart from the rules above, a line indented by three or more spaces is centered,
            // unless it starts with "Ref:".
            bool centered = isBusinessName || afterRule || (indent >= 3 && !trimmed.StartsWith("Ref:", StringComparison.OrdinalIgnoreCase));
            XFont font = isBusinessName ? businessFont : isStrong ? boldFont : normalFont;

            // Splits a trailing number off after two or more spaces. For example, "Coffee x2
            // 1,250.00" gives the label "Coffee x2" and the amount "1,250.00". A single space does
            // not count as a separator.
            Match amountMatch = Regex.Match(trimmed, @"^(?<label>.*?)\s{2,}(?<amount>[-+]?\d[\d,]*(?:\.\d+)?)$");
            if (amountMatch.Success)
            {
                string label = amountMatch.Groups["label"].Value.Trim();
                string amount = amountMatch.Groups["amount"].Value;
                double amountWidth = measure.MeasureString(amount, font).Width;
                // An amount too wide to share a row with its label is emitted on its own wrapped
                // rows, left-aligned, below the label.
                if (amountWidth >= ContentWidthPoints)
                {
                    AddWrapped(output, label, font, measure, centered: false, isStrong, isBusinessName);
                    AddWrapped(output, amount, font, measure, centered: false, isStrong, businessName: false);
                    continue;
                }
                // The label keeps an 8-point gap before the amount and is never given less than 8
                // points of width.
                double labelWidth = Math.Max(8, ContentWidthPoints - amountWidth - 8);
                List<string> labelLines = WrapMeasured(label, font, measure, labelWidth);
                for (int lineOffset = 0; lineOffset < labelLines.Count; lineOffset++)
                {
                    bool isLast = lineOffset == labelLines.Count - 1;
                    // Only the last wrapped label row carries the amount, so the number lines up
                    // with the end of the label. Amount rows are never centered.
                    output.Add(new PdfLine(labelLines[lineOffset], isLast ? amount : null, false, isStrong));
                }
                continue;
            }

            AddWrapped(output, trimmed, font, measure, centered, isStrong, isBusinessName);
        }

        // Guarantees at least one row, so SavePdf always creates a page.
        if (output.Count == 0) output.Add(new PdfLine(""));
        return output;
    }

    private static void AddWrapped(List<PdfLine> output, string text, XFont font, XGraphics measure,
        bool centered, bool bold, bool businessName)
    {
        foreach (string part in WrapMeasured(text, font, measure, ContentWidthPoints))
            output.Add(new PdfLine(part, null, centered, bold, businessName));
    }

    /// <summary>
    /// Returns at least one entry; blank input gives a single empty string.
    /// </summary>
    private static List<string> WrapMeasured(string text, XFont font, XGraphics measure, double maximumWidth)
    {
        var output = new List<string>();
        string remaining = text.Trim();
        if (remaining.Length == 0) { output.Add(""); return output; }

        while (remaining.Length > 0)
        {
            if (measure.MeasureString(remaining, font).Width <= maximumWidth)
            {
                output.Add(remaining);
                break;
            }

            // A binary search finds the longest prefix that fits the width. best starts at 1, so
            // each pass consumes at least one character even when a single character is too wide,
            // which guarantees the loop ends.
            int low = 1, high = remaining.Length, best = 1;
            while (low <= high)
            {
                int mid = low + ((high - low) / 2);
                if (measure.MeasureString(remaining[..mid], font).Width <= maximumWidth) { best = mid; low = mid + 1; }
                else high = mid - 1;
            }

            int split = remaining.LastIndexOf(' ', best - 1);
            // A space found at or before the first third of the fitting prefix, or no space at all
            // (-1), causes a hard break at best. For example, with best = 30 and the last space at
            // 8, the line breaks at 30 rather than leaving a very short piece.
            if (split <= best / 3) split = best;
            output.Add(remaining[..split].TrimEnd());
            remaining = remaining[split..].TrimStart();
        }

        return output;
    }

    private static bool IsRule(string text)
    {
        // A divider is five or more copies of the same character, either '-' or '='; shorter runs
        // are treated as ordinary text.
        if (text.Length < 5 || (text[0] != '-' && text[0] != '=')) return false;
        foreach (char c in text) if (c != text[0]) return false;
        return true;
    }

    private static string MakeReceiptFileBaseName(string receiptText, string fallback, bool temporary)
    {
        Match depositMatch = Regex.Match(receiptText, @"(?im)^\s*Deposit:\s*(DEP-[A-Za-z0-9-]+)");
        Match saleMatch = Regex.Match(receiptText, @"(?im)^\s*Sale:\s*(GS-[A-Za-z0-9-]+)");
        Match stampedAtMatch = Regex.Match(receiptText,
            @"(?im)^\s*Date:\s*(\d{4})-(\d{2})-(\d{2})\s+(\d{2}):(\d{2}):(\d{2})");
        // A date line of the form YYYY-MM-DD hh:mm:ss becomes YYMMDD-hhmmss, by dropping the first
        // two digits of the year.
        string stamp = stampedAtMatch.Success
            ? stampedAtMatch.Groups[1].Value[2..] + stampedAtMatch.Groups[2].Value +
              stampedAtMatch.Groups[3].Value + "-" + stampedAtMatch.Groups[4].Value +
              stampedAtMatch.Groups[5].Value + stampedAtMatch.Groups[6].Value
            : string.Empty;

        // A deposit reference takes priority over a sale reference when both appear.
        if (depositMatch.Success)
        {
            string depositReference = depositMatch.Groups[1].Value;
            string[] depositParts = depositReference.Split('-');
            // Only the last dash-separated segment is used, so "DEP-ABC-12" yields "12".
            string depositNumber = depositParts[^1];
            // The prefix is chosen by which heading line appears on its own in the text, checked
            // in this order, and defaults to "Deposit".
            string prefix = Regex.IsMatch(receiptText, @"(?im)^\s*CUSTOMER DEPOSIT REFUND\s*$")
                ? "Refund"
                : Regex.IsMatch(receiptText, @"(?im)^\s*DEPOSIT APPLIED TO SALE\s*$")
                    ? "Applied"
                    : Regex.IsMatch(receiptText, @"(?im)^\s*DEPOSIT RESTORED \(CANCELLED SALE\)\s*$")
                        ? "Restore" : "Deposit";
            return temporary || stamp.Length == 0 ? prefix + "_" + depositNumber : prefix + "_" + depositNumber + "_" + stamp;
        }

        if (saleMatch.Success)
        {
            string referenceText = saleMatch.Groups[1].Value;
            if (Regex.IsMatch(receiptText, @"(?im)^\s*CREDIT PAYMENT RECEIPT\s*$"))
            {
                string[] parts = referenceText.Split('-');
                string number = parts[^1];
                return temporary || stamp.Length == 0 ? "Credit_" + number : "Credit_" + number + "_" + stamp;
            }

            // Saved sale files keep the full reference and no date stamp; temporary ones keep only
            // its last segment.
            return temporary ? "Sale_" + saleMatch.Groups[1].Value.Split('-')[^1] : "Sale_" + referenceText;
        }

        // Used when neither reference is found, which makes it the only path where the caller's
        // suggested name matters.
        return fallback;
    }

    private static string MakeSafeFileName(string proposed)
    {
        string result = string.IsNullOrWhiteSpace(proposed) ? "Receipt" : proposed.Trim();
        // The extension is removed first, so that a ".pdf" ending is not sanitized and then added
        // a second time.
        if (result.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            result = result[..^4];

        char[] invalid = Path.GetInvalidFileNameChars();
        var builder = new StringBuilder(result.Length);
        foreach (char c in result)
            builder.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);

        // Trailing dots are removed because Windows does not keep them at the end of file names.
        result = builder.ToString().Trim().TrimEnd('.');
        if (result.Length == 0) result = "Receipt";
        // The name is cut to 70 characters before ".pdf" is appended, so the result never exceeds
        // 74 characters.
        if (result.Length > 70) result = result[..70];
        return result + ".pdf";
    }
}
