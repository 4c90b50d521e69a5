/*
 * Lays out plain receipt text for an 80 mm thermal printer, turning it into styled lines and
 * drawing them across one or more pages. ConfigurePaper estimates the paper length from a
 * 40-column layout, and AttachTo wires the BeginPrint and PrintPage handlers; both must run on the
 * document before Print. OnBeginPrint clears the cached line list and position. The first
 * OnPrintPage then measures the font to choose a column count and builds the lines with
 * BuildLines, and later pages resume from _nextLine. BuildLines sorts each text line into blank,
 * separator, label-with-amount or plain text, wrapping long text with WrapText.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DalleTra.Printing;

internal sealed class ThermalReceiptPrinter
{
    /// <summary>
    /// One laid-out output line. Amount, when present, is drawn right-aligned. A Separator other
    /// than '\0' makes the line a drawn rule, and its Text is then ignored.
    /// </summary>
    private sealed record ReceiptLine(
        string Text,
        string? Amount = null,
        bool Centered = false,
        bool Bold = false,
        char Separator = '\0');

    /// <summary>
    /// Sizes are in hundredths of an inch: 315 is about 80 mm, and the margins are 0.1 inch.
    /// </summary>
    private const int PaperWidth = 315; private const int PaperMargin = 10;
    private const int MinimumPaperLength = 250; private const int MaximumPaperLength = 3000;
    private readonly string _receiptText; private readonly string _businessName;
    /// <summary>
    /// _printLines and _nextLine are the state shared between pages of one print run; OnBeginPrint
    /// resets both.
    /// </summary>
    private List<ReceiptLine>? _printLines; private int _nextLine;

    internal ThermalReceiptPrinter(string receiptText, string? businessName = null)
    { _receiptText = receiptText ?? string.Empty; _businessName = businessName?.Trim() ?? string.Empty; }

    internal void AttachTo(PrintDocument document)
    {
        if (document is null) throw new ArgumentNullException(nameof(document));
        document.BeginPrint += OnBeginPrint; document.PrintPage += OnPrintPage;
    }

    internal void ConfigurePaper(PrintDocument document)
    {
        if (document is null) throw new ArgumentNullException(nameof(document));
        // The estimate uses a fixed 40 columns, because the real column count is known only once a
        // Graphics object exists. For example, 30 lines give 30 * 17 + 80 = 590, and 5 lines give
        // 165, which is raised to the 250 minimum.
        int estimatedLines = BuildLines(40).Count;
        int paperLength = Math.Clamp(
            estimatedLines * 17 + 80,
            MinimumPaperLength,
            MaximumPaperLength);

        document.DefaultPageSettings.PaperSize = new PaperSize(
            "80mm Thermal Receipt",
            PaperWidth,
            paperLength);
        document.DefaultPageSettings.Margins = new Margins(
            PaperMargin,
            PaperMargin,
            PaperMargin,
            PaperMargin);
        // With OriginAtMargins false, the MarginBounds coordinates used in OnPrintPage are not
        // shifted a second time by the margins.
        document.OriginAtMargins = false;
    }

    private void OnBeginPrint(object? sender, PrintEventArgs e)
    {
        _nextLine = 0;
        _printLines = null;
    }

    private void OnPrintPage(object? sender, PrintPageEventArgs e)
    {
        var graphics = e.Graphics
            ?? throw new InvalidOperationException("The printer did not provide a graphics surface.");

        using var receiptFont = new Font("Consolas", 8f, FontStyle.Regular, GraphicsUnit.Point);
        using var emphasisFont = new Font("Consolas", 8.5f, FontStyle.Bold, GraphicsUnit.Point);
        using var format = new StringFormat(StringFormat.GenericTypographic);
        format.FormatFlags |= StringFormatFlags.NoWrap;

        float left = e.MarginBounds.Left;
        float right = e.MarginBounds.Right;
        float width = e.MarginBounds.Width;

        // Monospaced receipt fonts must be measured. Do not divide by an
        // assumed glyph width, because printer-driver differences otherwise
        // clip or over-expand the receipt.
        SizeF probe = graphics.MeasureString(new string('0', 20), receiptFont, PointF.Empty, format);
        // The width of one character is averaged from twenty zeros in the receipt font.
        float glyphWidth = probe.Width / 20f;

        if (glyphWidth <= 0f)
        {
            throw new InvalidOperationException(
                "The printer's text measurements are invalid.");
        }

        // Columns are clamped to 16..46, so a measured fit of 52.3 characters becomes 46. The
        // lines are built only on the first page of a run, and later pages reuse them.
        int columns = Math.Clamp((int)(width / glyphWidth), 16, 46);
        _printLines ??= BuildLines(columns);

        // One line height fits both fonts, plus 2 units of spacing, so bold and regular lines sit
        // on the same grid.
        float lineHeight = Math.Max(
            receiptFont.GetHeight(graphics),
            emphasisFont.GetHeight(graphics)) + 2f;

        float top = e.MarginBounds.Top;
        float printableBottom = e.MarginBounds.Bottom;

        // Without at least one line of height, no line could ever be drawn and HasMorePages would
        // stay true without end.
        if (printableBottom - top < lineHeight)
        {
            throw new InvalidOperationException(
                "The selected printer has insufficient printable height.");
        }

        while (_nextLine < _printLines.Count
               && top + lineHeight <= printableBottom)
        {
            var renderLine = _printLines[_nextLine];
            var activeFont = renderLine.Bold ? emphasisFont : receiptFont;

            if (renderLine.Separator != '\0')
            {
                // '=' rules are drawn thicker (1.5) than '-' rules (0.7), across the full margin
                // width at mid-line.
                using var separatorPen = new Pen(
                    Color.Black,
                    renderLine.Separator == '=' ? 1.5f : 0.7f);

                graphics.DrawLine(
                    separatorPen,
                    left,
                    top + (lineHeight / 2f),
                    right,
                    top + (lineHeight / 2f));
                top += lineHeight;
                _nextLine++;
                continue;
            }

            if (renderLine.Amount is not null)
            {
                string amount = renderLine.Amount;
                float amountWidth = graphics.MeasureString(
                    amount,
                    activeFont,
                    PointF.Empty,
                    format).Width;

                // Draw the description first and the amount second. If a
                // poor thermal-driver font measurement widens the label,
                // the later monetary value remains legible.
                graphics.DrawString(
                    renderLine.Text,
                    activeFont,
                    Brushes.Black,
                    left,
                    top,
                    format);

                // The amount is right-aligned at the margin, but Math.Max keeps its left edge from
                // going past the left margin when it is wider than the line.
                graphics.DrawString(
                    amount,
                    activeFont,
                    Brushes.Black,
                    Math.Max(left, right - amountWidth),
                    top,
                    format);
            }
            else if (renderLine.Centered)
            {
                float lineWidth = graphics.MeasureString(
                    renderLine.Text,
                    activeFont,
                    PointF.Empty,
                    format).Width;

                // A bold centred line that is too wide falls back to the regular font and is
                // measured again. If it is still too wide, it starts at the left margin.
                if (lineWidth > width)
                {
                    activeFont = receiptFont;
                    lineWidth = graphics.MeasureString(
                        renderLine.Text,
                        activeFont,
                        PointF.Empty,
                        format).Width;
                }

                float centeredLeft = left +
                    Math.Max(0f, (width - lineWidth) / 2f);

                graphics.DrawString(
                    renderLine.Text,
                    activeFont,
                    Brushes.Black,
                    centeredLeft,
                    top,
                    format);
            }
            else
            {
                graphics.DrawString(
                    renderLine.Text,
                    activeFont,
                    Brushes.Black,
                    left,
                    top,
                    format);
            }

            top += lineHeight;
            _nextLine++;
        }

        // If lines remain, the printer asks for another page, and drawing resumes at _nextLine.
        e.HasMorePages = _nextLine < _printLines.Count;
    }

    private List<ReceiptLine> BuildLines(int columns)
    {
        var result = new List<ReceiptLine>();
        // All line endings become '\n' before splitting, so CRLF, CR and LF input split the same
        // way.
        string[] raw = _receiptText.Replace("\r\n", "\n")
            .Replace('\r', '\n').Split('\n');
        // Every text line above the first separator is centred: the receipt's heading block of
        // business name, address, phone and email.
        bool beforeFirstSeparator = true;

        foreach (string rawLine in raw)
        {
            string line = rawLine.Trim();
            if (line.Length == 0)
            {
                result.Add(new ReceiptLine(string.Empty));
                continue;
            }

            if (IsSeparator(line))
            {
                result.Add(new ReceiptLine(string.Empty, Separator: line[0]));
                beforeFirstSeparator = false;
                continue;
            }

            bool businessHeading = !string.IsNullOrWhiteSpace(_businessName)
                && line.Equals(_businessName, StringComparison.OrdinalIgnoreCase);
            // A heading is an upper-case line with no colon that was indented by at least four
            // spaces in the raw text. Headings are centred and bold anywhere on the receipt.
            bool headingLine = line.Equals(line.ToUpperInvariant())
                && !line.Contains(':')
                && rawLine.StartsWith("    ", StringComparison.Ordinal);
            bool centered = beforeFirstSeparator || headingLine;
            bool bold = businessHeading || headingLine
                || line.StartsWith("TOTAL:", StringComparison.OrdinalIgnoreCase)
                || line.StartsWith("NEW BALANCE:", StringComparison.OrdinalIgnoreCase)
                || line.StartsWith("DEPOSIT BALANCE", StringComparison.OrdinalIgnoreCase);

            // A label, then two or more spaces, then a number made of digits, commas, dots and
            // spaces. For example, "Sugar 2kg   1,250.00" gives the label "Sugar 2kg" and the
            // amount "1,250.00".
            Match amountMatch = Regex.Match(
                line,
                @"^(?<label>.+?)\s{2,}(?<amount>[-+]?[0-9][0-9,.\s]*)$");

            if (amountMatch.Success)
            {
                string label = amountMatch.Groups["label"].Value.Trim();
                string amount = amountMatch.Groups["amount"].Value.Trim();

                // A match only becomes an amount line if the current culture parses it as a
                // number; otherwise the whole line is wrapped as plain text.
                if (decimal.TryParse(
                    amount,
                    NumberStyles.Number,
                    CultureInfo.CurrentCulture,
                    out _))
                {
                    // The label gets the width left after the amount and a 2-column gap, but never
                    // less than 4. For example, 40 - 8 - 2 = 30 columns.
                    int labelWidth = Math.Max(
                        4,
                        columns - amount.Length - 2);

                    List<string> wrappedLabel = WrapText(label, labelWidth);

                    for (int index = 0; index < wrappedLabel.Count; index++)
                    {
                        // Only the last wrapped label segment carries the amount, so the figure
                        // lines up with the end of the description.
                        bool lastSegment = index == wrappedLabel.Count - 1;

                        result.Add(new ReceiptLine(
                            wrappedLabel[index],
                            lastSegment ? amount : null,
                            false,
                            bold));
                    }

                    continue;
                }
            }

            foreach (string wrapped in WrapText(line, columns))
            {
                result.Add(new ReceiptLine(
                    wrapped,
                    Centered: centered,
                    Bold: bold));
            }
        }

        return result;
    }

    /// <summary>
    /// A separator is five or more characters, all '-' or all '='. Mixed or shorter runs are
    /// treated as text.
    /// </summary>
    private static bool IsSeparator(string text)
    {
        if (text.Length < 5)
            return false;

        char first = text[0];

        return (first == '-' || first == '=')
               && text.All(character => character == first);
    }
    /// <summary>
    /// Breaks at the last space within the limit, unless that space falls before a third of the
    /// width; then it hard-breaks at the limit. With a limit of 10, "hello wonderful world" becomes
    /// "hello", "wonderful", "world", while a 15-letter word with no spaces splits at 10. Empty
    /// input gives one empty line.
    /// </summary>
    private static List<string> WrapText(string text, int maximumCharacters)
    {
        var result = new List<string>();
        text = text.Trim();
        if (text.Length == 0) { result.Add(string.Empty); return result; }
        while (text.Length > maximumCharacters)
        {
            int splitAt = text[..maximumCharacters].LastIndexOf(' ');
            if (splitAt < maximumCharacters / 3) splitAt = maximumCharacters;
            result.Add(text[..splitAt].TrimEnd());
            text = text[splitAt..].TrimStart();
        }
        if (text.Length > 0) result.Add(text);
        return result;
    }
}
