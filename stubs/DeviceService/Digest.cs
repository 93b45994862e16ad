// Stand-in for the device service's digest tool, which makes the digests of a verified (VIP)
// download from a flat build, and for the check a device makes of a download against them.
//
// Format. A download is a list of entries, each a UTF-8 text line ending in "\n":
//   1. "configure memory=<memory type, lower case> erase=<true|false> slot=<n>";
//   2. every element of every rawprogram XML (XMLs in the order given, elements in document
//      order): "<element> <attr>=<value> ..." (its attributes in document order), followed, when
//      its filename attribute is not empty, by the bytes of that image (relative to the XML's
//      folder; a missing image is an error);
//   3. every element of every patch XML, in the same form without image bytes;
//   4. "reset" when the download resets the device.
// Digests are chained from the end: D(n) = SHA-256(entry n), D(i) = SHA-256(entry i + D(i+1)), so
// D(1) covers the whole download and a changed image changes its own digest and all before it.
//   ChainedTableOfDigests.bin: D(1) .. D(n), 32 bytes each.
//   DigestsToSign.bin.mbn: "DGST", the entry count (4 bytes, little endian), D(1).
// Verify recomputes both from the same inputs and throws a ServiceException naming the entry that
// differs (the last differing one: the entries after it are unchanged).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Common;

namespace Quts
{
    public static class Digests
    {
        public const string ChainedFileName = "ChainedTableOfDigests.bin";
        public const string SignedFileName = "DigestsToSign.bin.mbn";

        /// <summary>
        /// Writes ChainedTableOfDigests.bin and DigestsToSign.bin.mbn into the output folder.
        /// The memory type is the client's name for it (e.g. MemoryTypeUfs), taken without case.
        /// </summary>
        public static void Create(IEnumerable<string> rawProgramXmls, IEnumerable<string> patchXmls, string memoryType, bool erase, bool reset, int slot, string outFolder)
        {
            List<string> names;
            List<byte[]> table = Chain(rawProgramXmls, patchXmls, memoryType, erase, reset, slot, out names);
            Directory.CreateDirectory(outFolder);
            File.WriteAllBytes(Path.Combine(outFolder, ChainedFileName), table.SelectMany(d => d).ToArray());
            File.WriteAllBytes(Path.Combine(outFolder, SignedFileName), Signed(table));
        }

        /// <summary>
        /// Checks a download (the same inputs as Create) against its two digest files.
        /// </summary>
        public static void Verify(IEnumerable<string> rawProgramXmls, IEnumerable<string> patchXmls, string memoryType, bool erase, bool reset, int slot, string chainedPath, string signedPath)
        {
            List<string> names;
            List<byte[]> table = Chain(rawProgramXmls, patchXmls, memoryType, erase, reset, slot, out names);
            byte[] chained = File.ReadAllBytes(chainedPath);
            if (chained.Length != table.Count * 32)
                throw new ServiceException(ErrorCodes.FAILED, string.Format("Chained digests - {0} hold {1} entries, the download has {2}", chainedPath, chained.Length / 32, table.Count));
            for (int i = table.Count - 1; i >= 0; i--)
            {
                if (!table[i].SequenceEqual(chained.Skip(i * 32).Take(32)))
                    throw new ServiceException(ErrorCodes.FAILED, "Digest mismatch at entry " + (i + 1) + " - " + names[i]);
            }
            if (!Signed(table).SequenceEqual(File.ReadAllBytes(signedPath)))
                throw new ServiceException(ErrorCodes.FAILED, "Signed digests - " + signedPath + " do not match the chained digests");
        }

        private static byte[] Signed(List<byte[]> table)
        {
            return Encoding.ASCII.GetBytes("DGST").Concat(BitConverter.GetBytes(table.Count)).Concat(table.Count > 0 ? table[0] : new byte[0]).ToArray();
        }

        private static List<byte[]> Chain(IEnumerable<string> rawProgramXmls, IEnumerable<string> patchXmls, string memoryType, bool erase, bool reset, int slot, out List<string> names)
        {
            List<string> raws = (rawProgramXmls ?? Enumerable.Empty<string>()).ToList();
            if (raws.Count == 0)
                throw new ServiceException(ErrorCodes.FAILED, "No rawprogram XML given for the digests");
            names = new List<string>();
            List<byte[]> entries = new List<byte[]>();
            Add(names, entries, string.Format("configure memory={0} erase={1} slot={2}", (memoryType ?? string.Empty).ToLowerInvariant(), erase.ToString().ToLowerInvariant(), slot), null);
            foreach (string xml in raws)
                foreach (XElement element in XDocument.Load(xml).Root.Elements())
                    Add(names, entries, Describe(element), Image(xml, (string)element.Attribute("filename")));
            foreach (string xml in patchXmls ?? Enumerable.Empty<string>())
                foreach (XElement element in XDocument.Load(xml).Root.Elements())
                    Add(names, entries, Describe(element), null);
            if (reset)
                Add(names, entries, "reset", null);

            List<byte[]> table = new List<byte[]>(new byte[entries.Count][]);
            using (SHA256 sha = SHA256.Create())
            {
                byte[] next = new byte[0];
                for (int i = entries.Count - 1; i >= 0; i--)
                {
                    table[i] = next = sha.ComputeHash(entries[i].Concat(next).ToArray());
                }
            }
            return table;
        }

        private static void Add(List<string> names, List<byte[]> entries, string text, byte[] image)
        {
            names.Add(text);
            entries.Add(Encoding.UTF8.GetBytes(text + "\n").Concat(image ?? new byte[0]).ToArray());
        }

        private static string Describe(XElement element)
        {
            return element.Name.LocalName + string.Concat(element.Attributes().Select(a => " " + a.Name.LocalName + "=" + a.Value));
        }

        private static byte[] Image(string xml, string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return null;
            string path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(xml)), fileName);
            if (!File.Exists(path))
                throw new ServiceException(ErrorCodes.FAILED, "Image - " + path + " named in " + xml + " not found");
            return File.ReadAllBytes(path);
        }
    }
}
