using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace ClientCard.Utils
{
    /// <summary>
    /// Класс проверки обновлений
    /// </summary>
    public class AutoUpdater
    {
        /// <summary>
        /// Синглтон-экземпляр
        /// </summary>
        public static AutoUpdater Instance { get; set; }

        /// <summary>
        /// Результат проверки обновлений
        /// </summary>
        [Flags]
        private enum CheckResult
        {
            None = 0,
            Application = 1,
            Data = 2,
            RegistrationFail = 128 // HTTP 403 ошибка
        }

        /// <summary>
        /// Уникальный идентификатор машины пользователя для аутентификации
        /// на сервере обновлений
        /// </summary>
        public string UpdateId { get; set; }
        
        // Каталог данных (с базами и текстурами)
        private const string DataDir = "Data";
        
        // Данные конфигурации обновлений
        private const string ConfigFileName = "UpdateConfig.xml";

        // Действия на сервере обновления
        private const string CheckAction = "CheckUpdates";
        private const string DownloadAppAction = "DownloadApp";
        private const string DownloadDataAction = "DownloadData";

        private string ConfigPath
        {
            get
            {
                string execPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                return Path.Combine(execPath, ConfigFileName);
            }
        }

        // Данные обновлений
        private string updateHost;

        // Полный каталог данных
        private string DataDirectory
        {
            get { return Path.Combine(References.DataDirectory, DataDir); }
        }

        /// <summary>
        /// Версия приложения в виде "основная.дополнительная.сборка"
        /// </summary>
        public string AppVersion
        {
            get
            {
                Version version = GetCurrentVersion();
                return version.Major + "." + version.Minor + "." + version.Build;
            }
        }

        // Задержка получения ответа от сервера обновлений (мс)
        private const int CheckTimeout = 1500;

        // Взведён ли флаг проверки обновлений через конфигурационный файл
        private readonly bool checkEnabled;

        // Адрес проверки обновлений
        private Uri CheckUri;
        
        // Объект синхронизации проверки обновлений фоновым потоком
        private ManualResetEventSlim checkComplete;

        /// <summary>
        /// Событие готовности результата проверки обновлений
        /// </summary>
        public event EventHandler<UpdateAvailableEventArgs> UpdateAvailable;
        
        /// <summary>
        /// Событие ошибки регистрации (т.е. настоящий запуск на неавторизованной машине)
        /// </summary>
        public event EventHandler RegistrationError;

        /// <summary>
        /// Успешно ли совершена полная проверка обновлений
        /// (true - оповещение пользователя будет показано сразу, false - когда-нибудь
        /// потом)
        /// </summary>
        public bool SuccessfulCheck { get; private set; }

        /// <summary>
        /// Запускает асинхронную проверку обновления
        /// </summary>
        public void CheckUpdates()
        {
            checkComplete = new ManualResetEventSlim(false);
            
            if (checkEnabled)
            {
                Task<CheckResult> checkTask = new Task<CheckResult>(CheckIsUpdateAvailable);
                checkTask.Start();
                
                checkTask.ContinueWith(t =>
                {
                    CheckResult result = t.Result;

                    // Ошибка регистрации важнее существующих обновлений
                    if (result == CheckResult.RegistrationFail)
                    {
                        checkComplete.Set();
                        if (RegistrationError != null)
                        {
                            RegistrationError(this, EventArgs.Empty);
                        }
                        return;
                    }

                    if (result != CheckResult.None)
                    {
                        if (UpdateAvailable != null)
                        {
                            // При обновлении приложения ожидающий поток освобождается до оповещения
                            if (result.HasFlag(CheckResult.Application))
                            {
                                checkComplete.Set();
                            }
                            UpdateAvailableEventArgs args = new UpdateAvailableEventArgs(
                                result.HasFlag(CheckResult.Data),
                                result.HasFlag(CheckResult.Application));
                            UpdateAvailable(this, args);
                        }
                    }

                    checkComplete.Set();
                });
            }
            else
            {
                checkComplete.Set();
            }
        }
        
        /// <summary>
        /// Блокировать текущий поток до получения результатов проверки
        /// </summary>
        public void WaitForCheck()
        {
            checkComplete.Wait();
        }

        /// <summary>
        /// Скачивает данные с сервера обновлений и применяет их
        /// </summary>
        public void UpdateData()
        {
            // Получение файла обновления
            string updateUrl = updateHost + '/' + DownloadDataAction;
            HttpWebRequest request = WebRequest.Create(updateUrl) as HttpWebRequest;
            SendToken(request);
            Stream responseStream = request.GetResponse().GetResponseStream();

            using (BinaryReader reader = new BinaryReader(responseStream))
            {
                int count = reader.ReadInt32();
                List<Tuple<string, long>> fileInfo = new List<Tuple<string, long>>();
                for (int i = 0; i < count; i++)
                {
                    string file = reader.ReadString().Trim();
                    long size = reader.ReadInt64();
                    fileInfo.Add(new Tuple<string, long>(file, size));
                }

                string baseDir = Path.GetFullPath(DataDirectory);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())
                    && !baseDir.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    baseDir += Path.DirectorySeparatorChar;
                }

                // По информации о файлах пишем их содержимое, закрываемся и переходим к следующему
                foreach (Tuple<string, long> info in fileInfo)
                {
                    string relativeName = info.Item1;
                    string fullPath = Path.GetFullPath(Path.Combine(DataDirectory, relativeName));
                    if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        // Файлы вне каталога данных не записываются, их содержимое пропускается
                        reader.ReadBytes((int)info.Item2);
                        continue;
                    }
                    // При открытии файла на запись очищаем его
                    using (FileStream outFile = new FileStream(fullPath, FileMode.Create))
                    {
                        int size = (int)info.Item2;
                        byte[] packet = reader.ReadBytes(size);
                        outFile.Write(packet, 0, packet.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Получить адрес программного обновления
        /// </summary>
        /// <returns>Адрес программного обновления</returns>
        public string GetAppUpdateUrl()
        {
            return string.Format("{0}/{1}?token={2}", updateHost, DownloadAppAction, GetToken());
        }

        // Проверяет, имеется ли обновление программы или данных
        private CheckResult CheckIsUpdateAvailable()
        {
            CheckResult result = CheckResult.None;

            try
            {
                HttpWebRequest request = WebRequest.Create(CheckUri) as HttpWebRequest;
                request.Timeout = CheckTimeout;

                string extra = "v=" + GetCurrentVersion();
                SendToken(request, extra);

                WebResponse webResponse = request.GetResponse();
                Stream responseStream = webResponse.GetResponseStream();

                // Могут возникнуть исключения при парсинге, что-то не так с файлами обновлений
                // Или ошибка веб-запроса
                XmlSerializer xs = new XmlSerializer(typeof(VersionInfo));
                VersionInfo info = (VersionInfo)xs.Deserialize(responseStream);

                // Есть ли обновление программы
                Version serverVersion = Version.Parse(info.AppVersion);
                Version clientVersion = GetCurrentVersion();
                if (serverVersion > clientVersion)
                {
                    result |= CheckResult.Application;
                }

                // Если контрольные суммы различаются
                long dataHash = GetDataHash();
                if (info.DataHash != dataHash)
                {
                    result |= CheckResult.Data;
                }

                SuccessfulCheck = true;
            }
            // Плохой сетевой запрос
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (response != null
                    && response.StatusCode == HttpStatusCode.Forbidden)
                {
                    return CheckResult.RegistrationFail;
                }
                else
                {
                    return CheckResult.None;
                }
            }
            // Прочие ошибки - считаем, что обновлений нет
            catch
            {
                return CheckResult.None;
            }
            return result;
        }

        // Готовит и отправляет обычный токен аутентификации
        private void SendToken(HttpWebRequest request, string extra = null)
        {
            string content = GetToken();
            string request_content = "token=" + content;
            if (extra != null)
            {
                request_content += '&' + extra;
            }

            request.Method = WebRequestMethods.Http.Post;
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = request_content.Length;

            using (StreamWriter outStream = new StreamWriter(request.GetRequestStream()))
            {
                outStream.Write(request_content);
            }
        }

        // Получает необходимый токен аутентификации на сервере обновлений
        private string GetToken()
        {
            long serverTime = DateTime.UtcNow.Ticks / (10000000000);
            byte[] timeData = BitConverter.GetBytes(serverTime);
            byte[] idData = System.Text.Encoding.ASCII.GetBytes(UpdateId);
            byte[] packedIdData = new byte[idData.Length];
            for (int i = 0; i < idData.Length; i++)
            {
                packedIdData[i] = (byte)(idData[i] ^ timeData[i % timeData.Length]);
            }
            string content = Convert.ToBase64String(packedIdData);
            string escaped = Uri.EscapeDataString(content);
            return escaped;
        }

        // Получить версию приложения
        private Version GetCurrentVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        // Получить хэш данных
        private long GetDataHash()
        {
            // Получение каталога данных
            long hash = 0;
            DirectoryInfo dataDir = new DirectoryInfo(DataDirectory);
            foreach (FileInfo dataFile in dataDir.EnumerateFiles("*.xml"))
            {
                hash ^= dataFile.Length;
            }
            return hash;
        }

        // Пытается считать данные обновления из конфигурационного файла
        private bool TryGetUpdateSettings()
        {
            try
            {
                XDocument config = XDocument.Load(ConfigPath);
                updateHost = config.Descendants(XName.Get("Host")).First().Value;
                CheckUri = new Uri(updateHost + '/' + CheckAction);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private AutoUpdater()
        {
            SuccessfulCheck = false;
            checkEnabled = TryGetUpdateSettings();
        }

        static AutoUpdater()
        {
            ServicePointManager.Expect100Continue = false;
            Instance = new AutoUpdater();
        }
    }
}
