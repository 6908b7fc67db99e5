/*
 * Tests MeCoder's file and string round trips in a temporary folder: each test writes its input
 * with WriteFile, encodes or decodes it, then checks the returned paths and contents, and that the
 * string wrappers and failed decodes leave no .enc or .dec file behind.
 */
using System;
using System.IO;
using Xunit;

namespace EvlaNo.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own folder, and Dispose
    /// removes it afterwards.
    /// </summary>
    public class MeCoderTests : IDisposable
    {
        /// <summary>
        /// Uses \n endings and a blank line between sections; the whole decoded text is compared,
        /// so every character must survive the round trip.
        /// </summary>
        private const string ServiceList = "[MustInstall]\nViveStreaming=1\n\n[Option]\nViveDesk=1\nViveUltimateTracker=1\n";
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so concurrent runs never share a
        /// folder.
        /// </summary>
        private readonly string m_strFolder = Path.Combine(Path.GetTempPath(), "EvlaNo.Tests." + Guid.NewGuid().ToString("N"));

        public MeCoderTests()
        {
            Directory.CreateDirectory(m_strFolder);
        }

        public void Dispose()
        {
            // Recursive, because tests leave .enc, .dec and .dat files inside.
            Directory.Delete(m_strFolder, true);
        }

        private string WriteFile(string strName, string strText)
        {
            string strPath = Path.Combine(m_strFolder, strName);
            File.WriteAllText(strPath, strText);
            return strPath;
        }

        // The service check: Environment.dat is decoded and its sections read as INI, as
        // MainWindow.DoUpdateService does.
        [Fact]
        public void DoDecode_OfAnEncodedServiceList_GivesTheListBackAtTheDecPath()
        {
            string strEncPath = MeCoder.DoEncode(WriteFile("Environment.ini", ServiceList));
            Assert.Equal(Path.Combine(m_strFolder, "Environment.ini.enc"), strEncPath);
            Assert.NotEqual(ServiceList, File.ReadAllText(strEncPath));

            string strEnvironmentPath = Path.Combine(m_strFolder, "Environment.dat");
            // Renaming to Environment.dat mirrors what Updater writes, so the .dec path is derived
            // from that name.
            File.Move(strEncPath, strEnvironmentPath);
            string strDecPath = MeCoder.DoDecode(strEnvironmentPath);

            Assert.Equal(strEnvironmentPath + ".dec", strDecPath);
            Assert.Equal(ServiceList, File.ReadAllText(strDecPath));
            Assert.Equal(new[] { "ViveStreaming" }, TsDotNetLib.GlobalFunctions.ReadIniAllKeys("MustInstall", strDecPath));
            Assert.Equal(new[] { "ViveDesk", "ViveUltimateTracker" }, TsDotNetLib.GlobalFunctions.ReadIniAllKeys("Option", strDecPath));
        }

        [Fact]
        public void StringWrappers_RoundTripAndLeaveNoTemporaryFile()
        {
            string strListPath = WriteFile("list.ini", ServiceList);
            string strEncoded = MeCoder.DoEncodeString(strListPath);
            // The string wrapper must delete its intermediate .enc file.
            Assert.False(File.Exists(strListPath + ".enc"));

            string strEncodedPath = WriteFile("list.dat", strEncoded);
            Assert.Equal(ServiceList, MeCoder.DoDecodeString(strEncodedPath));
            Assert.False(File.Exists(strEncodedPath + ".dec"));
        }

        [Fact]
        public void DoDecode_OfAMissingOrUndecodableFile_ReturnsEmpty()
        {
            string strMissingPath = Path.Combine(m_strFolder, "missing.dat");
            Assert.Equal(string.Empty, MeCoder.DoDecode(strMissingPath));

            string strBadPath = WriteFile("bad.dat", "not *encoded* data");
            // Text that is not encoder output must yield empty rather than throw.
            Assert.Equal(string.Empty, MeCoder.DoDecode(strBadPath));
            Assert.False(File.Exists(strBadPath + ".dec"));
        }
    }
}
