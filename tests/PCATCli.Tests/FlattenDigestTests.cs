/*
 * Builds SoftwareDownload with the positional argument lists PCATCli.Main uses for -Flatten and
 * -Digest, then checks what FlattenBuild and DigestBuild return and write. Flatten copies a meta
 * build's programmer and images for the memory type and flavor into an output folder, or into a
 * per-build folder under the local flat-builds location when no output is given. Digest writes two
 * digest files from a flat build; a later test shows they change when an image does and no longer
 * verify against it. Refusal tests pin exact messages and leave the output folder empty.
 */
using System;
using System.IO;
using System.Linq;
using Talvavan.CommonUtils;
using Xunit;

namespace Talvavan.PCATCli.Tests
{
    /// <summary>
    /// -Flatten and -Digest behind the licence check: SoftwareDownload made with the values that
    /// PCATCli.Main passes (null: option not given).
    /// </summary>
    [Collection("InProcess")]
    public class FlattenDigestTests
    {
        /// <summary>
        /// Null memoryType, deviceProg and outDir become empty strings, as an absent option does;
        /// flavor goes in as is, so null triggers the "Flavor = None" refusal.
        /// </summary>
        private static string Flatten(bool expected, string build, string memoryType, string deviceProg, string flavor, string outDir)
        {
            var flatten = new SoftwareDownload(build, memoryType ?? string.Empty, deviceProg ?? string.Empty, flavor, string.Empty, string.Empty, false, false, false, 0, string.Empty, string.Empty,
                false, string.Empty, string.Empty, false, string.Empty, string.Empty, outDir ?? string.Empty, true);
            string response = string.Empty;
            // The response is the assertion message, so a failed run shows why FlattenBuild
            // returned what it did.
            Assert.True(expected == flatten.FlattenBuild(ref response), response);
            return response;
        }

        /// <summary>
        /// -Digest -BUILD build -MEMORYTYPE UFS [-OUT outDir], with the defaults RESET, ERASE true and SLOT 0.
        /// </summary>
        private static string Digest(bool expected, string build, string outDir)
        {
            new Devices();
            var digest = new SoftwareDownload(build, "UFS", string.Empty, string.Empty, string.Empty, string.Empty, false, true, true, 0, string.Empty, string.Empty,
                false, string.Empty, string.Empty, false, string.Empty, string.Empty, outDir ?? string.Empty, false, 0);
            string response = string.Empty;
            Assert.True(expected == digest.DigestBuild(ref response), response);
            return response;
        }

