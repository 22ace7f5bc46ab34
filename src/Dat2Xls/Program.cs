using System;
using System.Collections.Generic;
using System.IO;

namespace Dat2Xls
{
    class Dat2Xls
    {
        [STAThread]
        static void Main(string[] args)
        {
            DirectoryInfo re = new DirectoryInfo("./");
            FileInfo[] idx_fi = re.GetFiles("*.idx");
            FileInfo[] srt_fi = re.GetFiles("*.srt");
            foreach (FileInfo fi in idx_fi)
            {
                Console.Write("Generating "+fi.ToString().Substring(0, fi.ToString().Length - 4) + ".xls...");
                string[] MyObj = NGramDocSim.NGramDocSim.ReadIndex(fi.ToString());
                string output = null; 
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(fi.ToString().Substring(0,fi.ToString().Length-4)+".xls"))
                {
                    for (int i = 0; i < MyObj.Length; i++)
                    {
                        output = i + "\t" + MyObj[i];
                        file.WriteLine(output);
                    }
                }
                Console.WriteLine("finished");
            }
            foreach (FileInfo fi in srt_fi)
            {
                System.Collections.SortedList MyObj = NGramDocSim.NGramDocSim.ReadRank(fi.ToString());
                string output = null; 
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(fi.ToString().Substring(0, fi.ToString().Length - 4) + ".xls"))
                {
                    Console.Write("Generating " + fi.ToString().Substring(0, fi.ToString().Length - 4) + ".xls...");
                    file.WriteLine("Notices:");
                    file.WriteLine("N-GramRank1:(2*A&&B/(A||B) * 100%)");
                    file.WriteLine("N-GramRank2:(A&&B/Min(A,B) * 100%)");
                    for (int i = 0; i < MyObj.Count; i++)
                    {
                        output = -double.Parse(MyObj.GetKey(i).ToString()) + "\t" + MyObj.GetByIndex(i) + "\n";
                        file.Write(output);
                    }
                    Console.WriteLine("finished");
                }
            }
            Console.WriteLine("Press Enter to Exit...");
            Console.ReadLine();
        }
    }
}
