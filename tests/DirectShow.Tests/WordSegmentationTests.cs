using System.IO;
using System.Text;
using Xunit;

namespace DirectShow.Tests
{
    public class WordSegmentationTests
    {
        // writes a small lexicon in Festival's form, after a first line with no quote, and loads it
        private static WordSegmentation load(params string[] words)
        {
            // The first test checks that this quoteless line yields no word.
            StringBuilder sb = new StringBuilder("MNCL\n");
            foreach (string word in words)
                sb.Append("(\"" + word + "\" nil (((a) 0)))\n");

            string filename = Path.GetTempFileName();
            File.WriteAllText(filename, sb.ToString(), Encoding.UTF8);
            try
            {
                // The file is deleted once the constructor returns or throws, so the constructor
                // must read the whole lexicon first.
                return new WordSegmentation(filename);
            }
            finally
            {
                File.Delete(filename);
            }
        }

        [Fact]
        public void lexiconSkipsLineWithNoQuoteAndFindsItsWords()
        {
            WordSegmentation wordSegmentation = load("ខ្ញុំ", "រៀន");

            Assert.True(wordSegmentation.isInLexicon("ខ្ញុំ"));
            Assert.True(wordSegmentation.isInLexicon("រៀន"));
            Assert.False(wordSegmentation.isInLexicon("ភាសា"));
            Assert.False(wordSegmentation.isInLexicon("MNCL"));
        }

        [Fact]
        public void segmentPhraseGivesFewestLexiconWords()
        {
            // ភា and សា are also listed, so getting ភាសា as one token shows that fewer words win
            // over shorter matches.
            WordSegmentation wordSegmentation = load("ខ្ញុំ", "រៀន", "ភា", "សា", "ភាសា", "ខ្មែរ");

            Assert.Equal("ខ្ញុំ រៀន ភាសា ខ្មែរ", wordSegmentation.segmentPhrase("ខ្ញុំរៀនភាសាខ្មែរ"));
        }

        [Theory]
        [InlineData("ខ្ញុំកខគ", "ខ្ញុំ កខគ")] // a run of characters in no word is one token
        [InlineData("ខ្ញុំសាលា", "ខ្ញុំ សាលា")] // a dependent vowel joins the word before it
        [InlineData("ខ្ញុំក់", "ខ្ញុំក់")] // a two-character token ending in U+17CB joins the word before it
        [InlineData("ខ្ញុំក៍", "ខ្ញុំក៍")] // and one ending in U+17CD
        [InlineData("ធម៌សាល", "ធម៌សាល")] // a run ending in ROBAT takes the next word
        [InlineData("ធម៌សាលា", "ធម៌សាលា")] // and a vowel after it joins that token
        [InlineData("ធម័សាលា", "ធម័សាលា")] // the same after SAMYOK SANNYA
        public void segmentPhraseJoinsLoneCharactersAndSigns(string phrase, string expected)
        {
            WordSegmentation wordSegmentation = load("ខ្ញុំ", "សាល");

            Assert.Equal(expected, wordSegmentation.segmentPhrase(phrase));
        }

        [Fact]
        public void segmentTextSegmentsKhmerRunsOfMixedText()
        {
            WordSegmentation wordSegmentation = load("ខ្ញុំ", "រៀន", "ភាសា", "ខ្មែរ");

            // Every token, ។ included, is followed by one space, so the input's own space after
            // English gives two.
            Assert.Equal("ខ្ញុំ រៀន English  ភាសា ខ្មែរ ។ ", wordSegmentation.segmentText("ខ្ញុំរៀន English ភាសាខ្មែរ។"));
        }

        [Fact]
        public void cleanTextDropsLongLatinPassagesAndPunctuationRuns()
        {
            WordSegmentation wordSegmentation = load("ខ្ញុំ");

            // Four lone Latin letters are kept but five are removed. Five ! are kept but six
            // become one space.
            Assert.Equal("ក a b c d ខ", wordSegmentation.cleanText("ក a b c d ខ"));
            Assert.Equal("ក  ខ", wordSegmentation.cleanText("ក a b c d e ខ"));
            Assert.Equal("ក!!!!!ខ", wordSegmentation.cleanText("ក!!!!!ខ"));
            Assert.Equal("ក ខ", wordSegmentation.cleanText("ក!!!!!!ខ"));
        }

        [Fact]
        public void segmentTextKeepsCommasOnlyAfterMoreThanFiveWordsOrADigit()
        {
            WordSegmentation wordSegmentation = load("ខ្ញុំ", "រៀន", "ភាសា", "ខ្មែរ");

            // Four words before the space give no comma, but eight do. A comma after a digit is
            // kept.
            Assert.DoesNotContain(",", wordSegmentation.segmentText("ខ្ញុំរៀន ភាសាខ្មែរ"));
            Assert.Contains("ខ្មែរ,", wordSegmentation.segmentText("ខ្ញុំរៀនភាសាខ្មែរខ្ញុំរៀនភាសាខ្មែរ ខ្ញុំ"));
            Assert.Contains("1,000", wordSegmentation.segmentText("ខ្ញុំ 1,000 ខ្មែរ"));
            // The zero-width space U+200B does not appear in the output.
            Assert.Equal("ខ្ញុំ រៀន  ", wordSegmentation.segmentText("ខ្ញុំ\u200Bរៀន"));
            Assert.Equal("", wordSegmentation.segmentText(""));
        }
    }
}
