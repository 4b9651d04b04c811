/*
 * Reads and writes wind records in a binary format with a 28-byte header, an optional block of
 * fixed-size hash entries, and a block of fixed-size items. Save always writes version 3, where
 * each item is 56 bytes of doubles and ints. Load accepts versions 1 to 3 and takes the version
 * from the first identifier byte through GetFileHeader. It checks each block's bounds with
 * CheckBlock before seeking to it, then appends the decoded hashes and items to the container.
 * Version 1 files have no hash block, and versions 1 and 2 store items in a packed 24-byte form.
 */
using System;
using System.Linq;
using System.IO;

namespace SeeYouStructure
{
    public static class WindParser
    {
        public static void Save(this IWindContainer WindContainerRef, Stream stream)
        {
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write(WindFileIdentVer3);
            // 56 matches the record written below: six 8-byte doubles (time, longitude, latitude,
            // wx, wy, altitude) plus two 4-byte ints.
            bw.Write(56); //size of item class

            bw.Write(WindContainerRef.Count);//item count
            // The header is 4 identifier bytes plus six ints, 28 bytes in all, so hashes start at
            // 28 and items follow them. Each hash is counted as 16 bytes; for example, two hashes
            // put the first item at 60.
            bw.Write(28 + 16 * WindContainerRef.HashList.Count);//pos of the first item 
            bw.Write(16); //size of hash

            bw.Write(WindContainerRef.HashList.Count);//hash count
            bw.Write(28);//pos of the first hash 

            foreach (var item in WindContainerRef.HashList)
            {
                bw.Write(item);
            }
            foreach (var itemSI in WindContainerRef)
            {
                // Time is stored as an OLE Automation date double, which Load turns back with
                // DateTime.FromOADate.
                bw.Write(itemSI.t.ToOADate());
                bw.Write(itemSI.Longitude);
                bw.Write(itemSI.Latitude);
                bw.Write(itemSI.wx);
                bw.Write(itemSI.wy);
                bw.Write(itemSI.Altitude);
                bw.Write((int)itemSI.Style);
                bw.Write((int)itemSI.Flags);
            }
            bw.Flush();
            // Closing the writer also closes the underlying stream, so the caller cannot keep
            // using it afterwards.
            bw.Close();
        }


        private static byte[] WindFileIdentVer1 = { 0xee, 0x43, 0x55, 0x57 };
        private static byte[] WindFileIdentVer2 = { 0xef, 0x43, 0x55, 0x57 };
        private static byte[] WindFileIdentVer3 = { 0xfa, 0x43, 0x55, 0x57 };
        /// <summary>
        /// Holds the header fields read for every version. Later versions subclass it, so a test
        /// such as is WindFileHeaderVer2 also matches version 3.
        /// </summary>
        public class WindFileHeaderVer1
        {
            public byte[] Ident;
            public int SizeOfItem;
            public int ItemCount;
            public int ItemFirst;
        }
        public class WindFileHeaderVer2 : WindFileHeaderVer1
        {
            public int SizeOfHash;
            public int HashCount;
            public int HashFirst;
        }
        /// <summary>
        /// Adds no fields; its type alone selects the 56-byte item layout in Load.
        /// </summary>
        public class WindFileHeaderVer3 : WindFileHeaderVer2
        {
        }

