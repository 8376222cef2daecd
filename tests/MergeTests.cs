/*
 * Checks Merge against real PDFs built with PdfSharp in a temporary folder, which Dispose deletes
 * after each test. Each page's width in points marks where it came from, so reading the widths
 * back from the destination shows which pages were merged and in what order.
 */
using System;
using System.IO;
using System.Linq;
using IXRORIO.Profits.PDF;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

public class MergeTests : IDisposable {
    readonly string dir = Directory.CreateTempSubdirectory("merge").FullName;

    public void Dispose() { Directory.Delete(dir, true); }

    // Writes a PDF with one page for each width, so the order of pages can be read back.
    string Pdf(string name, params int[] widths) {
        PdfDocument doc = new PdfDocument();
        foreach (int w in widths)
            doc.AddPage().Width = PdfSharp.Drawing.XUnit.FromPoint(w);
        string path = Path.Combine(dir, name);
        doc.Save(path);
        return path;
    }

    static int[] Widths(string path) {
        return PdfReader.Open(path, PdfDocumentOpenMode.Import).Pages.Cast<PdfPage>().Select(p => (int)p.Width.Point).ToArray();
    }

    [Fact]
    public void MergesPagesInOrderAddedAndReplacesDestination() {
        string dest = Pdf("dest.pdf", 500);
        Merge merge = new Merge();
        merge.Begin();
        merge.Add(Pdf("a.pdf", 100));
        // The test expects a file added through AddI to be passed over when it is absent.
        merge.AddI(Path.Combine(dir, "absent.pdf"));
        merge.Add(Pdf("b.pdf", 200, 300));

        Assert.Equal(0, merge.Merge2(dest));
        Assert.Equal(new[] { 100, 200, 300 }, Widths(dest));
    }

    [Fact]
    public void MissingAddedFileFailsAndLeavesDestination() {
        string dest = Pdf("dest.pdf", 500);
        Merge merge = new Merge();
        merge.Begin();
        merge.Add(Pdf("a.pdf", 100));
        // A missing file added through Add makes Merge2 return -1 with the file's name in the
        // message, and the destination keeps its old page.
        merge.Add(Path.Combine(dir, "missing.pdf"));

        Assert.Equal(-1, merge.Merge2(dest));
        Assert.Contains("missing.pdf", merge.errorMsg());
        Assert.Equal(new[] { 500 }, Widths(dest));

        merge.Begin();
        // Begin is expected to reset the error message to "unk".
        Assert.Equal("unk", merge.errorMsg());
    }
}
