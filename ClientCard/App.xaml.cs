/*
 * Runs the application's startup and shutdown. OnStartup first hooks dispatcher exceptions and
 * asks UpdateIdGatherer for an id, exiting at once if there is none. It then gives the id to the
 * AutoUpdater singleton, subscribes to its two events and starts a check. Next it resolves and
 * loads a card file, waits for the check, runs a data update if one was flagged, and opens
 * CardWindow. The UpdateAvailable handler shares the needToUpdateData flag with
 * TryPerformDataUpdate. Each way the application can end passes its own exit code to Shutdown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using CardFileFormat;
using ClientCard.Utils;
using Microsoft.Win32;

namespace ClientCard
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Exit codes passed to Shutdown, one for each way the application can end early, so a
        /// caller can tell the outcomes apart.
        /// </summary>
        private const int ExitUpdate = 1;
        private const int ExitUnregistered = 5;
        private const int ExitCannotOpen = 10;
        private const int ExitUnhandled = 100;

        /// <summary>
        /// Set only by UpdateAvailable and read only in TryPerformDataUpdate after WaitForCheck, so
        /// the check has had its chance to raise the event first.
        /// </summary>
        private bool needToUpdateData;

        /// <summary>
        /// Показывает ошибку открытия файла карт
        /// </summary>
        /// <param name="text">Текст ошибки</param>
        private void ShowLoadError(string text)
        {
            MessageBox.Show(text,
                "Невозможно загрузить файл", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Предлагает пользователю выбрать подлежащий ввову файл
        /// </summary>
        /// <returns>Имя выбранного пользователем файла</returns>
        private string GetUserSelectedFile()
        {
            var fd = new OpenFileDialog();
            fd.CheckPathExists = true;
            fd.Title = "Открытие файла карт клиентов";
            fd.Filter = string.Format("Файлы карт|*{0};*{1}",
                CardFile.TextExtension, CardFile.EncryptedExtension);
            // The dialog result is not checked; on cancel FileName stays empty, which
            // GetInputCardFile treats as no file chosen.
            fd.ShowDialog();
            return fd.FileName;
        }

        /// <summary>
        /// Возвращает имя файла карт для загрузки
        /// </summary>
        /// <returns>Путь к файлу, null или пустая строка в случае ошибки</returns>
        private string GetInputFileName()
        {
            string filename = null;

            var args = Environment.GetCommandLineArgs();
            // args[0] is the executable path, so args[1] is the first user argument; any further
            // arguments are ignored and the dialog is skipped.
            if (args.Length > 1)
            {
                filename = args[1];
            }
            else
            {
                filename = GetUserSelectedFile();
            }

            return filename;
        }

        /// <summary>
        /// Загружает преобразованный входной файл
        /// </summary>
        /// <returns>Загруженный файл или null в случае ошибки</returns>
        private CardFile GetInputCardFile()
        {
            CardFile card = null;
            var filename = GetInputFileName();
            // A null or empty name shows no message and returns null, which makes OnStartup exit
            // with ExitCannotOpen.
            if (!string.IsNullOrEmpty(filename))
            {
                card = new CardFile(filename);

                // The name is validated before any read is attempted, so a badly named file never
                // reaches Load.
                if (card.IsNameValid)
                {
                    try
                    {
                        card.Load();
                    }
                    catch (Exception e)
                    {
                        ShowLoadError(string.Format("Произошла ошибка загрузки:\n\n{0}", e.Message));
                        card = null;
                    }
                }
                else
                {
                    ShowLoadError("Файл карт имеет неверное имя");
                    card = null;
                }
            }
            return card;
        }

        /// <summary>
        /// Обрабатывает непредвиденную ошибку
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Аргументы события</param>
        private void Application_UnhandledException(object sender, EventArgs e)
        {
            var appName = Path.GetFileNameWithoutExtension(ResourceAssembly.Location);
            // The name is built from the temp path, the executable name and the ticks divided by
            // 1000; for example, ticks of 638000000000000000 give the suffix 638000000000000.
            var logFilename = string.Format("{0}\\{1}_{2}.log",
                Path.GetTempPath(), appName, DateTime.Now.Ticks / 1000);
            // The handler is subscribed only to DispatcherUnhandledException in OnStartup, so the
            // cast is expected to succeed.
            var ea = e as DispatcherUnhandledExceptionEventArgs;
            var text = string.Format("Описание возникшей ошибки:{0}{0}{1}", Environment.NewLine, ea.Exception);
            File.WriteAllText(logFilename, text);

            MessageBox.Show("Произошла непредвиденная ошибка.\nПриложение будет закрыто.",
                "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled stops WPF's default crash, so the application ends
            // through Shutdown with its own exit code.
            ea.Handled = true;
            Shutdown(ExitUnhandled);
        }

        private void UpdateAvailable(object sender, UpdateAvailableEventArgs e)
        {
            if (e.AppUpdateAvailable)
            {
                // Invoke runs the prompt on the UI thread and waits for the user to answer. The
                // return below means a data update is never flagged alongside an application
                // update.
                Dispatcher.Invoke(new Action(() =>
                {
                    var message = "Обнаружено обновление программы.\nНажмите OK для переходу к его скачиванию.";
                    var ans = MessageBox.Show(message,
                        "Доступно обновление", MessageBoxButton.OKCancel, MessageBoxImage.Information);
                    if (ans == MessageBoxResult.OK)
                    {
                        var url = AutoUpdater.Instance.GetAppUpdateUrl();
                        System.Diagnostics.Process.Start(url);
                        Shutdown(ExitUpdate);
                    }
                }));
                return;
            }

            if (e.DataUpdateAvailable)
            {
                needToUpdateData = true;
            }
        }

        private void RegistrationError(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                MessageBox.Show("Ошибка проверки регистрационных данных.\nПриложение будет закрыто",
                    "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(ExitUnregistered);
            }));
        }

        private void TryPerformDataUpdate()
        {
            var updater = AutoUpdater.Instance;
            updater.WaitForCheck();
            if (needToUpdateData)
            {
                updater.UpdateData();
            }
        }

        /// <summary>
        /// Метод, вызываемый автоматически при запуске приложения
        /// </summary>
        /// <param name="e">Аргументы запуска</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Subscribed before anything else, so exceptions on the dispatcher during the rest of
            // startup are logged with the message shown.
            DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Application_UnhandledException);
            base.OnStartup(e);

            var updateIdGatherer = new UpdateIdGatherer();
            var updateId = updateIdGatherer.GetId();
            if (updateId == null)
            {
                MessageBox.Show("Отсутствуют регистрационные данные.\nПриложение будет закрыто",
                    "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(ExitUnregistered);
                // Returning here stops the rest of startup, because Shutdown alone does not end
                // this method.
                return;
            }

            var updater = AutoUpdater.Instance;
            updater.UpdateId = updateId;
            updater.UpdateAvailable += UpdateAvailable;
            updater.RegistrationError += RegistrationError;
            // The check is started before the file is chosen; TryPerformDataUpdate later waits for
            // it to finish.
            updater.CheckUpdates();

            var card = GetInputCardFile();
            if (card != null)
            {
                TryPerformDataUpdate();
                var window = new CardWindow(card);
                window.VersionToShow = updater.AppVersion;
                // The window is marked offline whenever the update check did not succeed.
                window.Offline = !updater.SuccessfulCheck;
                window.Show();
            }
            else
            {
                Shutdown(ExitCannotOpen);
            }
        }
    }
}
