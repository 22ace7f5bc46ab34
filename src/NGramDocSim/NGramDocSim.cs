/*
 * Measures how alike the text files in ./Document are by comparing their sets of distinct
 * character N-grams. Main reads every file into memory and turns each one into a set of gram hash
 * codes through NGram.GenerateGramSet. It then scores each unordered pair with XSimilarity under
 * two measures and feeds both scores into two Sim_Rank lists, which keep only the highest entries.
 * The ranked lists and the file numbering are written to .srt and .idx files, along with matrix
 * and ranking sheets when there are at most 100 files. Finally every .idx and .srt file in the
 * working directory is read back and rewritten as tab-separated .xls text.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.IO;
namespace NGramDocSim
{

    //////////////////////////////////////////////////
    /// ngram functions 
    //////////////////////////////////////////////////

    public class Sim_Rank //相似度排名类
    {
        /// <summary>
        /// Keys are negated similarities, so SortedList's ascending order puts the highest
        /// similarity at index 0; values are the tab-separated pair text.
        /// </summary>
        public SortedList sl = new SortedList();   //相似度排名表
        private int capacity;    //固定大小
        //构造函数
        public Sim_Rank(int capacity)
        {
            this.capacity = capacity;
        }


        //插入一个结果
        public void Add(ref String[] File_Index, int i, int j, double similarity)
        {
            // Seeded from i*j, so the same pair always gets the same jitter sequence.
            Random r = new Random(i * j);
            // SortedList rejects duplicate keys, so a tied score is lowered by a random amount
            // between 1e-13 and 1e-12 until its negated key is unique, and the newer entry then
            // ranks just below the earlier one. Example: a second 0.5 becomes about
            // 0.4999999999995.
            while (sl.ContainsKey(0 - similarity))
                similarity -= 9E-13 * r.NextDouble() + 1e-13;
            sl.Add(0 - similarity, "\t<" + i + "\t" + File_Index[i] + "\t" + j + "\t" + File_Index[j] + "\t>");
            // Index capacity is the first entry past the limit, which holds the lowest similarity,
            // so only the top capacity scores remain; with capacity 4096, adding a 4097th entry
            // drops whichever score is now smallest.
            while (sl.Count > capacity)
                sl.RemoveAt(capacity);
        }

        //输出至字符串
        public void GetRankList(ref string s)
        {
            // Builds one line per entry, highest first, turning each key back into the positive
            // score; with an empty list s stays null.
            s = null;
            for (int i = 0; i < sl.Count; i++)
                s += (0 - double.Parse(sl.GetKey(i).ToString())) + "\t" + sl.GetByIndex(i) + "\n";
        }



    }
    public class NGram
    {
        /// <summary>
        /// Looks up file i's text by its path in file_pool, slides an N-character window along it
        /// and keeps each gram's hash code as a key, so repeats count once. Example: "abab" with N
        /// of 2 gives ab, ba, ab, which is two keys. Text shorter than N yields an empty set.
        /// </summary>
        public static Hashtable GenerateGramSet(ref SortedList file_pool, ref String[] File_Index, int i, int N)
        {
            string mem = file_pool.GetByIndex(file_pool.IndexOfKey(File_Index[i])) as String;//读取当前内容
            Hashtable gram_set = new Hashtable();
            string Gram = null;
            for (int j = 0; j <= mem.Length - N; j++)
            {
                Gram = mem.Substring(j, N);
                if (!gram_set.ContainsKey(Gram.GetHashCode()))
                    gram_set.Add(Gram.GetHashCode(), 0);
            }
            return gram_set;
        }
    }
    class NGramDocSim
    {
        /// <summary>
        /// Fetches both gram sets by path and counts how many keys of i's set are also in j's.
        /// result[0] is 2*shared/(|i|+|j|) and result[1] is shared/min(|i|,|j|); each stays 0 when
        /// its denominator is 0. Example: 10 and 6 grams sharing 4 give 8/16 = 0.5 and 4/6 ≈ 0.667.
        /// </summary>
        private static double[] XSimilarity(ref String[] File_Index, int i, int j, ref SortedList gram_set_pool)
        {
            int equals;                        //i-gram表和j-gram表的交集里有多少相同元素
            double Coef, Coef2;                //相似系数                    
            double[] result = new double[2]; //返回结果集
            equals = 0;
            Coef = 0.0;
            Coef2 = 0.0;

            Hashtable nGrami = gram_set_pool.GetByIndex(gram_set_pool.IndexOfKey(File_Index[i])) as Hashtable;
            Hashtable nGramj = gram_set_pool.GetByIndex(gram_set_pool.IndexOfKey(File_Index[j])) as Hashtable;


            foreach (int Gram in nGrami.Keys)
            {
                if (nGramj.ContainsKey(Gram))
                    equals++;
            }

            if (nGrami.Count + nGramj.Count > 0)
                Coef = 2.0 * equals / (nGrami.Count + nGramj.Count);
            if (Math.Min(nGrami.Count, nGramj.Count) > 0)
                Coef2 = (equals * 1.0) / Math.Min(nGrami.Count, nGramj.Count);
            result[0] = Coef;
            result[1] = Coef2;
            return result;
        }

        //排名表文本输出
        private static void WriteRank(StreamWriter sw, SortedList sl)
        {
            // Writes the key, a tab and the pair text; the round-trip R format with the invariant
            // culture lets ReadRank rebuild the exact negated keys.
            for (int i = 0; i < sl.Count; i++)
                sw.WriteLine(((double)sl.GetKey(i)).ToString("R", CultureInfo.InvariantCulture) + "\t" + sl.GetByIndex(i));
        }

        //排名表文本读入
        internal static SortedList ReadRank(string path)
        {
            SortedList sl = new SortedList();
            using (StreamReader sr = new StreamReader(path))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Splits only at the first tab because the pair text holds tabs of its own;
                    // lines without a tab, such as blank ones, are skipped. A key repeated in the
                    // file would make Add throw.
                    int tab = line.IndexOf('\t');
                    if (tab < 0)
                        continue;
                    sl.Add(double.Parse(line.Substring(0, tab), CultureInfo.InvariantCulture), line.Substring(tab + 1));
                }
            }
            return sl;
        }

        //文件索引文本输出
        private static void WriteIndex(StreamWriter sw, String[] File_Index)
        {
            // One full path per line; the line position is the file number used in the rank
            // entries.
            for (int i = 0; i < File_Index.Length; i++)
                sw.WriteLine(File_Index[i]);
        }

        //文件索引文本读入
        internal static String[] ReadIndex(string path)
        {
            List<String> list = new List<String>();
            using (StreamReader sr = new StreamReader(path))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                    list.Add(line);
            }
            return list.ToArray();
        }

        [STAThread]
        private static void Main(string[] args)
        {
            //////////////////////////////////////////////////
            /// 参数处理
            //////////////////////////////////////////////////
            try
            {
                Console.Write("Input an integer as N:");
                string n = Console.ReadLine();            //读入一个int作为n
                // A non-numeric N throws here and lands in the outer catch.
                int N = int.Parse(n);
                Console.Write("Input an integer as similarity list capacity (default:4096):");
                string n2 = Console.ReadLine();
                int SimList_Size;
                try
                {
                    // Any unparsable capacity becomes 0 and is then raised to 4096, like any value
                    // below 4096.
                    SimList_Size = int.Parse(n2);
                }
                catch
                {
                    SimList_Size = 0;
                }
                if (SimList_Size < 4096)
                    SimList_Size = 4096;
                //////////////////////////////////////////////////
                String[] File_Index = null;
                double[,] Similarity = null;
                double[,] Similarity2 = null;
                DirectoryInfo dir = new DirectoryInfo("./Document");
                FileInfo[] fil = dir.GetFiles("*.*");     //目录下的每个文件
                // The two n-by-n matrices are only allocated for up to 100 files; every later
                // matrix access sits behind the same test.
                if (fil.Length <= 100)
                {  //只有当所有文件个数不超过100的情况下，才完全生成相似度矩阵
                    Similarity = new double[fil.Length, fil.Length];    //存储相似度矩阵
                    Similarity2 = new double[fil.Length, fil.Length];
                }
                // Two independent top lists, one per measure, each capped at SimList_Size.
                Sim_Rank simR = new Sim_Rank(SimList_Size);
                Sim_Rank simR2 = new Sim_Rank(SimList_Size);
                //////////////////////////////////////////////////
                /// 元数据加载
                //////////////////////////////////////////////////
                File_Index = new String[fil.Length];  //每一个结果集里会有多少文件，给这个文件编号
                int ii = 0;
                SortedList file_pool = new SortedList();
                Console.Write("Loading Files to Memory...");
                foreach (FileInfo f in fil)
                {    //遍历dir目录下的每一个文件

                    // File_Index maps file number to full path, and file_pool is keyed by that
                    // path, so every later lookup goes number, then path, then content.
                    File_Index[ii] = f.FullName;
                    //将当前文件序列化为内存文本流
                    using (StreamReader sr = new StreamReader(File_Index[ii]))
                    {
                        // ReadToEnd keeps each whole file in memory until the gram sets are built.
                        file_pool.Add(File_Index[ii], sr.ReadToEnd());
                    }

                    ii++;
                }
                Console.WriteLine("finished");


                //////////////////////////////////////////////////
                /// ngram载入
                //////////////////////////////////////////////////
                Console.WriteLine("Generate Gram Table Set...");

                SortedList gram_set_pool = new SortedList(); //所有的频繁词都存在这个table中
                for (int i = 0; i < fil.Length; i++)
                {
                    // Progress is shown for every 1000th file and for the last one.
                    if (i % 1000 == 0 || (i == fil.Length - 1))
                    {
                        Console.Write("\r                                                   ");
                        Console.Write("\r" + 100.0 * (1.0 * i / (fil.Length - 1)) + "%");
                    }
                    // Gram sets go under the same path key, so XSimilarity can find them by file
                    // number through File_Index.
                    gram_set_pool.Add(File_Index[i], NGram.GenerateGramSet(ref file_pool, ref File_Index, i, N));
                }
                Console.WriteLine();
                Console.WriteLine("Generate Gram Table Set...finished");

                //////////////////////////////////////////////////
                /// 循环结束，计算结束，释放内存
                //////////////////////////////////////////////////
                file_pool.Clear();

                //////////////////////////////////////////////////
                /// 计算相似性
                //////////////////////////////////////////////////
                double Coef, Coef2;
                for (int i = 0; i < fil.Length; i++)
                {
                    Console.Write(File_Index[i] + " is comparing with other files...");
                    // Starting j at i+1 scores each unordered pair once; the matrices get only
                    // their upper triangle, so the diagonal and lower half stay 0.
                    for (int j = i + 1; j < fil.Length; j++)
                    {
                        double[] result = XSimilarity(ref File_Index, i, j, ref gram_set_pool);
                        Coef = result[0];
                        Coef2 = result[1];

                        if (fil.Length <= 100)
                        {
                            Similarity[i, j] = Coef;
                            Similarity2[i, j] = Coef2;
                        }

                        // Both lists receive every pair, ranked separately by each measure.
                        simR.Add(ref File_Index, i, j, Coef);
                        simR2.Add(ref File_Index, i, j, Coef2);
                    }
                    Console.WriteLine("Finished");
                }


                //////////////////////////////////////////////////
                /// 排名序列化
                //////////////////////////////////////////////////
                //文件排名序列化输出
                StreamWriter sw1 = new StreamWriter(N + "-GramRank1.srt", false);      //文件排名序列化
                StreamWriter sw2 = new StreamWriter(N + "-GramRank2.srt", false);      //文件排名序列化
                // The .idx file keeps the number-to-path map needed to read the pair numbers in
                // the .srt files.
                StreamWriter sw3 = new StreamWriter(N + "-GramRank_File_Index.idx", false);    //文件索引序列化
                Console.Write("Serialize Rank Table Sets...");
                try
                {
                    WriteRank(sw1, simR.sl);                 //序列化结果集1
                    WriteRank(sw2, simR2.sl);                //序列化结果集2
                    WriteIndex(sw3, File_Index);                 //序列化文件名和索引关系
                }
                catch (IOException e)
                {
                    Console.WriteLine("Failed to serialize. Reason: " + e.Message);  //序列化失败
                    throw;
                }
                finally
                {
                    // Closing in finally flushes and releases all three writers whether or not
                    // writing failed; an IOException is reported and rethrown to the outer catch.
                    sw1.Close();
                    sw2.Close();
                    sw3.Close();
                }
                Console.WriteLine("finished");



                //相似度矩阵输出
                if (fil.Length <= 100)
                {
                    Console.Write("Generating N-GramSimMatrix.xls");
                    using (StreamWriter sw = new StreamWriter(N + "-Gram_Sim_Matrix.xls"))
                    {
                        sw.WriteLine("File Index:");
                        for (int i = 0; i < fil.Length; i++)
                        {
                            sw.WriteLine(i + "\t" + File_Index[i]);
                        }
                        sw.WriteLine();
                        sw.WriteLine("Similarity Matrix1:(2*A&&B/(A||B) * 100%)");
                        sw.Write(" \t");
                        for (int i = 0; i < fil.Length; i++)
                        {
                            sw.Write(i + "\t");
                        }
                        sw.WriteLine();
                        for (int i = 0; i < fil.Length; i++)
                        {
                            sw.Write(i + "\t");
                            for (int j = 0; j < fil.Length; j++)
                            {
                                // Zero scores, including every cell on or below the diagonal,
                                // print as "-".
                                if (Similarity[i, j] != 0)
                                    sw.Write(Similarity[i, j] + "\t");
                                else
                                    sw.Write("-" + "\t");
                            }
                            sw.WriteLine();

                        }
                        sw.WriteLine();
                        sw.WriteLine("Similarity Matrix2:(A&&B/Min(A,B) * 100%)");
                        sw.Write(" \t");
                        for (int i = 0; i < fil.Length; i++)
                        {
                            sw.Write(i + "\t");
                        }
                        sw.WriteLine();
                        for (int i = 0; i < fil.Length; i++)
                        {
                            sw.Write(i + "\t");
                            for (int j = 0; j < fil.Length; j++)
                            {
                                if (Similarity2[i, j] != 0)
                                    sw.Write(Similarity2[i, j] + "\t");
                                else
                                    sw.Write("-" + "\t");
                            }
                            sw.WriteLine();
                        }
                    }
                    Console.WriteLine("finished");


                    //相似度排名表输出

                    Console.WriteLine("Generating N-GramRankedSim.xls");
                    // Opened in append mode, so each run adds to an existing file for the same N
                    // instead of replacing it.
                    using (StreamWriter sw = new StreamWriter(N + "-Gram_RankedSim.xls", true, System.Text.Encoding.Default, 0x102010))
                    {   //相似度排名表文件输出
                        sw.WriteLine("File Index:");
                        for (ii = 0; ii < fil.Length; ii++)
                        {
                            sw.WriteLine(ii + "\t" + File_Index[ii]);
                            sw.Flush();
                        }
                        Console.WriteLine("Generating RankList1...");
                        sw.WriteLine();
                        sw.WriteLine("Similarity Matrix1:(2*A&&B/(A||B) * 100%)");
                        sw.WriteLine("Rank1:");
                        string ResultSetAndRank = null;
                        // Rebuilds the whole list as one string, highest score first.
                        simR.GetRankList(ref ResultSetAndRank);
                        sw.Write(ResultSetAndRank);
                        sw.WriteLine();
                        sw.WriteLine();
                        sw.WriteLine();
                        sw.Flush();
                        Console.WriteLine("Generating RankList2...");
                        sw.WriteLine("Similarity Matrix2:(A&&B/Min(A,B) * 100%)");
                        sw.WriteLine("Rank2:");
                        ResultSetAndRank = null;
                        simR2.GetRankList(ref ResultSetAndRank);
                        sw.Write(ResultSetAndRank);
                        sw.Flush();
                    }
                    Console.WriteLine("finished");
                    // Pauses for Enter before the re-read step.
                    Console.ReadLine();
                }




                //ReSortAndGenerateResult
                DirectoryInfo di = new DirectoryInfo("./");
                // Picks up every .idx and .srt file in the working directory, including those left
                // by runs with other N values, not only the ones just written.
                var idx_fi = di.GetFiles("*.idx");
                var srt_fi = di.GetFiles("*.srt");
                foreach (FileInfo f in idx_fi)
                {
                    // Drops the last four characters, the extension, so the .xls is named after
                    // its source file.
                    Console.Write("Generating " + f.ToString().Substring(0, f.ToString().Length - 4) + ".xls...");
                    String[] Index = ReadIndex(f.ToString());
                    String msg = null;
                    using (StreamWriter sw = new StreamWriter(f.ToString().Substring(0, f.ToString().Length - 4) + ".xls"))
                    {
                        for (int i = 0; i < Index.Length; i++)
                        {
                            msg = i + "\t" + Index[i];
                            sw.WriteLine(msg);
                        }
                    }
                    Console.WriteLine("finished");
                }

                foreach (FileInfo f in srt_fi)
                {
                    // Keys come back in ascending order, which is descending similarity because
                    // the keys are negated.
                    SortedList data = ReadRank(f.ToString());
                    String msg = null;
                    using (StreamWriter sw = new StreamWriter(f.ToString().Substring(0, f.ToString().Length - 4) + ".xls"))
                    {
                        Console.Write("Generating " + f.ToString().Substring(0, f.ToString().Length - 4) + ".xls...");
                        sw.WriteLine("Notices:");
                        sw.WriteLine("N-GramRank1:(2*A&&B/(A||B) * 100%)");
                        sw.WriteLine("N-GramRank2:(A&&B/Min(A,B) * 100%)");
                        for (int i = 0; i < data.Count; i++)
                        {
                            // Negating the key turns it back into the positive score.
                            msg = (0 - double.Parse(data.GetKey(i).ToString()))
                                + "\t"
                                + data.GetByIndex(i)
                                + "\n";
                            sw.Write(msg);
                        }
                        Console.WriteLine("finished");
                    }

                }
                Console.WriteLine("Press Enter to Exit...");
                Console.ReadLine();

            }
            catch (Exception e)
            {
                // Any exception from the whole run ends here, not only bad input, and its text is
                // printed before waiting for Enter.
                Console.WriteLine("Wrong Input Error");
                Console.Write(e.ToString());
                Console.ReadLine();
            }
        }
    }

}
