/*
 * Checks the binary-file PLC equip against a data file rewritten at the start of each test.
 * WriteData stores three blocks of ten numbered words, and each test drives Default equips through
 * Write, Read and Close, then compares the words read back.
 */
using System.IO;
using Xunit;
using Zenrolor.Basic;

namespace Zenrolor.Equip.FictitiousPlc.Tests
{
    public class BinaryFilePlcTests
    {
        private static string WriteData(int firstWord)
        {
            string path = BinaryFileHelper.Instance.FilePath;
            int[][] data = new int[3][];
            for (int block = 0; block < data.Length; block++)
            {
                data[block] = new int[10];
                for (int i = 0; i < data[block].Length; i++)
                {
                    // Block 1 word 5 thus holds 105 for firstWord 0, and 1105 for firstWord 1000.
                    data[block][i] = firstWord + 100 * block + i;
                }
            }
            SerializeHandler.Serialize(data, path);
            return path;
        }

        [Fact]
        public void WrittenWordsAreKeptInTheFileAndReadBack()
        {
            WriteData(0);
            BinaryFilePlc.Default.Equip writer = new BinaryFilePlc.Default.Equip();
            Assert.True(writer.Open());
            Assert.True(writer.Write(1, 2, new object[] { 7, 8, 9 }));
            writer.Close();

            // A fresh equip that was never opened must see the three words, so Write has to reach
            // the file.
            BinaryFilePlc.Default.Equip reader = new BinaryFilePlc.Default.Equip();
            object[] buff;
            Assert.True(reader.Read("1", 0, 10, out buff));
            Assert.Equal(new object[] { 100, 101, 7, 8, 9, 105, 106, 107, 108, 109 }, buff);
            reader.Close();
        }

        [Fact]
        public void WordsOutsideTheBlocksAreRefused()
        {
            WriteData(0);
            BinaryFilePlc.Default.Equip equip = new BinaryFilePlc.Default.Equip();
            object[] buff;
            // Words 8 to 10 run past the ten-word block, block 3 lies beyond blocks 0 to 2, and
            // two words written at 9 would end at word 10.
            Assert.False(equip.Read("1", 8, 3, out buff));
            Assert.False(equip.Read("3", 0, 1, out buff));
            Assert.False(equip.Write(1, 9, new object[] { 1, 2 }));
            equip.Close();
        }

        [Fact]
        public void ReadReloadsTheFileAfterAnotherWriter()
        {
            WriteData(0);
            BinaryFilePlc.Default.Equip equip = new BinaryFilePlc.Default.Equip();
            object[] buff;
            Assert.True(equip.Read("2", 0, 1, out buff));
            Assert.Equal(new object[] { 200 }, buff);

            string path = WriteData(1000);
            // Moves the last-write time forward, so the rewritten file counts as newer even if
            // both writes fall in the same clock tick.
            File.SetLastWriteTime(path, File.GetLastWriteTime(path).AddSeconds(1));
            Assert.True(equip.Read("2", 0, 1, out buff));
            Assert.Equal(new object[] { 1200 }, buff);
            equip.Close();
        }
    }
}
