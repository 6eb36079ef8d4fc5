using System;
using System.IO;
using System.Text;

namespace DirectShow.Example
{
    class Program
    {
        // The run that WordSegmentation.Main1 sketches, with its paths given as arguments:
        // args[0] the lexicon file, args[1] the input text, args[2] the output file.
        static void Main(string[] args)
        {
            // Nothing checks args, so fewer than three throws IndexOutOfRangeException. UTF-8 on
            // both reads and writes keeps the Khmer text intact.
            WordSegmentation wordSegmentation = new WordSegmentation(args[0]);

            string text = File.ReadAllText(args[1], Encoding.UTF8);

            string result = wordSegmentation.segmentText(text);

            File.WriteAllText(args[2], result, Encoding.UTF8);

            Console.WriteLine("Finish");
        }
    }
}
