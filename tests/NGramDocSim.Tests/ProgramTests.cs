/*
 * Runs two console programs in-process against small text documents in a temporary folder and
 * checks the rank lists, index and sheets they write there. A test writes its documents with
 * Documents, runs a program with Run, then reads the output files back with Lines and Value. xUnit
 * builds a new instance for each test, so each test gets its own folder, which Dispose deletes
 * with everything in it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace NGramDocSim.Tests
{
    // Each test runs a program's Main in a fresh folder, answering its prompts on standard input.
    // The tests change the current folder, so they stay in this one class and never run in parallel.
    public class ProgramTests : IDisposable
    {
        private static readonly Assembly DocSim = typeof(Sim_Rank).Assembly;
        /// <summary>
        /// Loaded by name, so the Dat2Xls assembly must be resolvable from the test's output
        /// folder.
        /// </summary>
        private static readonly Assembly Dat2Xls = Assembly.Load("Dat2Xls");
        /// <summary>
        /// The "N" format gives the Guid as 32 hex digits without hyphens. The folder itself is
        /// only created when Documents makes its Document subfolder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ngram-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Doc(string name)
        {
            return Path.Combine(folder, "Document", name);
        }

        private void Documents(params string[] texts)
        {
            Directory.CreateDirectory(Path.Combine(folder, "Document"));
            for (int i = 0; i < texts.Length; i++)
                File.WriteAllText(Doc("d" + i + ".txt"), texts[i]);
        }

        /// <summary>
        /// Main gets an empty argument array and reads its answers from input. Each prompt's answer
        /// ends with a newline.
        /// </summary>
        private string Run(Assembly program, string input)
        {
            string cwd = Directory.GetCurrentDirectory();
            StringWriter output = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            Directory.SetCurrentDirectory(folder);
            try
            {
                program.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                // Restoring the folder in finally means a Main that throws does not leave later
                // code inside a folder that Dispose is about to delete.
                Directory.SetCurrentDirectory(cwd);
            }
            return output.ToString();
        }

        private string[] Lines(string name)
        {
            return File.ReadAllLines(Path.Combine(folder, name));
        }

        // abcd and abce share 2 of their 3 grams: 2/3 by both coefficients.
        // xyzab shares "ab" with each of them: 2*1/(3+4) = 2/7 and 1/Min(3,4) = 1/3.
        private void AbcDocuments()
        {
            Documents("abcd", "abce", "xyzab");
        }

        private static double Value(string line, IFormatProvider format)
        {
            // Parses only the text before the first tab. Callers pass the invariant culture for
            // .srt lines and the current culture for .xls lines.
            return double.Parse(line.Substring(0, line.IndexOf('\t')), format);
        }

        // The index, and both rank lists with positive similarities, as tab-separated sheets
        private void AssertSheets()
        {
            string[] index = Lines("2-GramRank_File_Index.idx");
            // The index order is not fixed, so its paths are sorted before they are compared.
            Assert.Equal(new[] { Doc("d0.txt"), Doc("d1.txt"), Doc("d2.txt") }, index.OrderBy(p => p));
            // Line i of the index sheet is i, a tab, then the i-th path of the .idx file.
            Assert.Equal(index.Select((path, i) => i + "\t" + path), Lines("2-GramRank_File_Index.xls"));
            foreach (var (sheet, third) in new[] { ("2-GramRank1.xls", 2.0 / 7), ("2-GramRank2.xls", 1.0 / 3) })
            {
                string[] lines = Lines(sheet);
                Assert.Equal(new[] { "Notices:", "N-GramRank1:(2*A&&B/(A||B) * 100%)", "N-GramRank2:(A&&B/Min(A,B) * 100%)" }, lines.Take(3));
                // Three notice lines plus one line for each of the 3 pairs of 3 documents (3*2/2 =
                // 3).
                Assert.Equal(6, lines.Length);
                Assert.Equal(2.0 / 3, Value(lines[3], CultureInfo.CurrentCulture));
                Assert.Contains(Doc("d0.txt"), lines[3]);
                Assert.Contains(Doc("d1.txt"), lines[3]);
                // Both remaining pairs involve xyzab and have equal values, so they can come in
                // either order. 2/7 and 1/3 are not exact in binary, so the check uses 9 decimal
                // places.
                Assert.Equal(third, Value(lines[4], CultureInfo.CurrentCulture), 9);
                Assert.Equal(third, Value(lines[5], CultureInfo.CurrentCulture), 9);
            }
        }

        [Fact]
        public void NGramDocSimRanksMostSimilarPairFirstAndWritesEveryFile()
        {
            AbcDocuments();
            // The first answer sets N to 2, and the second answer is left empty.
            string output = Run(DocSim, "2\n\n");

            Assert.DoesNotContain("Wrong Input Error", output);
            foreach (var (list, third) in new[] { ("2-GramRank1.srt", 2.0 / 7), ("2-GramRank2.srt", 1.0 / 3) })
            {
                string[] lines = Lines(list);
                Assert.Equal(3, lines.Length);
                // Values in .srt files are negated similarities. The top pair d0/d1 therefore
                // reads -2/3.
                Assert.Equal(-2.0 / 3, Value(lines[0], CultureInfo.InvariantCulture));
                // The tabs on both sides make sure a whole path field matches, not part of a
                // longer path.
                Assert.Contains("\t" + Doc("d0.txt") + "\t", lines[0]);
                Assert.Contains("\t" + Doc("d1.txt") + "\t", lines[0]);
                Assert.Equal(-third, Value(lines[1], CultureInfo.InvariantCulture), 9);
                Assert.Equal(-third, Value(lines[2], CultureInfo.InvariantCulture), 9);
            }
            // The matrix writes 2/3 the same way the default ToString formats it in the current
            // culture.
            Assert.Contains((2.0 / 3).ToString(), File.ReadAllText(Path.Combine(folder, "2-Gram_Sim_Matrix.xls")));
            Assert.Contains("Rank2:", File.ReadAllText(Path.Combine(folder, "2-Gram_RankedSim.xls")));
            AssertSheets();
        }

        [Fact]
        public void NGramDocSimGivesZeroToDocumentsWithoutGrams()
        {
            // Neither an empty document nor one shorter than N has a 2-gram
            Documents("", "a");
            Run(DocSim, "2\n\n");

            // With only two documents there is a single pair, and it must score 0 rather than
            // fail.
            Assert.Equal(0.0, Value(Lines("2-GramRank1.srt")[0], CultureInfo.InvariantCulture));
            Assert.Equal(0.0, Value(Lines("2-GramRank2.srt")[0], CultureInfo.InvariantCulture));
        }

        [Fact]
        public void NGramDocSimOverHundredFilesCutsRankListsAndSkipsMatrix()
        {
            // 5050 pairs, of which only d0 and d100 are the same text
            Documents(Enumerable.Range(0, 101).Select(k => k % 100).Select(j => "document " + j + " of " + (j * 7919 % 1000)).ToArray());
            Run(DocSim, "3\n10\n");

            foreach (string list in new[] { "3-GramRank1.srt", "3-GramRank2.srt" })
            {
                string[] lines = Lines(list);
                // Each list keeps 4096 of the 5050 pairs.
                Assert.Equal(4096, lines.Length);
                // The two identical documents share every 3-gram, so they lead both lists at -1.
                Assert.Equal(-1.0, Value(lines[0], CultureInfo.InvariantCulture));
            }
            Assert.Equal(101, Lines("3-GramRank_File_Index.idx").Length);
            Assert.False(File.Exists(Path.Combine(folder, "3-Gram_Sim_Matrix.xls")));
            Assert.False(File.Exists(Path.Combine(folder, "3-Gram_RankedSim.xls")));
        }

        [Fact]
        public void NGramDocSimRejectsNonNumberN()
        {
            AbcDocuments();
            string output = Run(DocSim, "two\n\n");

            Assert.Contains("Wrong Input Error", output);
            // GetFiles lists only files at the top level, so the Document subfolder does not
            // count. A rejected N writes no output file at all.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void Dat2XlsConvertsWhatNGramDocSimWrote()
        {
            // The empty document's pairs rank at a similarity of 0
            Documents("abcd", "abce", "xyzab", "");
            Run(DocSim, "2\n\n");
            string[] sheets = { "2-GramRank1.xls", "2-GramRank2.xls", "2-GramRank_File_Index.xls" };
            string[] written = sheets.Select(sheet => File.ReadAllText(Path.Combine(folder, sheet))).ToArray();
            // Removing every sheet means the files compared below can only have been written by
            // Dat2Xls.
            foreach (string sheet in Directory.GetFiles(folder, "*.xls"))
                File.Delete(sheet);
            Run(Dat2Xls, "\n");

            // Dat2Xls must rebuild each sheet with exactly the text NGramDocSim wrote.
            Assert.Equal(written, sheets.Select(sheet => File.ReadAllText(Path.Combine(folder, sheet))));
        }
    }
}
