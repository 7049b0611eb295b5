/*
 * Builds test archives in a MemoryStream, one block or file entry at a time, through chained
 * calls. ToArray then closes the last set and returns the bytes. Every block is exactly 1024
 * bytes: a 52-byte header, its fields, strings at offset 256, and from offset 512 an SPAD stream
 * that fills the rest. File entries follow a DIRB block directly. The afterFile flag records that
 * entries have been written, so the next block first pads to a 1024-byte boundary.
 */
using System;
using System.IO;
using System.Text;

namespace BKFRecovery.Tests
{
    /// <summary>
    /// Writes small archives shaped like NTBackup's: TAPE, SSET, VOLB and DIRB blocks (OS id 14, version 1)
    /// on 1024-byte boundaries, each padded by an SPAD stream, and the product's ETED file entries.
    /// </summary>
    internal class SampleArchive
    {
        /// <summary>
        /// Offsets are measured from the start of each block: fields are followed by strings at
        /// 256, and the stream area starts at 512.
        /// </summary>
        private const int BlockSize = 1024, StringsAt = 256, StreamsAt = 512;
        private readonly MemoryStream data = new MemoryStream();
        private readonly BinaryWriter w;
        private bool afterFile;

        public SampleArchive(string mediaName = "Media created 12/10/2026 at 14:09")
        {
            w = new BinaryWriter(data);
            Block("TAPE", (f, addr) => { f.Write(new byte[16]); addr(mediaName); f.Write(new byte[16]); f.Write(new byte[] { 0x1F, 0xAB, 0x14, 0xE2, 0x5E }); });
        }

        public SampleArchive Set(ushort number, string name)
        {
            return Block("SSET", (f, addr) => { f.Write(new byte[10]); f.Write(number); addr(name); f.Write(new byte[8]); addr("tester"); });
        }

        public SampleArchive Volume(string device)
        {
            return Block("VOLB", (f, addr) => { f.Write(0u); addr(device); });
        }

        public SampleArchive Folder(string path)
        {
            return Block("DIRB", (f, addr) => { f.Write(0u); f.Write(new byte[24]); addr(path + "\0"); });
        }

        public SampleArchive File(string name, byte[] content)
        {
            // After an earlier entry, writes at least 2 zero bytes, aligning the next entry to 4.
            // From position 1000 this is 2 + (4 − 1002 % 4) % 4 = 4 bytes, so the entry starts at
            // 1004.
            if (afterFile)
                w.Write(new byte[2 + (4 - (data.Position + 2) % 4) % 4]);
            byte[] nameBytes = Encoding.Unicode.GetBytes(name);
            w.Write(Encoding.ASCII.GetBytes("ETED"));
            w.Write(0u);
            w.Write((ulong)content.Length);
            w.Write(0u);
            w.Write((ushort)0);
            // The length byte counts the UTF-16 name plus its 2-byte terminator, so "a.txt" gives
            // 12.
            w.Write((byte)(nameBytes.Length + 2));
            w.Write((ushort)0);
            w.Write((byte)0);
            w.Write(nameBytes);
            w.Write((ushort)0);
            w.Write(content);
            afterFile = true;
            return this;
        }

        public SampleArchive Junk(int count)
        {
            // EndFiles first pads the last entry's block, so the junk starts on a 1024-byte
            // boundary.
            EndFiles();
            for (int i = 0; i < count; i++)
                w.Write((byte)(i % 2 == 0 ? 0xA5 : 'J'));
            // The junk ends in 2 zero bytes. No EndFiles padding follows, so the next block starts
            // at the unaligned position.
            w.Write((ushort)0);
            return this;
        }

        public byte[] ToArray()
        {
            // Each call appends another ESET and another 4608 zero bytes. Save calls ToArray as
            // well, so calling both adds a second end block.
            Block("ESET", (f, addr) => f.Write(new byte[34]));
            w.Write(new byte[4096 + 512]);
            return data.ToArray();
        }

        public string Save(string path)
        {
            System.IO.File.WriteAllBytes(path, ToArray());
            return path;
        }

        private void EndFiles()
        {
            if (!afterFile)
                return;
            afterFile = false;
            // The SPAD header is 22 bytes, so a body of left − 22 ends on a boundary. At position
            // 1500, left is 548 and the body is 526, ending at 2048. When fewer than 22 bytes
            // remain, a whole block is added.
            long left = BlockSize - data.Position % BlockSize;
            if (left < 22)
                left += BlockSize;
            Spad(left - 22);
        }

        private SampleArchive Block(string type, Action<BinaryWriter, Action<string>> fields)
        {
            EndFiles();
            long start = data.Position;
            var strings = new MemoryStream();
            var f = new BinaryWriter(new MemoryStream());
            // Each string adds its UTF-16 byte length and its offset to the fields and appends its
            // bytes to the strings area. For an SSET named "Full", the name is 8 bytes at offset
            // 256, and "tester" follows at 264.
            fields(f, s =>
            {
                byte[] bytes = Encoding.Unicode.GetBytes(s);
                f.Write((ushort)bytes.Length);
                f.Write((ushort)(StringsAt + strings.Length));
                strings.Write(bytes, 0, bytes.Length);
            });
            w.Write(Encoding.ASCII.GetBytes(type));
            w.Write(0u);
            w.Write((ushort)StreamsAt);
            w.Write((byte)14);
            w.Write((byte)1);
            w.Write(new byte[32]);
            w.Write((ushort)2);
            w.Write((ushort)(StreamsAt - 4));
            w.Write((byte)2);
            w.Write(new byte[3]);
            w.Write(((MemoryStream)f.BaseStream).ToArray());
            // The fields, after the 52-byte header, must end before offset 256, and the strings
            // before offset 512, or these pad lengths would be negative.
            w.Write(new byte[start + StringsAt - data.Position]);
            w.Write(strings.ToArray());
            w.Write(new byte[start + StreamsAt - data.Position]);
            // 512 + 22 + 490 = 1024, so each block ends exactly 1024 bytes after its start,
            // wherever it started.
            Spad(BlockSize - StreamsAt - 22);
            return this;
        }

        private void Spad(long length)
        {
            w.Write(Encoding.ASCII.GetBytes("SPAD"));
            w.Write(0u);
            w.Write((ulong)length);
            w.Write(new byte[6]);
            w.Write(new byte[length]);
        }
    }
}