        /// <summary>
        /// Nothing is cleared first, so hashes and items are appended to whatever the container
        /// already holds. The stream must be seekable, because blocks are found by absolute offsets
        /// and checked against the stream length.
        /// </summary>
        public static void Load(this IWindContainer WindContainerRef, Stream stream)
        {
            WindFileHeaderVer1 FileHeader;
            BinaryReader br = new BinaryReader(stream);
            Byte[] FileHeaderBuffer = br.ReadBytes(28);
            int ptr = 0;

            FileHeader = GetFileHeader(FileHeaderBuffer); //file version

            // Version 3 headers are also WindFileHeaderVer2 instances, so they take the version 2
            // identifier here.
            FileHeader.Ident = FileHeader is WindFileHeaderVer2 ? WindFileIdentVer2 : WindFileIdentVer1;
            // Skips the 4 identifier bytes already checked by GetFileHeader.
            ptr += 4;
            FileHeader.SizeOfItem = BitConverter.ToInt32(FileHeaderBuffer, ptr);
            ptr += 4;
            FileHeader.ItemCount = BitConverter.ToInt32(FileHeaderBuffer, ptr);
            ptr += 4;
            FileHeader.ItemFirst = BitConverter.ToInt32(FileHeaderBuffer, ptr);
            ptr += 4;

            if (FileHeader is WindFileHeaderVer2)
            {
                WindFileHeaderVer2 FileHeader2 = FileHeader as WindFileHeaderVer2;
                FileHeader2.SizeOfHash = BitConverter.ToInt32(FileHeaderBuffer, ptr);
                ptr += 4;
                FileHeader2.HashCount = BitConverter.ToInt32(FileHeaderBuffer, ptr);
                ptr += 4;
                FileHeader2.HashFirst = BitConverter.ToInt32(FileHeaderBuffer, ptr);
                ptr += 4;

                CheckBlock(br.BaseStream, FileHeader2.HashFirst, FileHeader2.HashCount, FileHeader2.SizeOfHash, 1);
                br.BaseStream.Seek(FileHeader2.HashFirst, SeekOrigin.Begin);
                for (int I = 0; I < FileHeader2.HashCount; I++)
                {
                    FileHeaderBuffer = br.ReadBytes(FileHeader2.SizeOfHash);

                    WindContainerRef.HashList.Add(FileHeaderBuffer);
                }
            }

            // Version 3 items must be at least 56 bytes each; older items must be at least 24, the
            // size of the packed layout decoded below.
            CheckBlock(br.BaseStream, FileHeader.ItemFirst, FileHeader.ItemCount, FileHeader.SizeOfItem, FileHeader is WindFileHeaderVer3 ? 56 : 24);
            br.BaseStream.Seek(FileHeader.ItemFirst, SeekOrigin.Begin);
            for (int I = 0; I < FileHeader.ItemCount; I++)
            {
                IWind item = WindContainerRef.NewWind();
                FileHeaderBuffer = br.ReadBytes(FileHeader.SizeOfItem);
                ptr = 0;

                item.t = DateTime.FromOADate(BitConverter.ToDouble(FileHeaderBuffer, ptr));
                ptr += 8;

                if (FileHeader is WindFileHeaderVer3)
                {
                    item.Longitude = BitConverter.ToDouble(FileHeaderBuffer, ptr);
                    ptr += 8;
                    item.Latitude = BitConverter.ToDouble(FileHeaderBuffer, ptr);
                    ptr += 8;
                    item.wx = BitConverter.ToDouble(FileHeaderBuffer, ptr);
                    ptr += 8;
                    item.wy = BitConverter.ToDouble(FileHeaderBuffer, ptr);
                    ptr += 8;
                    item.Altitude = BitConverter.ToDouble(FileHeaderBuffer, ptr);
                    ptr += 8;

                    item.Style = (WindStyle)BitConverter.ToInt32(FileHeaderBuffer, ptr);
                    ptr += 4;
                    // Only the low byte of the stored int is kept.
                    item.Flags = (Byte)BitConverter.ToInt32(FileHeaderBuffer, ptr);
                    ptr += 4;

                }
                else
                {
                    // Packed layout: an 8-byte time, two floats, then wind components as int16
                    // hundredths (raw 1234 gives 12.34), an int16 altitude at offset 20, and style
                    // and flags as single bytes at offsets 22 and 23.
                    item.Longitude = BitConverter.ToSingle(FileHeaderBuffer, ptr);
                    ptr += 4;
                    item.Latitude = BitConverter.ToSingle(FileHeaderBuffer, ptr);
                    ptr += 4;
                    item.wx = BitConverter.ToInt16(FileHeaderBuffer, ptr) / 100.0d;
                    ptr += 2;
                    item.wy = BitConverter.ToInt16(FileHeaderBuffer, ptr) / 100.0d;
                    ptr += 2;
                    item.Altitude = BitConverter.ToInt16(FileHeaderBuffer, ptr);

                    // ptr was not advanced past the altitude, so +2 and +3 reach the two bytes
                    // after it.
                    item.Style = (WindStyle)FileHeaderBuffer[ptr + 2];
                    item.Flags = FileHeaderBuffer[ptr + 3];
                }
                WindContainerRef.Add(item);
            }
        }

        /// <summary>
        /// Empty blocks pass without checks. Otherwise it rejects negative counts or offsets,
        /// entries smaller than minSize, and blocks that run past the stream end. The product is
        /// taken as a long so large counts cannot overflow; for example, first 28, count 3 and size
        /// 56 need a stream of at least 196 bytes.
        /// </summary>
        private static void CheckBlock(Stream stream, int first, int count, int size, int minSize)
        {
            if (count == 0) return;
            if (count < 0 || size < minSize || first < 0 || (long)count * size > stream.Length - first)
            {
                throw new Exception("Invalid Stream - WindContainer");
            }
        }

        /// <summary>
        /// Only the first byte decides the version. Bytes 1 to 3 are compared against the version 1
        /// identifier, whose trailing bytes all three identifiers share; any mismatch throws.
        /// </summary>
        private static WindFileHeaderVer1 GetFileHeader(Byte[] buffer)
        {
            int ver = 2;

            for (int I = 0; I < 4; I++)
            {
                if (I == 0)
                {
                    if (buffer[I] == WindFileIdentVer1[I])
                    {
                        ver = 1;
                    }
                    else if (buffer[I] == WindFileIdentVer2[I])
                    {
                        ver = 2;
                    }
                    else if (buffer[I] == WindFileIdentVer3[I])
                    {
                        ver = 3;
                    }
                    else
                    {
                        throw new Exception("Invalid Stream - WindContainer");
                    }
                }
                else
                {
                    if (buffer[I] != WindFileIdentVer1[I])
                    {
                        throw new Exception("Invalid Stream - WindContainer");
                    }
                }
            }

            if (ver == 1) return new WindFileHeaderVer1();
            else if (ver == 2) return new WindFileHeaderVer2();
            else return new WindFileHeaderVer3();
        }
    }
}
