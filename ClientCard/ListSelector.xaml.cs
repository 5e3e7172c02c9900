using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ClientCard.Utils;

namespace ClientCard
{
    /// <summary>
    /// Диалоговое окно, позволяющее выбирать из списка
    /// </summary>
    public partial class ListSelector
    {
        private bool selectedFromList;
        private IList<ListItem> items;

        /// <summary>
        /// Выбранное пользователем значение
        /// </summary>
        public int SelectedValue { get; private set; }

        /// <summary>
        /// Создает новое диалоговое окно
        /// </summary>
        /// <param name="itemsToSelect">Список, из которого можно производить выбор</param>
        public ListSelector(IList<ListItem> itemsToSelect)
        {
            InitializeComponent();
            items = itemsToSelect;
        }

        /// <summary>
        /// Обработчик события открытия окна
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Арументы события</param>
        public void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = items;
            SearchBox.Focus();
        }

        /// <summary>
        /// Обработчик события изменения текста в поле поиска
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Арументы события</param>
        public void SearchBox_TextChanged(object sender, System.EventArgs e)
        {
            // если изменение произошло не из-за выбора
            if (!selectedFromList)
            {
                string query = SearchBox.Text.Trim().ToLower();
                if (query.Length > 0)
                {
                    DataContext = items.Where(it => it.Name.ToLower().Contains(query)).ToList();
                }
                else
                {
                    DataContext = items;
                }
            }
            else
            {
                // сбрасываем в любом случае
                selectedFromList = false;
            }
        }

        /// <summary>
        /// Обработчик нажатия клавиши в поле поиска
        /// </summary>
        /// <param name="sender">Отправитель собятия</param>
        /// <param name="e">Аргументы события</param>
        public void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            // если нажали кнопку вверх/вниз, то переходим в список
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                ItemsList.Focus();
            }
        }

        /// <summary>
        /// Обработчик события выбора значения из списка (через мышку или клавиатуру)
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Арументы события</param>
        public void ItemsList_SelectionChanged(object sender, System.EventArgs e)
        {
            var li = ItemsList.SelectedValue as ListItem;
            if (li != null)
            {
                // TextChanged не возникнет, если текст уже совпадает с выбранным
                selectedFromList = SearchBox.Text != li.Name;
                SearchBox.Text = li.Name;
                SearchBox.Focus();
                SearchBox.SelectAll();
            }
            SelectButton.IsEnabled = li != null;
        }

        /// <summary>
        /// Обработчик события нажатия кнопки "Выбрать"
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Арументы события</param>
        public void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            var li = ItemsList.SelectedValue as ListItem;
            SelectedValue = li.Id;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Обработчик события двойного клика по списку
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Арументы события</param>
        public void ItemsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var fe = e.OriginalSource as FrameworkElement;
            if(fe != null && fe.DataContext != null && ItemsList.SelectedValue is ListItem)
            {
                SelectButton_Click(this, null);
            }
        }
    }
}
