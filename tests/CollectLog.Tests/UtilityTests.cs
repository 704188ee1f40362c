/*
 * Checks the Utility behaviours the collection relies on, each against a fresh temporary tree. It
 * covers the overwriting nested copy, the recursive size, the write-probe folder check, .reg
 * export of each value kind, and process lookup. The constructor builds src with files at two
 * depths, and Dispose removes the whole root.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using SC.Common;
using Xunit;

namespace SC.Client.Tools.CollectLog.Tests
{
    /// <summary>
    /// The rules of the Utility members that the collection job rests on.
    /// </summary>
    public class UtilityTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public UtilityTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "src", "a", "b"));
            File.WriteAllText(Path.Combine(root, "src", "top.txt"), "12345");
            File.WriteAllText(Path.Combine(root, "src", "a", "b", "deep.txt"), "123");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void CopyDirectoryCopiesNestedTreeAndSkipsMissingSource()
        {
            string dest = Path.Combine(root, "dest");
            Directory.CreateDirectory(dest);
            // Puts a file with other content at the destination first, to check that the copy
            // overwrites it.
            File.WriteAllText(Path.Combine(dest, "top.txt"), "old");
            Utility.CopyDirectory(Path.Combine(root, "src"), dest);
            Assert.Equal("12345", File.ReadAllText(Path.Combine(dest, "top.txt")));
            Assert.Equal("123", File.ReadAllText(Path.Combine(dest, "a", "b", "deep.txt")));

            // A missing source returns before CreateDirectory, so the destination must not appear.
            Utility.CopyDirectory(Path.Combine(root, "missing"), Path.Combine(root, "none"));
            Assert.False(Directory.Exists(Path.Combine(root, "none")));
        }

        [Fact]
        public void GetDirectoryLengthCountsSubfoldersAndMissingIsZero()
        {
            // top.txt holds 5 bytes and deep.txt holds 3, two folders deeper, so 8 proves that
            // subfolders are counted.
            Assert.Equal(8, Utility.GetDirectoryLength(Path.Combine(root, "src")));
            Assert.Equal(0, Utility.GetDirectoryLength(Path.Combine(root, "missing")));
        }

        [Fact]
        public void DirectoryIsValidLeavesNothingAndRejectsMissingFolder()
        {
            string dir = Path.Combine(root, "src", "a");
            Assert.True(Utility.DirectoryIsValid(dir));
            // Folder a holds only subfolder b, so a single remaining entry shows the probe file
            // was deleted.
            Assert.Single(Directory.GetFileSystemEntries(dir));
            // In a missing folder, File.Create throws DirectoryNotFoundException, which is an
            // IOException, so the result is false.
            Assert.False(Utility.DirectoryIsValid(Path.Combine(root, "missing")));
        }

        [Fact]
        public void ExportRegWritesEveryKindAndSubkeyAndSkipsMissingKey()
        {
            // The random suffix keeps this key apart from the keys of other runs.
            string keyName = @"Software\CollectLogTest" + Path.GetFileNameWithoutExtension(root);
            string keyPath = @"HKEY_CURRENT_USER\" + keyName;
            string regFile = Path.Combine(root, "client.reg");
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName))
                {
                    key.SetValue("", "default");
                    // In the output, each backslash is doubled and each quote gets a backslash in
                    // front.
                    key.SetValue("Path", "C:\\a \"b\"");
                    key.SetValue("Count", 255, RegistryValueKind.DWord);
                    // BitConverter gives 0A-FF, which becomes 0a,ff after the dashes are swapped
                    // for commas and the text is lowercased.
                    key.SetValue("Blob", new byte[] { 0x0a, 0xff }, RegistryValueKind.Binary);
                    using (RegistryKey sub = key.CreateSubKey("sub"))
                    {
                        sub.SetValue("Name", "x");
                    }
                }
                Utility.ExportReg(regFile, keyPath);
                string reg = File.ReadAllText(regFile);
                // Every key section starts with a blank line, so one follows the header before the
                // first bracket.
                Assert.StartsWith("Windows Registry Editor Version 5.00\r\n\r\n[" + keyPath + "]\r\n", reg);
                Assert.Contains("@=\"default\"\r\n", reg);
                Assert.Contains("\"Path\"=\"C:\\\\a \\\"b\\\"\"\r\n", reg);
                Assert.Contains("\"Count\"=dword:000000ff\r\n", reg);
                Assert.Contains("\"Blob\"=hex:0a,ff\r\n", reg);
                Assert.Contains("[" + keyPath + "\\sub]\r\n\"Name\"=\"x\"\r\n", reg);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(keyName, false);
            }

            // Removing the file first proves that a missing key writes nothing, since ExportReg
            // returns when OpenSubKey gives null.
            File.Delete(regFile);
            Utility.ExportReg(regFile, keyPath);
            Assert.False(File.Exists(regFile));
        }

        [Fact]
        public void IsRunningProcessCountsCurrentOnlyWithoutExclude()
        {
            string name = Process.GetCurrentProcess().ProcessName;
            Assert.True(Utility.IsRunningProcess(name, false));
            // Holds only while no other process shares the test host's name.
            Assert.False(Utility.IsRunningProcess(name, true));
        }
    }
}
