using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CardFileFormat;

namespace ClientCard.Tests
{
    /// <summary>
    /// Временный каталог с файлами карт для тестов
    /// </summary>
    public sealed class CardFiles : IDisposable
    {
        /// <summary>
        /// Имя файла карт из двух незаполненных клиентов с суффиксом
        /// </summary>
        public const string SeedName = "14_12_26_10_30_(0_2)#north.clients";

        /// <summary>
        /// Каталог, удаляемый после теста
        /// </summary>
        public string Directory { get; private set; }

        /// <summary>
        /// Создает файл из двух незаполненных клиентов A и B и открывает его
        /// </summary>
        /// <returns>Загруженный файл карт</returns>
        public CardFile LoadSeed()
        {
            string path = Path.Combine(Directory, SeedName);
            File.WriteAllText(path,
                "<Clients><Client><Code>A</Code></Client><Client><Code>B</Code></Client></Clients>");
            var card = new CardFile(path);
            card.Load();
            return card;
        }

        /// <summary>
        /// Заполняет все шесть обязательных полей клиента
        /// </summary>
        /// <param name="client">Клиент</param>
        public static void Fill(Client client)
        {
            client.Gender = CardFileFormat.Gender.Female;
            client.SchoolId = 2;
            client.DirectedById = 1;
            client.CategoryIds = new List<int> { 3 };
            client.FamilyTypeId = 2;
            client.DepAddressId = 1;
        }

        /// <summary>
        /// Имена файлов каталога
        /// </summary>
        public string[] Names()
        {
            return System.IO.Directory.GetFiles(Directory).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        public CardFiles()
        {
            Directory = Path.Combine(Path.GetTempPath(), "cards_" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Directory);
        }

        public void Dispose()
        {
            System.IO.Directory.Delete(Directory, true);
        }
    }
}
