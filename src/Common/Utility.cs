using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace SC.Common
{
    /// <summary>
    /// Process, file, dump and registry helpers shared by the client tools.
    /// </summary>
    public static class Utility
    {
        private const int MiniDumpWithFullMemory = 0x00000002;

        [DllImport("dbghelp.dll")]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeHandle hFile, int dumpType, IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        /// <summary>
        /// True when a process of that name runs; with excludeCurrent, the calling process itself does not count.
        /// </summary>
        public static bool IsRunningProcess(string processName, bool excludeCurrent)
        {
            int currentId = Process.GetCurrentProcess().Id;
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                if (!excludeCurrent || process.Id != currentId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when a file can be created and removed in the folder.
        /// </summary>
        public static bool DirectoryIsValid(string path)
        {
            try
            {
                string testFile = Path.Combine(path, Path.GetRandomFileName());
                using (File.Create(testFile)) { }
                File.Delete(testFile);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a full-memory minidump of the process to dumpFile.
        /// </summary>
        public static bool CreateMiniDump(Process process, string dumpFile)
        {
            using (FileStream fs = new FileStream(dumpFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Write))
            {
                return MiniDumpWriteDump(process.Handle, (uint)process.Id, fs.SafeFileHandle, MiniDumpWithFullMemory, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// The file's length; 0 when it is missing.
        /// </summary>
        public static long GetFileLength(string filePath)
        {
            return File.Exists(filePath) ? new FileInfo(filePath).Length : 0;
        }

        /// <summary>
        /// The bytes of every file under the folder, subfolders included; 0 when it is missing.
        /// </summary>
        public static long GetDirectoryLength(string dirPath)
        {
            long length = 0;
            if (Directory.Exists(dirPath))
            {
                foreach (FileInfo file in new DirectoryInfo(dirPath).GetFiles("*", SearchOption.AllDirectories))
                {
                    length += file.Length;
                }
            }
            return length;
        }

        /// <summary>
        /// Copies every file and subfolder into destDir, overwriting; does nothing when sourceDir is missing.
        /// </summary>
        public static void CopyDirectory(string sourceDir, string destDir)
        {
            if (!Directory.Exists(sourceDir))
            {
                return;
            }
            Directory.CreateDirectory(destDir);
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                File.Copy(file, Path.Combine(destDir, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(sourceDir))
            {
                CopyDirectory(dir, Path.Combine(destDir, Path.GetFileName(dir)));
            }
        }

        /// <summary>
        /// Writes the key that the full path names, with all its subkeys, to filePath as a .reg file.
        /// Writes nothing when the key is missing.
        /// </summary>
        public static void ExportReg(string filePath, string keyPath)
        {
            int split = keyPath.IndexOf('\\');
            RegistryKey root;
            switch (keyPath.Substring(0, split))
            {
                case "HKEY_CLASSES_ROOT": root = Registry.ClassesRoot; break;
                case "HKEY_CURRENT_USER": root = Registry.CurrentUser; break;
                case "HKEY_USERS": root = Registry.Users; break;
                case "HKEY_CURRENT_CONFIG": root = Registry.CurrentConfig; break;
                default: root = Registry.LocalMachine; break;
            }
            using (RegistryKey key = root.OpenSubKey(keyPath.Substring(split + 1)))
            {
                if (key == null)
                {
                    return;
                }
                StringBuilder reg = new StringBuilder("Windows Registry Editor Version 5.00\r\n");
                WriteRegKey(reg, key, keyPath);
                File.WriteAllText(filePath, reg.ToString(), Encoding.Unicode);
            }
        }

        private static void WriteRegKey(StringBuilder reg, RegistryKey key, string keyPath)
        {
            reg.AppendFormat("\r\n[{0}]\r\n", keyPath);
            foreach (string name in key.GetValueNames())
            {
                reg.Append(name.Length == 0 ? "@" : "\"" + EscapeRegString(name) + "\"").Append('=');
                object value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                switch (key.GetValueKind(name))
                {
                    case RegistryValueKind.DWord:
                        reg.AppendFormat("dword:{0:x8}", (int)value);
                        break;
                    case RegistryValueKind.Binary:
                        reg.Append("hex:").Append(BitConverter.ToString((byte[])value).Replace('-', ',').ToLowerInvariant());
                        break;
                    default:
                        reg.Append('"').Append(EscapeRegString(Convert.ToString(value))).Append('"');
                        break;
                }
                reg.Append("\r\n");
            }
            foreach (string subKeyName in key.GetSubKeyNames())
            {
                using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                {
                    WriteRegKey(reg, subKey, keyPath + "\\" + subKeyName);
                }
            }
        }

        private static string EscapeRegString(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// True on a 32-bit operating system.
        /// </summary>
        public static bool Is32OS()
        {
            return !Environment.Is64BitOperatingSystem;
        }
    }
}
