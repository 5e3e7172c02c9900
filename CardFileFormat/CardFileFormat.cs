/*
 * Loads and saves client cards as an XML list of Client objects. A file whose name ends in the
 * encrypted extension is AES-encrypted with a key built from its own name. CardFile reads the
 * download date and suffix from the file name when it is constructed. Save first rebuilds the name
 * from the date, the fill counts and the suffix, renames any existing file, and then writes the
 * data. Client keeps its IsFilled flag current from its setters and raises change notifications
 * only while something is listening. Encrypter turns the name's date fields and card count into an
 * AES key and IV.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Security.Cryptography;

namespace CardFileFormat
{
    /// <summary>
    /// Message always returns the fixed text set by the only constructor, so the wrapped cause of a
    /// load failure is not kept.
    /// </summary>
    public class CardFormatException : Exception
    {
        private string message;
        public override string Message
        {
            get
            {
                return message;
            }
        }

        public CardFormatException()
        {
            message = "Невозможно загрузить файл карт клиентов";
        }
    }

    public class CardFile
    {
        #region Constants

        public const string TextExtension = ".clients";
        public const string EncryptedExtension = ".eclients";

        #endregion

        #region Static members

        /// <summary>
        /// Shared by Load and Save; it writes the list under a root element named Clients instead
        /// of the default collection root.
        /// </summary>
        static readonly XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Client>), new XmlRootAttribute("Clients"));

        #endregion

        #region Props

        /// <summary>
        /// Полный путь.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// True only when the constructor could parse a download date from the name.
        /// </summary>
        public bool IsNameValid { get; private set; }

        /// <summary>
        /// Дата на которую была сформирована загрузка клиентов (+ информация о дроблении).
        /// </summary>
        public DateTime DownloadDate {get; private set;}

        /// <summary>
        /// '#something' в конце имени файла. 
        /// </summary>
        public string Suffix { get; set; }

        public ObservableCollection<Client> Clients { get; set; }

        /// <summary>
        /// Set from the extension in the constructor, then recomputed by UpdateSaveFileName on
        /// every save, so a file can switch between plain and encrypted form.
        /// </summary>
        private bool isEncrypted;

        /// <summary>
        /// Cuts the name at the first ')', which drops any '#' suffix. For an encrypted name this
        /// leaves the five date fields plus the "(count)" part that Encrypter splits on '_'.
        /// </summary>
        private string KeyString
        {
            get
            {
                string fileNameOnly = Path.GetFileNameWithoutExtension(FileName);
                return fileNameOnly.Substring(0, fileNameOnly.IndexOf(')') + 1);
            }
        }

        #endregion

        #region Load/save

        public void Load()
        {
            // Opening the file is outside the try block, so a missing file surfaces as the
            // stream's own exception and is not turned into CardFormatException.
            using (FileStream readStream = new FileStream(FileName, FileMode.Open))
            {
                try
                {
                    // Load uses the flag from the constructor, so the extension alone decides
                    // whether the data is decrypted.
                    if (!isEncrypted)
                    {
                        Clients = serializer.Deserialize(readStream) as ObservableCollection<Client>;
                    }
                    else
                    {
                        using (Encrypter encrypter = new Encrypter(KeyString))
                        using (Stream decryptStream = encrypter.GetDecryptionStream(readStream))
                        {
                            Clients = serializer.Deserialize(decryptStream) as ObservableCollection<Client>;
                        }
                    }
                }
                catch
                {
                    // Any deserialization or decryption error, such as a key derived from a
                    // renamed file, is reported as the same CardFormatException.
                    throw new CardFormatException();
                }
            }
        }

        public void Save()
        {
            // Must run first: it decides isEncrypted and the final FileName that the stream below
            // opens.
            UpdateSaveFileName();

            using (FileStream writeStream = new FileStream(FileName, FileMode.Create))
            {
                if (!isEncrypted)
                {
                    serializer.Serialize(writeStream, Clients);
                }
                else
                {
                    using (Encrypter encrypter = new Encrypter(KeyString))
                    using (CryptoStream encryptStream = encrypter.GetEncryptionStream(writeStream))
                    {
                        serializer.Serialize(encryptStream, Clients);
                        // Writes the final padded AES block while the file stream is still open;
                        // without it the tail of the XML would be missing.
                        encryptStream.FlushFinalBlock();
                    }
                }
            }
        }

        /// <summary>
        /// Обновляет имя файла перед сохранением:
        /// проставляет дату и время, количество карт.
        /// </summary>
        private void UpdateSaveFileName()
        {
            StringBuilder nameBuilder = new StringBuilder();

            string downloadDateStr = DownloadDate.ToString("dd_MM_yy_HH_mm");
            nameBuilder.Append(downloadDateStr);

            int filledCount = Clients.Count(c => c.IsFilled);
            // Encryption happens only when every card is filled. An empty list counts as fully
            // filled (0 == 0) and is saved encrypted as "(0)".
            isEncrypted = filledCount == Clients.Count;
            // Example: 3 filled of 5 gives "(3_5)" and a plain file; 5 of 5 gives "(5)" and an
            // encrypted file. The single number is what Encrypter later parses from the name.
            string countPart = isEncrypted ? filledCount.ToString() : filledCount + "_" + Clients.Count;
            nameBuilder.AppendFormat("_({0})", countPart);

            if (Suffix != null)
            {
                nameBuilder.Append('#' + Suffix);
            }

            string extension = isEncrypted ? EncryptedExtension : TextExtension;
            nameBuilder.Append(extension);

            string newName = nameBuilder.ToString();

            string directory = Path.GetDirectoryName(FileName);
            string newFullName = Path.Combine(directory, newName);
            // Renaming the existing file keeps a single file per card set. FileMode.Create then
            // overwrites it under the new name.
            if (File.Exists(FileName))
            {
                File.Move(FileName, newFullName);
            }

            FileName = newFullName;
        }

        #endregion

        #region Utilities

        private DateTime GetDownloadDate()
        {
            DateTime result = DateTime.MinValue;
            
            // An encrypted name splits into 6 parts (five date fields plus "(N)"), and a plain
            // name into 7 parts because of the extra "_" in "(f_t)". Any other count leaves
            // MinValue.
            string[] nameParts = Path.GetFileNameWithoutExtension(FileName).Split('_');
            if (nameParts.Length >= 6 && nameParts.Length <= 7)
            {
                string[] dateParts = nameParts.Take(5).ToArray();
                // The string[] is passed as the params object[] argument, so its five elements
                // fill the placeholders, giving "dd.MM.yy HH:mm".
                string dateStr = string.Format("{0}.{1}.{2} {3}:{4}", dateParts);
                try
                {
                    // A null provider means the current culture is used.
                    result = DateTime.ParseExact(dateStr, "dd.MM.yy HH:mm", null);
                }
                catch (FormatException)
                {
                    return DateTime.MinValue;
                }
            }

            return result;
        }

        private string GetSuffix()
        {
            string fileNameOnly = Path.GetFileNameWithoutExtension(FileName);
            // Only the first '#' counts; everything after it, including any later '#', becomes the
            // suffix.
            int suffixMarkIndex = fileNameOnly.IndexOf('#');

            if (suffixMarkIndex > -1)
            {
                return fileNameOnly.Substring(suffixMarkIndex + 1);
            }
            return null;
        }
        #endregion

        public CardFile(string fileName)
        {
            // FileName must be assigned first because the date, suffix and encryption checks below
            // all read it.
            this.FileName = fileName;
            this.DownloadDate = GetDownloadDate();
            this.Suffix = GetSuffix();
            this.IsNameValid = this.DownloadDate != DateTime.MinValue;
            this.isEncrypted = fileName.EndsWith(EncryptedExtension);
        }
    }

    [Serializable]
    public class PersonName
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PName { get; set; }
    }

    [Serializable]
    public class Client : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        
        private bool isFilled;
        
        // Backing props. for notifying purpose:
        private int cityId;
        private int areaId;
        private Gender? gender;
        private int schoolId;
        private int directedById;
        private int depAddressId;
        private List<int> categoryIds;
        private int familyTypeId;

        public string Code { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime UpdateTimestamp { get; set; }
        public Gender? Gender 
        {
            get
            {
                return gender;
            }
            set
            {
                gender = value;
                CheckFillStatus();
            }
        }
        public int CityId
        {
            get
            {
                return cityId;
            }
            set
            {
                // Resetting AreaId to 0 cascades: the AreaId setter then clears DistrictId if
                // AreaId changed, so a new city leaves no stale area or district.
                if (cityId != value)
                {
                    cityId = value;
                    AreaId = 0;
                    NotifyOfChange("AreaId");
                }
            }
        }
        public int AreaId
        {
            get
            {
                return areaId;
            }
            set
            {
                if (areaId != value)
                {
                    areaId = value;
                    DistrictId = 0;
                    NotifyOfChange("DistrictId");
                }
            }
        }
        public int DistrictId { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string EMail { get; set; }
        public int SchoolId 
        {
            get { return schoolId; }
            set
            {
                schoolId = value;
                NotifyOfChange("SchoolId");
                CheckFillStatus();
            }
        }

        public int DirectedById 
        {
            get
            {
                return directedById;
            }
            set
            {
                directedById = value;
                CheckFillStatus();
            }
        }
        public int DepAddressId 
        {
            get
            {
                return depAddressId;
            }
            set
            {
                depAddressId = value;
                NotifyOfChange("DepAddressId");
                CheckFillStatus();
            }
        }

        public string Reason { get; set; }
        public List<int> CategoryIds 
        {
            get
            {
                return categoryIds;
            }
            set
            {
                categoryIds = value;
                NotifyOfChange("CategoryIds");
                CheckFillStatus();
            }
        }
        public int FamilyTypeId 
        {
            get
            {
                return familyTypeId;
            }
            set
            {
                familyTypeId = value;
                CheckFillStatus();
            }
        }
        public bool IsLargeFamily { get; set; }
        public PersonName MotherName { get; set; }
        public PersonName FatherName { get; set; }
        public PersonName PresenterName { get; set; }

        /// <summary>
        /// Заполнен ли бланк полностью и готов к отправке в центр? 
        /// </summary>
        public bool IsFilled
        {
            get
            {
                return isFilled;
            }
        }

        #region Notifying members

        /// <summary>
        /// With no subscribers nothing is raised, so an XmlSerializer load leaves the stored
        /// UpdateTimestamp unchanged.
        /// </summary>
        private void NotifyOfChange(string name)
        {
            // Без слушателей (при загрузке из файла) сохранённое время изменения не затирается
            if (PropertyChanged != null)
            {
                UpdateTimestamp = DateTime.Now;
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Обновляет состояние - заполнена ли карта полностью.
        /// </summary>
        private void CheckFillStatus()
        {
            // A card counts as filled when gender is set, at least one category is chosen and
            // every listed id is positive. CategoryIds must be non-null whenever any of these
            // setters runs, which the constructor ensures.
            bool newStatus = Gender.HasValue && SchoolId > 0 && DirectedById > 0 && CategoryIds.Count > 0 && FamilyTypeId > 0
                && DepAddressId > 0;
            // IsFilled has no setter and is not written to XML. It is rebuilt here as
            // deserialization assigns the fields it depends on.
            if (newStatus != IsFilled)
            {
                isFilled = newStatus;
                NotifyOfChange("IsFilled");
            }
        }
        #endregion

        public Client()
        {
            MotherName = new PersonName();
            FatherName = new PersonName();
            PresenterName = new PersonName();
            categoryIds = new List<int>();
        }
    }

    [Serializable]
    public enum Gender
    {
        Male,
        Female
    } 

    /// <summary>
    /// Each instance holds one AES provider. Dispose it, as the using blocks in Load and Save do,
    /// once its stream is finished.
    /// </summary>
    class Encrypter : IDisposable
    {
        SymmetricAlgorithm cryptoProvider;

        public CryptoStream GetEncryptionStream(Stream baseStream)
        {
            ICryptoTransform transform = cryptoProvider.CreateEncryptor();
            return new CryptoStream(baseStream, transform, CryptoStreamMode.Write);
        }

        public Stream GetDecryptionStream(Stream encryptedStream)
        {
            ICryptoTransform transform = cryptoProvider.CreateDecryptor();
            return new CryptoStream(encryptedStream, transform, CryptoStreamMode.Read);
        }

        private void CreateProvider(string keyString)
        {
            // XOR of every character of the key string, truncated to one byte.
            byte specByte = 0;

            foreach (char c in keyString)
            {
                specByte ^= (byte)c;
            }

            string[] keyParts = keyString.Split('_');
            // The "(N)" count part; counts above 255 wrap in the byte cast, so 300 becomes 44.
            byte origByte = (byte)int.Parse(keyParts[5].Trim('(', ')'));

            var keyBytes = new byte[32];
            // Each later key byte chains on the previous one, so changing any name field changes
            // the whole key.
            keyBytes[0] = (byte)(origByte ^ specByte);

            var ivBytes = new byte[16];
            ivBytes[0] = origByte;

            for (int i = 1; i < 32; i++)
            {
                if (i < 16)
                {
                    // The IV fills only indexes 1–15, each derived from the one before. Key
                    // positions 16–31 reuse ivBytes[i % 16], which is already complete by then.
                    ivBytes[i] = (byte)(ivBytes[i - 1] ^ specByte ^ i);
                }
                // i % 5 cycles through the five date fields: i = 1 uses the month field and i = 5
                // uses the day field. byte.Parse accepts them because each is a two-digit number.
                byte fromStr = byte.Parse(keyParts[i % 5]);
                keyBytes[i] = (byte)(keyBytes[i - 1] ^ ivBytes[i % 16] ^ fromStr);
            }

            // A 32-byte key with a 16-byte IV configures AES-256 in the provider's default mode
            // and padding.
            cryptoProvider = new AesManaged();
            cryptoProvider.Key = keyBytes;
            cryptoProvider.IV = ivBytes;
        }

        public Encrypter(string keyString)
        {
            CreateProvider(keyString);
        }

        public void Dispose()
        {
            cryptoProvider.Dispose();
        }
    }
}
