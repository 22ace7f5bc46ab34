/*
 * Converts each .idx and .srt file in the working directory into a tab-separated text file with
 * the same base name and an .xls extension. Index files become rows of position and entry. Rank
 * files become rows of negated key and value beneath a header of notices.
 */
using System;
using System.Collections;
using System.IO;

namespace Dat2Xls
{
    class Dat2Xls
    {
        [STAThread]
        static void Main(string[] args)
        {
            // A relative path resolves against the process working directory.
            DirectoryInfo di = new DirectoryInfo("./");
            FileInfo[] idx_fi = di.GetFiles("*.idx");
            FileInfo[] srt_fi = di.GetFiles("*.srt");
            foreach (FileInfo fi in idx_fi)
            {
                Console.Write("Generating "+fi.ToString().Substring(0, fi.ToString().Length - 4) + ".xls...");
                string[] Index = NGramDocSim.NGramDocSim.ReadIndex(fi.ToString());
                string output = null; 
                // Dropping four characters strips ".idx", so "a.idx" becomes "a.xls".
                using (StreamWriter file = new StreamWriter(fi.ToString().Substring(0,fi.ToString().Length-4)+".xls"))
                {
                    for (int i = 0; i < Index.Length; i++)
                    {
                        output = i + "\t" + Index[i];
                        file.WriteLine(output);
                    }
                }
                Console.WriteLine("finished");
            }
            foreach (FileInfo fi in srt_fi)
            {
                SortedList data = NGramDocSim.NGramDocSim.ReadRank(fi.ToString());
                string output = null; 
                // An .srt sharing an .idx's base name overwrites that earlier .xls.
                using (StreamWriter file = new StreamWriter(fi.ToString().Substring(0, fi.ToString().Length - 4) + ".xls"))
                {
                    Console.Write("Generating " + fi.ToString().Substring(0, fi.ToString().Length - 4) + ".xls...");
                    file.WriteLine("Notices:");
                    file.WriteLine("N-GramRank1:(2*A&&B/(A||B) * 100%)");
                    file.WriteLine("N-GramRank2:(A&&B/Min(A,B) * 100%)");
                    for (int i = 0; i < data.Count; i++)
                    {
                        // The key is negated, so "-75" prints as 75. Ascending key order therefore
                        // lists values from highest to lowest.
                        output = (0 - double.Parse(data.GetKey(i).ToString())) + "\t" + data.GetByIndex(i) + "\n";
                        file.Write(output);
                    }
                    Console.WriteLine("finished");
                }
            }
            // Holds the console open until Enter is pressed.
            Console.WriteLine("Press Enter to Exit...");
            Console.ReadLine();
        }
    }
}
