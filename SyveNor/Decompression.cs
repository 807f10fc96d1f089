/*
 * Decompresses a byte container that must start with the byte 0x01. After that byte it reads
 * chunks, each with a 2-byte little-endian header holding a size and a compressed flag. Compressed
 * chunks are read as groups: one flag byte, then up to eight tokens. Each token is either a
 * literal byte or a 2-byte copy token that repeats bytes already written to the shared output
 * list. All cursor fields are instance state that the helpers advance, so they only work as called
 * from Decompress.
 */
using System;
using System.Collections;

namespace SyveNor
{
    public class Decompression
    {
        /// <summary>
        /// Output gathers here as boxed bytes. ByteCopy reads back from this list, so copy tokens
        /// point into earlier output, not into the input.
        /// </summary>
        ArrayList DecompressedBuffer = new ArrayList();

        /// <summary>
        /// These cursors are shared by every helper. CompressedCurrent indexes the input and
        /// DecompressedCurrent counts output bytes. The two chunk starts anchor the current chunk,
        /// and CompressedRecordEnd (StreamSize) bounds all reading.
        /// </summary>
        int CompressedRecordEnd, CompressedCurrent, CompressedChunkStart, DecompressedCurrent, DecompressedChunkStart;
        public byte[] Decompress(byte[] CompressedContainer, int StreamSize)
        {
            CompressedRecordEnd = StreamSize;
            // Each call starts afresh, so that one instance can decompress several streams.
            CompressedCurrent = DecompressedCurrent = 0;
            DecompressedBuffer.Clear();

            // Any other first byte gives null, so callers must check for it. An empty array throws
            // IndexOutOfRangeException here.
            if (CompressedContainer[CompressedCurrent] == 0x01)
            {
                CompressedCurrent++;
                while (CompressedCurrent < CompressedRecordEnd)
                {
                    // Each chunk begins where the previous chunk left CompressedCurrent.
                    CompressedChunkStart = CompressedCurrent;
                    DecompressingCompressedChunk(CompressedContainer);
                }

                return (byte[])DecompressedBuffer.ToArray(typeof(byte));
            }
            else
            {
                // Error 
                return null;
            }
        }

        private void DecompressingCompressedChunk(byte[] CompressedContainer)
        {
            // The header is read little-endian. For example, 0xB012 gives a size of 0x012 + 3 = 21
            // and a flag of 1.
            ushort compressedChunkHeader = (ushort)(CompressedContainer[CompressedCurrent + 1] * 256 + CompressedContainer[CompressedCurrent]);
            int compressedChunkSize = ExtractCompressedChunkSize(compressedChunkHeader);
            int compressedChunkFlag = ExtractCompressedChunkFlag(compressedChunkHeader);
            DecompressedChunkStart = DecompressedCurrent;
            // The size includes the 2 header bytes, because tokens run from the chunk start + 2 up
            // to the chunk start + size. StreamSize caps the last chunk.
            int compressedEnd = Math.Min(CompressedRecordEnd, CompressedChunkStart + compressedChunkSize);
            CompressedCurrent = CompressedChunkStart + 2;
            if (compressedChunkFlag == 1)
            {
                while (CompressedCurrent < compressedEnd)
                {
                    DecompressingTokenSequence(compressedEnd, CompressedContainer);
                }
            }
            else
            {
                // Uncompressed chunk
                DecompressingRawChunk(CompressedContainer);
            }
        }

        private int ExtractCompressedChunkSize(ushort Header)
        {
            return (Header & 4095) + 3;
        }

        private int ExtractCompressedChunkFlag(ushort Header)
        {
            return (Header & 32768) >> 15;
        }

        private void DecompressingRawChunk(byte[] CompressedContainer)
        {
            // Copies up to 4096 bytes, stopping at the record end, but both cursors still move
            // forward by a full 4096.
            for (int i = CompressedCurrent; i < Math.Min(CompressedCurrent + 4096, CompressedRecordEnd); i++)
            {
                DecompressedBuffer.Add(CompressedContainer[i]);
            }

            DecompressedCurrent += 4096;
            CompressedCurrent += 4096;
        }

