/*
 * Builds a machine-bound byte key and XORs caller data with it. The key mixes registry values from
 * the Windows NT CurrentVersion key with the system drive's size and the processor count. Process
 * calls GetId, which XORs the registry bytes with the hardware bytes; running Process twice on the
 * same machine returns the original data.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Win32;

namespace CommonUtils
{
    public class SystemEncrypter
    {
        private const string KeyBase = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string GuidKey = "BuildGUID";
        private const string OwnerKey = "RegisteredOwner";
        private const string DateKey = "InstallDate";

        public byte[] Process(byte[] data)
        {
            var id = GetId();
            var result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // The key repeats when data is longer: with a 16-byte key, data byte 20 uses key
                // byte 4.
                result[i] = (byte)(data[i] ^ id[i % id.Length]);
            }

            return result;
        }

        private byte[] GetId()
        {
            var sysid = GetSystemId();
            var hwid = GetHardwareId();
            // The key length follows the system id, and the eight-byte hardware id is cycled
            // across it.
            var result = new byte[sysid.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)(sysid[i] ^ hwid[i % hwid.Length]);
            }

            return result;
        }

        private byte[] GetSystemId()
        {
            var key1 = (string)Registry.GetValue(KeyBase, GuidKey, "@");
            var key2 = (string)Registry.GetValue(KeyBase, OwnerKey, "@");
            var key3 = (int)Registry.GetValue(KeyBase, DateKey, 0);
            var arrays = new[]
                             {
                                 System.Text.Encoding.Default.GetBytes(key1), 
                                 System.Text.Encoding.Default.GetBytes(key2),
                                 BitConverter.GetBytes(key3)
                             };
            // Arrays of unequal length are folded by cycling the shorter ones: with lengths 36, 10
            // and 4, result byte 12 is a[12] ^ b[2] ^ c[0].
            var len = arrays.Max(a => a.Length);
            var result = new byte[len];
            for (int i = 0; i < len; i++)
            {
                for (int j = 0; j < arrays.Length; j++)
                {
                    result[i] ^= arrays[j][i % arrays[j].Length];
                }
            }

            return result;
        }

        private byte[] GetHardwareId()
        {
            var processors = Environment.ProcessorCount;
            var systemDrive = Environment.SystemDirectory[0];
            var drive = DriveInfo.GetDrives().First(d => d.Name[0] == systemDrive);
            var totalSize = drive.TotalSize;
            var result = BitConverter.GetBytes(totalSize);
            // Only bytes 0 to 3 of the eight-byte size are mixed with their mirror bytes 7 to 4
            // and shifted; bytes 4 to 7 stay as BitConverter produced them.
            for (int i = 0; i < result.Length / 2; i++)
            {
                result[i] ^= (byte)(result[result.Length - i - 1]);
                result[i] <<= processors;
            }

            return result;
        }
    }
}
