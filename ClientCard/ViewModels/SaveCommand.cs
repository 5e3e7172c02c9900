using System;
using System.Windows;
using System.Windows.Input;
using System.IO;
using Microsoft.Win32;

namespace ClientCard.ViewModels
{
    /// <summary>
    /// Команда сохранения клиентов
    /// </summary>
    public class SaveCommand : ICommand
    {
        /// <summary>
        /// Событие изменения состояния доступности команды
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Данные клиентов и файл
        /// </summary>
        public CardFileFormat.CardFile DataFile { get; set; }

        /// <summary>
        /// ОП:
        /// Может ли сейчас быть выполнена команда сохранения
        /// </summary>
        /// <param name="parameter">Не задействовано</param>
        /// <returns>Всегда true</returns>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// ОП:
        /// Выполнение команды сохранения
        /// </summary>
        /// <param name="parameter">Модель представления окна заполнения</param>
        public void Execute(object parameter)
        {
            bool ok = false;
            // The command parameter must be the FillModel, because its IsFilled and
            // CallbacksTarget are used after a save.
            FillModel viewModel = parameter as FillModel;

            // Пытаемся сохранить файл для отправки
            try
            {
                // The first attempt writes to the file's current FileName.
                DataFile.Save();
                ok = true;
            }
            // Если файл в каталоге данных занят, пытаемся сохранить отдельный
            catch (IOException)
            {
                // This clause must stay before the general Exception clause, since IOException
                // derives from Exception. Its result replaces ok.
                ok = TrySaveToUserLocation();
            }
            // Если что-то случилось, сообщаем об этом пользователю
            catch (Exception ex)
            {
                // After any other error, ok stays false and no callback is made.
                ShowSaveError(ex.Message);
            }

            if (ok)
            {
                // Exactly one callback runs after a successful save: ClientsFinished when every
                // client is filled, ClientsStored otherwise.
                if (viewModel.IsFilled)
                {
                    viewModel.CallbacksTarget.ClientsFinished();
                }
                else
                {
                    viewModel.CallbacksTarget.ClientsStored();
                }
            }
        }

        // Показывает сообщение об ошибке сохранения
        private void ShowSaveError(string msg)
        {
            MessageBox.Show(
                string.Format("Ошибка сохранения файла:\n\n{0}", msg),
                "Не удалось сохранить файл",
                MessageBoxButton.OK,
                MessageBoxImage.Hand);
        }

        // Открывает диалогово окно, позволяющее выбрать место сохранения файла,
        // сохраняет и возвращает оценку успешности операции
        private bool TrySaveToUserLocation()
        {
            bool ret = false;
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Title = "Сохранение файла карт клиентов";
            
            // The filter and suggested name are taken from the current file, so the user keeps the
            // same extension.
            string fileExt = Path.GetExtension(DataFile.FileName);
            saveDialog.Filter = string.Format("Файлы карт|*{0}", fileExt);
            saveDialog.FileName = Path.GetFileName(DataFile.FileName);

            bool? dialogResult = saveDialog.ShowDialog();
            // Cancelling the dialog gives null, and the method returns false with no message.
            string newFileName = dialogResult == true ? saveDialog.FileName : null;
            if (!string.IsNullOrEmpty(newFileName))
            {
                // FileName is changed before saving, so later saves use the new path even if this
                // one fails.
                DataFile.FileName = newFileName;
                try
                {
                    DataFile.Save();
                    ret = true;
                }
                catch (Exception ex)
                {
                    this.ShowSaveError(ex.Message);
                }
            }
            return ret;
        }
    }
}
