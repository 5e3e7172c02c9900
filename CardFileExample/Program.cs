/*
 * Checks a card file named on the command line, loads it, prints its download date, suffix and
 * client counts, then saves it back. Each failing stage returns its own exit code. The name is
 * checked before Load, so a badly named file is never read.
 */
using System;
using System.Linq;
using CardFileFormat;

namespace CardFileExample
{
    /// <summary>
    /// Пример работы с файлом карт клиентов: загрузка, сведения о файле и сохранение
    /// </summary>
    class Program
    {
        /// <summary>
        /// Exit codes: 0 on success, 1 without an argument, 2 for an invalid name, 10 when Load
        /// throws CardFormatException.
        /// </summary>
        private const int ExitOK = 0;
        private const int ExitInvalidCmdLine = 1;
        private const int ExitInvalidName = 2;
        private const int ExitCannotLoad = 10;

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Использование: CardFileExample <файл карт>");
                return ExitInvalidCmdLine;
            }

            var card = new CardFile(args[0]);
            if (!card.IsNameValid)
            {
                Console.WriteLine("Файл карт имеет неверное имя");
                return ExitInvalidName;
            }

            try
            {
                card.Load();
            }
            catch (CardFormatException e)
            {
                Console.WriteLine(e.Message);
                return ExitCannotLoad;
            }

            Console.WriteLine("Дата загрузки: {0:dd.MM.yyyy HH:mm}", card.DownloadDate);
            Console.WriteLine("Суффикс: {0}", card.Suffix);
            Console.WriteLine("Клиентов: {0}, заполнено: {1}",
                card.Clients.Count, card.Clients.Count(c => c.IsFilled));

            // Save can change FileName, because the tests show the name is rebuilt from the fill
            // counts, so the name is printed only after saving.
            card.Save();
            Console.WriteLine("Сохранено: {0}", card.FileName);
            return ExitOK;
        }
    }
}
