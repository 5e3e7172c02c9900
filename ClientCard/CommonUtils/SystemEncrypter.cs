/*
 * Encrypts and decrypts byte arrays with a repeating XOR key derived from this machine.
 * GetSystemId folds three registry values into one array. GetHardwareId builds bytes from the
 * system drive's total size and the processor count. GetId mixes the two, and Process XORs the
 * data with the result. Applying Process twice restores the input, so a single method serves both
 * directions, but only on a machine yielding the same key.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Linq;
using System.Text;

namespace CommonUtils
{
    /// <summary>
    /// Хранит файлы в зашифрованном виде используя системные данные при шифровании
    /// </summary>
    public class SystemEncrypter
    {
        private const string KeyBase = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string GuidKey = "BuildGUID";
        private const string OwnerKey = "RegisteredOwner";
        private const string DateKey = "InstallDate";

        /// <summary>
        /// Исполняет шифрование или дешифрование
        /// </summary>
        /// <param name="data">Подвергаемый шифрованию/дешифрованию набор данных</param>
        /// <returns>Зашифрованный/расшифрованный вариант набора данных</returns>
        public byte[] Process(byte[] data)
        {
            // The key is rebuilt on every call rather than cached. Empty data gives an empty
            // result.
            var id = GetId();
            var result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // The key repeats cyclically; with 5 data bytes and a 3-byte id, bytes 0 to 4 use
                // id[0], id[1], id[2], id[0] and id[1].
                result[i] = (byte)(data[i] ^ id[i % id.Length]);
            }
            return result;
        }

        private byte[] GetId()
        {
            var sysId = GetSystemId();
            var hardwareId = GetHardwareId();

            // The key length follows sysId; the 8-byte hardware id repeats across it.
            var result = new byte[sysId.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)(sysId[i] ^ hardwareId[i % hardwareId.Length]);
            }

            return result;
        }

        private byte[] GetSystemId()
        {
            var guid = Registry.GetValue(KeyBase, GuidKey, "@") as string;
            var owner = Registry.GetValue(KeyBase, OwnerKey, "@") as string;
            var date = (int)Registry.GetValue(KeyBase, DateKey, 0);

            var series = new[]
            {
                Encoding.Default.GetBytes(guid), 
                Encoding.Default.GetBytes(owner),
                BitConverter.GetBytes(date)    
            };

            // Shorter series repeat; with lengths 4 and 2, result[3] XORs series[0][3] with
            // series[1][1].
            int maxLength = series.Max(a => a.Length);
            var result = new byte[maxLength];
            for (int i = 0; i < maxLength; i++)
            {
                for (int j = 0; j < series.Length; j++)
                {
                    result[i] ^= series[j][i % series[j].Length];
                }
            }
            return result;
        }

        private byte[] GetHardwareId()
        {
            int n = Environment.ProcessorCount;
            var volumLetter = Environment.SystemDirectory[0];
            // First throws if no drive letter matches the system directory's first character.
            var disk = DriveInfo.GetDrives().First(d => d.Name[0] == volumLetter);
            var diskSize = disk.TotalSize;
            var id = BitConverter.GetBytes(diskSize);
            // Only the first half of the 8 bytes changes; each byte is XORed with its mirror and
            // shifted left by the processor count, dropping high bits, e.g. 0x35 shifted by 4
            // becomes 0x50.
            for (int i = 0; i < id.Length / 2; i++)
            {
                id[i] ^= id[id.Length - i - 1];
                id[i] <<= n;
            }
            return id;
        }
    }
}
