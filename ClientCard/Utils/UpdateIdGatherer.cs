using System;
using System.Text;

// Для чтения из реестра
using Microsoft.Win32;

namespace ClientCard.Utils
{
    /// <summary>
    /// Читает и расшифровывает уникальный идентификатор машины из реестра
    /// </summary>
    public class UpdateIdGatherer
    {
        // Длина скрытой строки в реестре
        private const int DataStringLength = 72;

        // Имя ключа в реестре
        private const string UpdateKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\ClientCard";

        /// <summary>
        /// Читает и расшифровывает данные из ключа в реестре
        /// </summary>
        /// <returns>Идентификатор машины (может быть null)</returns>
        public string GetId()
        {
            string value = Registry.GetValue(UpdateKey, "UpdateId", null) as string;
            // Any value that is not a string of exactly 72 characters counts as absent. That
            // includes a missing key or a non-string registry type.
            if (value == null || value.Length != DataStringLength)
            {
                return null;
            }

            byte[] decoded = new byte[36];
            try
            {
                // Every two hex characters become one byte, so 72 characters give the 36 bytes in
                // decoded.
                for (int i = 0; i < value.Length; i += 2)
                {
                    decoded[i / 2] = Convert.ToByte(value.Substring(i, 2), 16);
                }
            }
            catch
            {
                // A non-hex pair makes Convert.ToByte throw, and the method then returns null
                // instead of failing.
                return null;
            }

            CommonUtils.SystemEncrypter enc = new CommonUtils.SystemEncrypter();
            byte[] decrypted = enc.Process(decoded);
            string guidStr = Encoding.ASCII.GetString(decrypted);
            
            Guid ret;
            // The processed bytes are accepted only if they read as ASCII text that parses as a
            // Guid.
            bool parseOk = Guid.TryParse(guidStr, out ret);
            if (!parseOk)
            {
                return null;
            }

            // The value is returned in the standard Guid text form, not as the raw text read from
            // the registry.
            return ret.ToString();
        }
    }
}
