/*
 * Exercises CardFile naming, saving and loading in a temporary directory from CardFiles, starting
 * from a seed of two unfilled clients A and B. The tests pin down the name rule:
 * day_month_year_hour_minute, then in parentheses the filled and total counts, or only the count
 * when every client is filled, then an optional #suffix. Partly filled files are saved as .clients
 * in plain XML. Fully filled ones become .eclients, whose content holds no readable XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CardFileFormat;
using Xunit;

namespace ClientCard.Tests
{
    public class CardFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own directory, which Dispose
        /// deletes.
        /// </summary>
        private readonly CardFiles files = new CardFiles();

        public void Dispose()
        {
            files.Dispose();
        }

        [Fact]
        public void PartlyFilledFileSavesAsClientsAndLoadsBack()
        {
            CardFile card = files.LoadSeed();
            CardFiles.Fill(card.Clients[0]);
            card.Clients[1].Phone = "123-45-67";
            // Differs from the 10:30 in the file name, so the round trip shows the client's own
            // timestamp is kept.
            var edited = new DateTime(2026, 12, 14, 11, 5, 0);
            card.Clients[0].UpdateTimestamp = edited;

            card.Save();

            Assert.Equal(Path.Combine(files.Directory, "14_12_26_10_30_(1_2)#north.clients"), card.FileName);
            // Only the renamed file remains: one of two clients filled gives (1_2), and the seed
            // file is not left behind.
            Assert.Equal(new[] { "14_12_26_10_30_(1_2)#north.clients" }, files.Names());
            var loaded = new CardFile(card.FileName);
            loaded.Load();
            Assert.Equal(new[] { "A", "B" }, loaded.Clients.Select(c => c.Code));
            Assert.True(loaded.Clients[0].IsFilled);
            Assert.Equal(edited, loaded.Clients[0].UpdateTimestamp);
            Assert.Equal(new List<int> { 3 }, loaded.Clients[0].CategoryIds);
            Assert.Equal(CardFileFormat.Gender.Female, loaded.Clients[0].Gender);
            Assert.False(loaded.Clients[1].IsFilled);
            Assert.Equal("123-45-67", loaded.Clients[1].Phone);
        }

        [Fact]
        public void FilledFileSavesEncryptedAndLoadsBack()
        {
            CardFile card = files.LoadSeed();
            CardFiles.Fill(card.Clients[0]);
            CardFiles.Fill(card.Clients[1]);

            card.Save();

            Assert.Equal(new[] { "14_12_26_10_30_(2)#north.eclients" }, files.Names());
            string text = Encoding.UTF8.GetString(File.ReadAllBytes(card.FileName));
            // Neither the element name nor the XML declaration may appear when the saved bytes are
            // read as UTF-8.
            Assert.DoesNotContain("Client", text);
            Assert.DoesNotContain("<?xml", text);
            var loaded = new CardFile(card.FileName);
            loaded.Load();
            Assert.Equal(new[] { "A", "B" }, loaded.Clients.Select(c => c.Code));
            Assert.All(loaded.Clients, c => Assert.True(c.IsFilled));
        }

        [Fact]
        public void FilledFileOfMoreThan255ClientsSavesEncryptedAndLoadsBack()
        {
            CardFile card = files.LoadSeed();
            // Grows the list to 300 clients, past 255, and checks that the encrypted round trip
            // keeps every code in order.
            while (card.Clients.Count < 300)
            {
                card.Clients.Add(new Client { Code = "C" + card.Clients.Count });
            }
            foreach (Client client in card.Clients)
            {
                CardFiles.Fill(client);
            }

            card.Save();

            Assert.Equal(new[] { "14_12_26_10_30_(300)#north.eclients" }, files.Names());
            var loaded = new CardFile(card.FileName);
            loaded.Load();
            Assert.Equal(card.Clients.Select(c => c.Code), loaded.Clients.Select(c => c.Code));
        }

        [Fact]
        public void NameGivesDownloadDateAndSuffix()
        {
            // 14_12_26_10_30 gives 14 Dec 2026 10:30, and the text after # becomes Suffix; the
            // directory part does not affect the result.
            var withSuffix = new CardFile(Path.Combine("cards", "14_12_26_10_30_(1_2)#north.clients"));
            Assert.True(withSuffix.IsNameValid);
            Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), withSuffix.DownloadDate);
            Assert.Equal("north", withSuffix.Suffix);

            // Without # the Suffix is null; a name with a single count and .eclients is also
            // valid.
            var encrypted = new CardFile("01_02_27_08_05_(7).eclients");
            Assert.True(encrypted.IsNameValid);
            Assert.Equal(new DateTime(2027, 2, 1, 8, 5, 0), encrypted.DownloadDate);
            Assert.Null(encrypted.Suffix);
        }

        [Fact]
        public void NameWithoutValidDateIsInvalid()
        {
            Assert.False(new CardFile("clients.clients").IsNameValid);
            // Day 32 fails the date, so the name is invalid even though the other parts match.
            Assert.False(new CardFile("32_12_26_10_30_(1_2).clients").IsNameValid);
        }

        [Fact]
        public void ContentThatIsNoCardFileGivesCardFormatException()
        {
            string plain = Path.Combine(files.Directory, "14_12_26_10_30_(0_1).clients");
            File.WriteAllText(plain, "not a card file");
            string encrypted = Path.Combine(files.Directory, "14_12_26_10_30_(1).eclients");
            // Plain XML under an .eclients name must also fail, so an encrypted file is not
            // accepted as plain text.
            File.WriteAllText(encrypted, "<Clients><Client /></Clients>");

            var error = Assert.Throws<CardFormatException>(() => new CardFile(plain).Load());
            Assert.Equal("Невозможно загрузить файл карт клиентов", error.Message);
            Assert.Throws<CardFormatException>(() => new CardFile(encrypted).Load());
        }

        [Fact]
        public void SaveUnderNewPathWritesThereByTheNameRule()
        {
            CardFile card = files.LoadSeed();
            string other = Path.Combine(files.Directory, "chosen");
            Directory.CreateDirectory(other);
            // Save keeps only the directory of this path and rebuilds the name by the rule, here
            // (0_2)#north since nothing was filled.
            card.FileName = Path.Combine(other, "copy.clients");

            card.Save();

            Assert.Equal(Path.Combine(other, "14_12_26_10_30_(0_2)#north.clients"), card.FileName);
            Assert.True(File.Exists(card.FileName));
            // The seed file stays untouched in the temporary directory.
            Assert.Equal(new[] { CardFiles.SeedName }, files.Names());
        }
    }
}
