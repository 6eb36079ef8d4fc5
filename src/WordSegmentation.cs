using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DirectShow
{
    /// <summary>
    /// Holds one candidate segmentation as an ordered list of words.
    /// </summary>
    class Phrase
    {
        public List<string> phrase;

        public Phrase()
        {
            phrase = new List<string>();
        }
    }

    /// <summary>
    /// Holds every candidate segmentation kept for one suffix of the phrase being segmented.
    /// </summary>
    class PhraseList
    {
        public List<Phrase> phraseList;

        public PhraseList()
        {
            phraseList = new List<Phrase>();
        }
    }
    public class WordSegmentation
    {
        /// <summary>
        /// Set of known words. Lookups are exact and case-sensitive, and duplicate entries in the
        /// file collapse into one.
        /// </summary>
        private HashSet<string> lexicon;

        public WordSegmentation(string lexicon_filename)
        {
            loadLexicon(lexicon_filename);
        }

        /// <summary>
        /// Reads the file as UTF-8 lines. Only the quoted word on each line is kept, and lines
        /// without a double quote are skipped.
        /// </summary>
        private void loadLexicon(string lexicon_filename)
        {
            lexicon = new HashSet<string>();

            string line;
            string val;
            string[] lines = File.ReadAllLines(lexicon_filename, Encoding.UTF8);
            for (int i = 0; i < lines.Length; i++)
            {
                line = lines[i];
                val = getWord(line);
                if (val != null)
                    lexicon.Add(val);
            }
        }
        /// <summary>
        /// Returns the text between the first and the last double quote on the line, so `x "abc" y`
        /// gives "abc". Returns null when the line has no quote at all.
        /// </summary>
        private string getWord(string line)
        {
            int firstQuoteIndex = line.IndexOf('\"');
            if (firstQuoteIndex == -1)
                return null;

            int lastQuoteIndex = line.LastIndexOf('\"');

            return line.Substring(firstQuoteIndex + 1, lastQuoteIndex - firstQuoteIndex - 1);
        }


        /// <summary>
        /// Segments a run of Khmer-range characters in two steps. The first finds a segmentation
        /// with the fewest words; the second regroups single-character pieces with their
        /// neighbours.
        /// </summary>
        public string segmentPhrase(string phrase)
        {
            phrase = processSegmentPhrase(phrase);
            phrase = postprocessSegmentPhrase(phrase);

            return phrase;
        }

        /// <summary>
        /// Works right to left, so phraseList[i] ends up holding the segmentations of phrase[i..]
        /// that use the fewest words. The phrase is expected to be non-empty, because phrase[length
        /// - 1] is read unconditionally.
        /// </summary>
        public string processSegmentPhrase(string phrase)
        {
            int length = phrase.Length;
            PhraseList[] phraseList = new PhraseList[length];
            for (int i = 0; i < phraseList.Length; i++)
            {
                phraseList[i] = new PhraseList();
            }

            // The last character alone is the only segmentation of the one-character suffix. That
            // gives the right-to-left loop a base case.
            Phrase singleChar = new Phrase();
            singleChar.phrase.Add(phrase[length - 1] + "");
            phraseList[length - 1].phraseList.Add(singleChar);

            for (int i = (length - 2); i >= 0; i--)
            {
                for (int j = i; j < length; j++)
                {
                    string subWord = phrase.Substring(i, j - i + 1);

                    // A single character is always accepted even if it is not in the lexicon. This
                    // keeps every phraseList[i] non-empty, which getMinLength relies on.
                    if (i != j && !isInLexicon(subWord))
                        continue;

                    // The word phrase[i..j] is prefixed to every kept segmentation of the rest.
                    // When it reaches the end of the phrase, it stands alone.
                    if (j != length - 1)
                    {
                        createPossiblePhraseList(phraseList[i], phraseList[j + 1], subWord);
                    }
                    else
                    {
                        createPossiblePhraseList(phraseList[i], subWord);
                    }

                }

                // Pruning at each i keeps the table small. Since later positions only extend these
                // lists, the fewest-word result is still found. Example with "bc" in the lexicon
                // and input "abc": position 1 gets [b,c] and [bc], keeps [bc]; position 0 then
                // yields "a bc".
                removeNonMinimumLengthSentences(phraseList[i]);

            }


            // Candidates are added with j ascending and removal preserves order. So among equally
            // short results, the one whose first word is shortest wins.
            return phraseToString(phraseList[0].phraseList[0]);
        }

        /// <summary>
        /// Each maximal run of single-character tokens is glued into one token, while longer tokens
        /// are copied unchanged. For tokens "ab c d ef", the result is "ab cd ef".
        /// </summary>
        public string postprocessSegmentPhrase(string segmentedPhrase)
        {
            string[] sarr = segmentedPhrase.Split(' ');
            int alen = sarr.Length;
            string[] tmpArr = new string[alen];
            int index = 0;
            int start = 0;
            int end = 0;
            for (end = 0; end < alen; )
            {
                // Skips multi-character tokens. j marks where the single-character run starts, and
                // the skipped tokens are copied through.
                while (end < alen && sarr[end].Length != 1)
                    end++;
                int j = end;
                Array.Copy(sarr, start, tmpArr, index, end - start);
                index += end - start;
                if (end >= alen)
                    break;
                while (end < alen && sarr[end].Length == 1)
                    end++;
                start = end;
                int last = end - 1;
                // If the run starts with a character between 6070 and 6098, the previously emitted
                // token is taken back. It is placed at sarr[j - 1] so the join below includes it.
                if (6070 <= sarr[j][0] && sarr[j][0] <= 6098)
                {
                    if (index > 0)
                    {
                        index--;
                        j--;
                        sarr[j] = tmpArr[index];
                    }
                }
                // If the run ends with character 6096 or 6092 and a token follows, that token is
                // absorbed into the group. start moves past it so it is not copied again.
                if (sarr[last][0] == 6096 || sarr[last][0] == 6092)
                {
                    if (last < alen - 1)
                    {
                        last++;
                        end++;
                        start = end;
                    }
                }
                // The group from j to last is joined without spaces into one token.
                tmpArr[index++] = string.Join("", sarr, j, last - j + 1);
            }

            if (existNonWord2Chars(tmpArr, index))
            {
                index = processNonWord2Chars(ref tmpArr, index);
            }

            return string.Join(" ", tmpArr, 0, index);
        }

        /// <summary>
        /// Appends each two-character token flagged by isNonWord2Chars to the token before it. A
        /// flagged first token stays separate. The kept tokens are copied back into the front of
        /// res, and the new count is returned.
        /// </summary>
        private int processNonWord2Chars(ref string[] res, int len)
        {
            string[] temp = new string[len];
            int index = 0;

            for (int i = 0; i < len; i++)
            {
                if (isNonWord2Chars(res[i]) && index > 0)
                {
                    temp[index - 1] += res[i];
                }
                else
                {
                    temp[index++] = res[i];
                }
            }

            Array.Copy(temp, res, index);

            return index;
        }

        private bool existNonWord2Chars(string[] res, int len)
        {
            for (int i = 0; i < len; i++)
            {
                if (isNonWord2Chars(res[i]))
                {
                    return true;
                }
            }

            return false;
        }

        private bool isNonWord2Chars(string word)
        {
            // Flags tokens of exactly two characters whose second character is 6091 or 6093.
            return word.Length == 2 && (word[1] == 6091 || word[1] == 6093);
        }

        private string phraseToString(Phrase phrase)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < phrase.phrase.Count; i++)
            {
                if (i != 0)
                    sb.Append(" ");
                sb.Append(phrase.phrase[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Keeps only the candidates whose word count equals the list's minimum. It iterates
        /// backwards so that RemoveAt does not shift entries not yet checked.
        /// </summary>
        private void removeNonMinimumLengthSentences(PhraseList phraseList)
        {
            int minLength = getMinLength(phraseList);
            for (int j = (phraseList.phraseList.Count - 1); j >= 0; j--)
            {
                if (minLength != phraseList.phraseList[j].phrase.Count)
                    phraseList.phraseList.RemoveAt(j);
            }
        }

        /// <summary>
        /// Reads entry 0 first, so the list must hold at least one candidate.
        /// </summary>
        private int getMinLength(PhraseList phraseList)
        {
            int curMinLength = phraseList.phraseList[0].phrase.Count;
            for (int i = 1; i < phraseList.phraseList.Count; i++)
            {
                if (curMinLength > phraseList.phraseList[i].phrase.Count)
                    curMinLength = phraseList.phraseList[i].phrase.Count;
            }
            return curMinLength;
        }

        private void createPossiblePhraseList(PhraseList phraseList, string firstWord)
        {
            Phrase possiblePhrase = new Phrase();
            possiblePhrase.phrase.Add(firstWord);
            phraseList.phraseList.Add(possiblePhrase);
        }

        /// <summary>
        /// Builds one new candidate per candidate in nextPhraseList: firstWord followed by a copy
        /// of that candidate's words.
        /// </summary>
        private void createPossiblePhraseList(PhraseList phraseList, PhraseList nextPhraseList, string firstWord)
        {
            for (int i = 0; i < nextPhraseList.phraseList.Count; i++)
            {
                Phrase possiblePhrase = new Phrase();
                possiblePhrase.phrase.Add(firstWord);
                for (int j = 0; j < nextPhraseList.phraseList[i].phrase.Count; j++)
                {
                    possiblePhrase.phrase.Add(nextPhraseList.phraseList[i].phrase[j]);
                }
                phraseList.phraseList.Add(possiblePhrase);
            }
        }

        public bool isInLexicon(string word)
        {
            return lexicon.Contains(word);
        }


        public string preprocessSegmentText(string text)
        {
            text = cleanText(text);
            return text;
        }

        /// <summary>
        /// Expects text already passed through cleanText. Space runs become ", " markers. Then
        /// Khmer-range runs and other runs alternate: the first are segmented, the second are
        /// copied between spaces.
        /// </summary>
        public string processSegmentText(string text)
        {
            text = cleanSpace(text);

            StringBuilder sb = new StringBuilder();
            int i = 0;
            string segWord;
            string val;

            // Text before the first Khmer-range character is emitted unsegmented, followed by a
            // space.
            while (i < text.Length && !isValidKhmerChar(text[i]))
            {
                i++;
            }

            int firstKhmerChar = i;

            if (firstKhmerChar != 0)
            {
                sb.Append(text.Substring(0, firstKhmerChar) + " ");
            }

            // Each pass starts at a Khmer-range character, so the segmented run is never empty.
            // The trailing non-Khmer run may be empty, which still appends two spaces.
            while (i < text.Length)
            {
                while (i < text.Length && isValidKhmerChar(text[i]))
                {
                    i++;
                }

                int lastKhmerChar = i - 1;

                segWord = text.Substring(firstKhmerChar, lastKhmerChar - firstKhmerChar + 1);
                sb.Append(segmentPhrase(segWord));

                int firstNonKhmerChar = i;
                while (i < text.Length && !isValidKhmerChar(text[i]))
                {
                    i++;
                }

                firstKhmerChar = i;

                int lastNonKhmerChar = i - 1;
                val = text.Substring(firstNonKhmerChar, lastNonKhmerChar - firstNonKhmerChar + 1);
                sb.Append(" " + val + " ");
            }

            return sb.ToString();

        }

        /// <summary>
        /// Collapses each run of spaces into one ", " marker and drops zero-width spaces. Because
        /// lastCh starts as a space, leading spaces are removed entirely; "a  b" becomes "a, b".
        /// </summary>
        private string cleanSpace(string text)
        {
            StringBuilder re = new StringBuilder();
            char lastCh = ' ';
            foreach (char ch in text)
            {
                if (ch == ' ' && lastCh == ' ' || ch == 8203)//8203 is the zero-width space
                    continue;

                if (ch == ' ')
                    re.Append(", ");
                else
                    re.Append(ch);

                lastCh = ch;
            }
            return re.ToString();
        }

        /// <summary>
        /// First folds " ," into ",". It then drops comma markers not preceded by a digit unless
        /// more than five spaces or dropped commas have built up since the last kept break. Kept
        /// commas, punctuation, newlines and character 6100 reset that count.
        /// </summary>
        public string postprocessSegmentText(string text)
        {
            text = new StringBuilder(text).Replace(" ,", ",").ToString();

            int count = 0;
            StringBuilder sb = new StringBuilder();
            char lastCh = ' ';
            foreach (char ch in text)
            {
                if (ch == ' ')
                {
                    count++;
                    sb.Append(ch);
                    lastCh = ch;
                    continue;
                }

                if (ch == ',' && !char.IsDigit(lastCh))
                {
                    if (count > 5)
                    {
                        count = 0;
                        sb.Append(ch);
                        lastCh = ch;
                        continue;
                    }

                    count++;
                    lastCh = ch;
                    continue;
                }

                if (isPunctuation(ch) || ch == '\n' || ch == 6100)
                {
                    count = 0;
                    sb.Append(ch);
                    lastCh = ch;
                    continue;
                }

                sb.Append(ch);
                lastCh = ch;
            }

            return sb.ToString();
        }

        /// <summary>
        /// The order matters. cleanText runs first, then cleanSpace (inside processSegmentText)
        /// turns spaces into comma markers, which postprocessSegmentText later thins out.
        /// </summary>
        public string segmentText(string text)
        {
            text = preprocessSegmentText(text);
            text = processSegmentText(text);
            text = postprocessSegmentText(text);

            return text;
        }

        /// <summary>
        /// Scans the text as alternating runs. Latin runs start at an ASCII letter and absorb
        /// spaces and punctuation. Punctuation/space runs start at those characters. Everything
        /// else is taken as Khmer text.
        /// </summary>
        public string cleanText(string text)
        {
            StringBuilder sb = new StringBuilder();
            int textLen = text.Length;
            int i = 0;
            while (i < textLen)
            {
                if (isLatinChar(text[i]))
                {
                    string latinText = getLatinText(text, ref i);

                    // A Latin run with more than four spaces, such as "Hello world, this is a
                    // test", is replaced by a single space.
                    if (countChar(latinText, ' ') <= 4)
                    {
                        sb.Append(latinText);
                    }
                    else
                    {
                        sb.Append(" ");
                    }
                }
                else if (isPunctuation(text[i]) || text[i] == ' ')
                {
                    string punctuations = getPunctuations(text, ref i);
                    // Runs of punctuation and spaces longer than five characters are replaced by a
                    // single space.
                    if (punctuations.Length <= 5)
                    {
                        sb.Append(punctuations);
                    }
                    else
                    {
                        sb.Append(" ");
                    }
                }
                else
                {
                    string khmerText = getKhmerText(text, ref i);

                    sb.Append(khmerText);
                }
            }


            return sb.ToString();
        }

        /// <summary>
        /// Collects everything up to the next ASCII letter, space or listed punctuation mark.
        /// Digits and other scripts end up here as well.
        /// </summary>
        private string getKhmerText(string text, ref int i)
        {
            int start = i;
            while (i < text.Length && !isLatinCharOrSpace(text[i]) && !isPunctuation(text[i]))
            {
                i++;
            }

            return text.Substring(start, i - start);
        }

        /// <summary>
        /// Advances i past consecutive punctuation and spaces. i is left on the first character
        /// that is neither.
        /// </summary>
        private string getPunctuations(string text, ref int i)
        {
            int start = i;
            while (i < text.Length && (isPunctuation(text[i]) || text[i] == ' '))
            {
                i++;
            }

            return text.Substring(start, i - start);
        }

        private int countChar(string sent, char p)
        {
            int c = 0;
            foreach (char ch in sent)
            {
                if (ch == p)
                    c++;
            }
            return c;
        }

        /// <summary>
        /// Advances i past letters, spaces and punctuation, so one Latin run can span several words
        /// and symbols.
        /// </summary>
        private string getLatinText(string text, ref int i)
        {
            int start = i;
            while (i < text.Length && (isLatinCharOrSpace(text[i]) || isPunctuation(text[i])))
            {
                i++;
            }

            return text.Substring(start, i - start) ;
        }

        private bool isLatinCharOrSpace(char p)
        {
            return isLatinChar(p) || p == ' ';
        }

        /// <summary>
        /// Membership in a fixed set of ASCII symbols. Hyphens, parentheses and other symbols
        /// outside the set count as neither punctuation nor Latin.
        /// </summary>
        private bool isPunctuation(char p)
        {
            char[] punchars = ",.;:!?[]{}\'\"\\/@#$%^*".ToCharArray();
            for (int i = 0; i < punchars.Length; i++)
            {
                if (p == punchars[i])
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Trims characters from both ends that are neither Khmer-range nor digits. The second scan
        /// stops at i, so text with none of them yields an empty string.
        /// </summary>
        private string removeNonKhmerTextAtBeginAndEnd(string text)
        {
            int len = text.Length;
            int i = 0;
            while (i < len && !isValidKhmerChar(text[i]) && !isDigit(text[i]))
            {
                i++;
            }
            int lastFoundIndex = len - 1;
            while (lastFoundIndex >= i && !isValidKhmerChar(text[lastFoundIndex]) && !isDigit(text[lastFoundIndex]))
            {
                lastFoundIndex--;
            }
            return text.Substring(i, lastFoundIndex - i + 1);
        }

        private bool isDigit(char c)
        {
            return char.IsDigit(c);
        }

        /// <summary>
        /// Characters from 0x1780 through 0x17D2 only. Anything above that range is treated as
        /// non-Khmer and passed through unsegmented.
        /// </summary>
        private bool isValidKhmerChar(char p)
        {
            return p >= 0x1780 && p <= 0x17D2;
        }

        /// <summary>
        /// ASCII A–Z and a–z only, so accented Latin letters are not counted.
        /// </summary>
        private bool isLatinChar(char p)
        {
            return (p >= 65 && p <= 90) || (p >= 97 && p <= 122);
        }

        /// <summary>
        /// Loads a lexicon, segments a UTF-8 input file and writes the result as UTF-8. It then
        /// waits for Enter; being named Main1, it is not an entry point by itself.
        /// </summary>
        static void Main1(string[] args)
        {
            string filename = @"C:\festival\lib\voices\khmer\itc_kh_po_diphone\festvox\itc_kh_lex_v3.out";
            WordSegmentation wordSegmentation = new WordSegmentation(filename);

            string text = File.ReadAllText(@"d:\test\in.txt", Encoding.UTF8);

            string result = wordSegmentation.segmentText(text);

            File.WriteAllText(@"d:\test\out.txt", result, Encoding.UTF8);

            Console.WriteLine("Finish");
            Console.ReadLine();
        }
    }
}
