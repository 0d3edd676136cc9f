/*
 * Tests the merger end to end by writing PDFs and an XML list into a temporary folder, running the
 * built program with arguments, and inspecting what it leaves behind. Run starts the program
 * together with an xdotool process that dismisses its message box, so each test learns whether a
 * box appeared. Each test instance gets its own folder, removed with its contents in Dispose.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace PDFMerger.Tests
{
    // Starts the built PDFMerger.exe under mono in a temporary folder; needs an X display (xvfb-run) and xdotool.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Created once per test instance, so tests never see each other's files.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("pdfmerger").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private void WritePdf(string name, params int[] widths)
        {
            var doc = new PdfDocument();
            foreach (int width in widths)
            {
                // Pages are told apart by width in points, so merged order can be checked by
                // reading MediaBox widths back.
                doc.AddPage().Width = XUnit.FromPoint(width);
            }
            doc.Save(Path.Combine(dir, name));
        }

        private string WriteList(params string[] pdfs)
        {
            // Entries hold absolute paths, and a name is listed whether or not that file exists.
            File.WriteAllText(Path.Combine(dir, "list.xml"),
                "<root>" + string.Concat(pdfs.Select(p => "<pdf>" + Path.Combine(dir, p) + "</pdf>")) + "</root>");
            return Path.Combine(dir, "list.xml");
        }

        /// <summary>
        /// Sorted recursive listing, so before and after snapshots compare as equal arrays.
        /// </summary>
        private string[] Files() => Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Order().ToArray();

        // Runs the program; returns whether a "PDFMerger v1.0" box showed (it is closed with Return).
        private bool Run(params string[] args)
        {
            // Single throws unless exactly one metadata entry has the key "PDFMerger".
            string exe = typeof(ProgramTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "PDFMerger").Value;
            var start = new ProcessStartInfo("mono") { WorkingDirectory = dir };
            start.ArgumentList.Add(exe);
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using var merger = Process.Start(start);
            // Runs alongside the program: --sync makes xdotool wait until the window shows, then
            // Return closes it so the program can go on.
            using var closer = Process.Start("xdotool", "search --sync --onlyvisible --name \"PDFMerger v1.0\" windowfocus --sync key Return");
            bool exited = merger.WaitForExit(30000);
            // A box counts only if xdotool finished within three more seconds and exited with 0.
            bool box = closer.WaitForExit(3000) && closer.ExitCode == 0;
            // Kills whichever is still running, such as xdotool still waiting when no box showed.
            foreach (Process left in new[] { merger, closer }.Where(p => !p.HasExited))
            {
                left.Kill();
            }
            Assert.True(exited, "PDFMerger did not exit");
            return box;
        }

        [Fact]
        public void MergesEveryPageInListOrderIntoOutputFolder()
        {
            WritePdf("a.pdf", 200, 300);
            WritePdf("b.pdf", 400);
            Directory.CreateDirectory(Path.Combine(dir, "out"));

            // Arguments are list, output folder, then name, and the result is read back as
            // merged.pdf; a successful run shows no box.
            Assert.False(Run(WriteList("a.pdf", "b.pdf"), Path.Combine(dir, "out"), "merged"));

            PdfDocument merged = PdfReader.Open(Path.Combine(dir, "out", "merged.pdf"), PdfDocumentOpenMode.Import);
            Assert.Equal(new[] { 200.0, 300.0, 400.0 }, merged.Pages.Cast<PdfPage>().Select(p => p.MediaBox.Width));
        }

        [Fact]
        public void MissingOrInvalidArgumentsShowBoxAndWriteNothing()
        {
            WritePdf("a.pdf", 200);
            string list = WriteList("a.pdf");
            string[] before = Files();

            string[][] cases =
            {
                new string[0],
                new[] { list },
                new[] { list, dir },
                new[] { Path.Combine(dir, "missing.xml"), dir, "merged" },
                new[] { list, Path.Combine(dir, "missing"), "merged" },
            };
            foreach (string[] args in cases)
            {
                Assert.True(Run(args), "no box for " + args.Length + " argument(s): " + string.Join(" ", args));
                // The snapshot must match after every case, so no output file may be left behind.
                Assert.Equal(before, Files());
            }
        }

        [Fact]
        public void FailureWhileMergingShowsBoxAndWritesNothing()
        {
            WritePdf("a.pdf", 200);
            // The second entry names a file that was never written, so the failure comes while
            // merging.
            string list = WriteList("a.pdf", "missing.pdf");
            string[] before = Files();

            Assert.True(Run(list, dir, "merged"));
            Assert.Equal(before, Files());
        }
    }
}
