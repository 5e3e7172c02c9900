/*
 * Checks that the first argument parses as a GUID and XOR-encodes its text with the machine-bound
 * key from SystemEncrypter. It stores the result as a hex string under UpdateId in
 * HKLM\SOFTWARE\ClientCard and reports the outcome through console text and the process exit code.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Registerer
{
    class Program
    {
        private const int ExitOK = 0;
        private const int ExitInvalidCmdLine = 1;
        private const int ExitInvalidId = 10;
        private const int ExitSecurityFail = 100;

        private const string UpdateKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\ClientCard";

        private static void WriteToRegistry(string code)
        {
            Registry.SetValue(UpdateKey, "UpdateId", code);
        }

        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                Guid id;
                var clientId = args[0];
                if (Guid.TryParse(clientId, out id))
                {
                    var encrypter = new CommonUtils.SystemEncrypter();
                    // The argument text itself is encoded, not the parsed Guid, so braced and
                    // plain forms of the same GUID give different codes.
                    var bytes = Encoding.ASCII.GetBytes(clientId);
                    var code = BitConverter.ToString(encrypter.Process(bytes));
                    // A 36-character GUID gives 36 bytes, which become 72 uppercase hex digits
                    // once the dashes are removed.
                    var codeEx = code.Replace("-", string.Empty);
                    try
                    {
                        WriteToRegistry(codeEx);
                        Console.WriteLine("OK");
                        Environment.ExitCode = Program.ExitOK;
                    }
                    catch
                    {
                        // Any exception from the registry write, such as lacking rights to HKLM,
                        // ends with exit code 100.
                        Console.WriteLine("Security fail");
                        Environment.ExitCode = Program.ExitSecurityFail;
                    }
                }
                else
                {
                    Console.WriteLine("Invalid client id");
                    Environment.ExitCode = Program.ExitInvalidId;
                    return;
                }
            }
            else
            {
                Console.WriteLine("Invalid command line");
                Environment.ExitCode = Program.ExitInvalidCmdLine;
            }
        }
    }
}