        private void DecompressingTokenSequence(int CompressedEnd, byte[] CompressedContainer)
        {
            byte flagByte = CompressedContainer[CompressedCurrent];
            CompressedCurrent++;

            if (CompressedCurrent < CompressedEnd)
            {
                // Bit 0 governs the first token after the flag byte. The inner check stops partway
                // through a group when the chunk ends.
                for (int index = 0; index < 8; index++)
                {
                    if (CompressedCurrent < CompressedEnd)
                    {
                        DecompressingToken(CompressedContainer, index, flagByte);
                    }
                }
            }
        }

        private void DecompressingToken(byte[] CompressedContainer, int Index, byte FlagByte)
        {
            int flagBit = FlagByte >> Index & 1;
            if (flagBit == 0)
            {
                DecompressedBuffer.Add(CompressedContainer[CompressedCurrent]);
                DecompressedCurrent++;
                CompressedCurrent++;
            }
            else
            {
                ushort copyToken = (ushort)(CompressedContainer[CompressedCurrent] + 256 * CompressedContainer[CompressedCurrent + 1]);
                UnpackCopyToken(copyToken, out ushort Offset, out ushort Length);
                // The offset counts back from the current output length. For example, offset 2 at
                // output length 10 starts copying at index 8.
                int copySource = DecompressedCurrent - Offset;
                ByteCopy(CompressedContainer, copySource, DecompressedCurrent, Length);
                DecompressedCurrent += Length;
                CompressedCurrent += 2;
            }
        }

        private void ByteCopy(byte[] CompressedContainer, int CopySource, int DestinationSource, int ByteCount)
        {
            int sourceIndex = CopySource;
            for (int i = 1; i <= ByteCount; i++)
            {
                // Bytes are copied one at a time, so a copy may overlap itself. Offset 1 with
                // length 5 repeats the last byte five times, because each added byte can be read
                // on the next step.
                DecompressedBuffer.Add(DecompressedBuffer[sourceIndex]);
                sourceIndex += 1;
            }
        }

        private int ExtractFlagBit(int Index, byte FlagByte)
        {
            return FlagByte >> Index & 1;
        }
        private void UnpackCopyToken(ushort Token, out ushort Offset, out ushort Length)
        {
            CopyTokenHelp(out ushort lengthMask, out ushort offsetMask, out ushort bitCount, out ushort max);
            // The low bits give the length minus 3 and the high bits give the offset minus 1. For
            // example, token 0x0203 with BitCount 7 gives length (0x003) + 3 = 6 and offset
            // (0x0200 >> 9) + 1 = 2.
            Length = (ushort)((Token & lengthMask) + 3);
            Offset = (ushort)(((Token & offsetMask) >> (16 - bitCount)) + 1);
        }

        private void CopyTokenHelp(out ushort LengthMask, out ushort OffsetMask, out ushort BitCount, out ushort MaximumLength)
        {
            // The split depends on how much of this chunk has been output so far. With 100 bytes,
            // log2 is 6.64, which rounds up to 7, so LengthMask is 0x01FF and OffsetMask is
            // 0xFE00.
            int difference = DecompressedCurrent - DecompressedChunkStart;
            // Differences from 1 to 16 all give 4 bits, and 17 gives 5. More output in the chunk
            // leaves more bits for the offset.
            int logDifference = Math.Max((int)Math.Ceiling(Math.Log(difference, 2)), 4);
            BitCount = (ushort)logDifference;
            LengthMask = (ushort)(0xFFFF >> BitCount);
            OffsetMask = (ushort)~LengthMask;
            MaximumLength = (ushort)((0xFFFF >> BitCount) + 3);
        }
    }
}