        private static string[] Names(string folder)
        {
            // Sorted ordinally so that comparisons against fixed arrays do not depend on
            // enumeration order or culture.
            return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void FlattenCopiesTheStorageTypeAndFlavor()
        {
            string outDir = TestDevices.NewFolder();
            // UFS with flavor asic selects prog_firehose_ufs.elf and the ufs asic images;
            // system.img's text shows which variant was copied.
            Assert.Equal("FlatBuild created successfully at " + outDir, Flatten(true, TestBuilds.MetaBuild(), "UFS", null, "asic", outDir));
            Assert.Equal(new[] { "boot.img", "patch0.xml", "prog_firehose_ufs.elf", "rawprogram0.xml", "system.img" }, Names(outDir));
            Assert.Equal("ufs asic system", File.ReadAllText(Path.Combine(outDir, "system.img")));
        }

        [Fact]
        public void FlattenWithoutOutUsesTheDefaultFolderAndTheGivenProgrammer()
        {
            // A unique build id keeps this run's default folder apart from any other under the
            // shared local flat-builds location.
            string id = "META.TEST-" + Guid.NewGuid().ToString("N");
            // The default location differs on Linux, so the folder the test removes afterwards is
            // computed the same way.
            string metaFolder = Path.Combine(Utils.IsLinuxOS ? Constants.localFlatBuildsFolderLinux : Constants.localFlatBuildsFolder, id);
            string programmer = Path.Combine(TestDevices.NewFolder(), "prog_firehose_given.elf");
            File.WriteAllText(programmer, "given");
            try
            {
                // With no output given, the flat build goes to a MemoryTypeEmmc folder inside the
                // build's default folder.
                string flat = Path.Combine(metaFolder, "MemoryTypeEmmc");
                Assert.Equal("FlatBuild created successfully at " + flat, Flatten(true, TestBuilds.MetaBuild(id), "EMMC", programmer, "core_asic", null));
                // The given programmer is copied under its own name in place of the build's.
                Assert.Equal(new[] { "boot.img", "patch0.xml", "prog_firehose_given.elf", "rawprogram0.xml", "system.img" }, Names(flat));
                Assert.Equal("emmc core_asic system", File.ReadAllText(Path.Combine(flat, "system.img")));
            }
            finally
            {
                // The default folder lies outside the test's temporary folders, so it is removed
                // whether the asserts pass or not.
                if (Directory.Exists(metaFolder)) Directory.Delete(metaFolder, true);
            }
        }

        [Fact]
        public void FlattenRefusals()
        {
            string contents = TestBuilds.MetaBuild();
            string folder = Path.GetDirectoryName(contents);
            string outDir = TestDevices.NewFolder();
            // Passing the build folder rather than its contents file is refused as a path that
            // does not exist.
            Assert.Equal("BuildDownload Path/File - " + folder + " not exists", Flatten(false, folder, "UFS", null, "asic", outDir));
            Assert.Equal("Flavor = None, it required for METABUILD. Please check Product Flavor from contents.xml", Flatten(false, contents, "UFS", null, null, outDir));
            // An unknown flavor is refused with the memory types and flavors the meta build does
            // support.
            Assert.Equal("Unable to locate device programmer using Memory Type - memorytypeufs & Flavor - lab from MetaBuild. MetaBuild supported Memory Types - ufs,emmc &  Flavors - asic,core_asic.",
                Flatten(false, contents, "UFS", null, "lab", outDir));
            Assert.Empty(Directory.GetFiles(outDir));
        }

        [Fact]
        public void DigestFollowsTheImagesOfTheFlatBuild()
        {
            TestDevices.UseInProcess();
            string flat = TestBuilds.FlatBuild();
            string outDir = Path.Combine(TestDevices.NewFolder(), "out");
            // An explicit output folder receives exactly the chained and signed digest files.
            Assert.Equal("Successfully created digest build for Vip Download - " + outDir, Digest(true, flat, outDir));
            Assert.Equal(new[] { Quts.Digests.ChainedFileName, Quts.Digests.SignedFileName }, Names(outDir));

            // After system.img changes, a digest run with an empty output writes into the flat
            // build folder itself.
            File.WriteAllText(Path.Combine(flat, "system.img"), "ufs asic system, changed");
            Assert.Equal("Successfully created digest build for Vip Download - " + flat, Digest(true, flat, string.Empty));
            // Every file from the second run must differ from the first, since one image changed.
            foreach (string name in Names(outDir))
                Assert.NotEqual(File.ReadAllBytes(Path.Combine(outDir, name)), File.ReadAllBytes(Path.Combine(flat, name)));
            // Verifying the changed images against the first run's digests throws and names the
            // image that no longer matches.
            var mismatch = Assert.Throws<Quts.ServiceException>(() => Quts.Digests.Verify(Directory.GetFiles(flat, "rawprogram*.xml"), Directory.GetFiles(flat, "patch*.xml"),
                "MemoryTypeUfs", true, true, 0, Path.Combine(outDir, Quts.Digests.ChainedFileName), Path.Combine(outDir, Quts.Digests.SignedFileName)));
            Assert.Contains("filename=system.img", mismatch.Message);
        }

        [Fact]
        public void DigestRefusals()
        {
            TestDevices.UseInProcess();
            string contents = TestBuilds.MetaBuild();
            // The contents file of a meta build is refused because Digest expects a directory.
            Assert.Equal("BuildDownload Path/Directory - " + contents + " not exists", Digest(false, contents, null));
            // The meta build's directory exists but is refused because it is not a flat build.
            Assert.Equal("Invalid build type - MetaBuild for flatbuild - " + contents, Digest(false, Path.GetDirectoryName(contents), null));

            string flat = TestBuilds.FlatBuild();
            File.Delete(Path.Combine(flat, "prog_firehose_ufs.elf"));
            // With the UFS programmer gone, the refusal names prog_firehose_ddr.elf instead.
            Assert.Equal("Device programmer file - " + Path.Combine(flat, "prog_firehose_ddr.elf") + " not exist", Digest(false, flat, null));
            // A lite programmer satisfies the programmer check, so the failure moves on to the
            // boot.img image that rawprogram0.xml names.
            File.WriteAllText(Path.Combine(flat, "prog_firehose_lite.mbn"), "programmer");
            File.Delete(Path.Combine(flat, "boot.img"));
            Assert.Equal("Failed to create digest build. Status - 1, Response - Image - " + Path.Combine(flat, "boot.img") + " named in " + Path.Combine(flat, "rawprogram0.xml") + " not found",
                Digest(false, flat, null));
        }
    }
}
