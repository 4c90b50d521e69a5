// Stand-in for the Windows fonts folder: PDFsharp finds Consolas, the receipts' font, among the
// Windows fonts. Where the platform resolver finds no such font (Linux), this fallback resolver
// serves Debian's DejaVu Sans Mono (package fonts-dejavu-core) in its place. On Windows the
// platform resolver answers first and this class is never asked.
using PdfSharp.Fonts;

namespace DalleTra.Printing;

internal sealed class ConsolasFallbackFontResolver : IFontResolver
{
    private const string FontFolder = "/usr/share/fonts/truetype/dejavu/";

    public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
    {
        if (!string.Equals(familyName, "Consolas", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        string face = isBold ? (isItalic ? "DejaVuSansMono-BoldOblique" : "DejaVuSansMono-Bold")
            : isItalic ? "DejaVuSansMono-Oblique" : "DejaVuSansMono";
        return File.Exists(FontFolder + face + ".ttf") ? new FontResolverInfo(face) : null;
    }

    public byte[]? GetFont(string faceName) => File.ReadAllBytes(FontFolder + faceName + ".ttf");
}
