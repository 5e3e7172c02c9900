using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ClientCard.Utils;

namespace ClientCard
{
    /// <summary>
    /// Окно выбора по списку с множественным выбором
    /// </summary>
    public partial class ListMultiSelector
    {
        private class SelectableItem : INotifyPropertyChanged
        {
            private bool selected;

            public int Id { get; set; }
            public string Name { get; set; }
            public bool Selected
            {
                get
                {
                    return selected;
                }
                set
                {
                    selected = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        private IList<SelectableItem> items;

        /// <summary>
        /// Выбранные пользователем значения
        /// </summary>
        public List<int> SelectedValues { get; private set; }

        /// <summary>
        /// Создает экземпляр немодального окна
        /// </summary>
        /// <param name="itemsToSelect">Элементы, из которых можно выбрать</param>
        /// <param name="selected">Предварительно выбранные элементы</param>
        public ListMultiSelector(IList<ListItem> itemsToSelect, IList<int> selected)
        {
            items = itemsToSelect.Select(
                it => new SelectableItem()
                {
                    Id = it.Id,
                    Name = it.Name,
                    Selected = selected.Contains(it.Id)
                }).ToList();
            InitializeComponent();
        }

        /// <summary>
        /// Обработчик события загрузки окна
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Арументы события</param>
        public void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = items;
            CheckBox_Checked(this, null);
        }

        /// <summary>
        /// Обработчик изменения отметки элемента списка
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Арументы события</param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SelectButton.IsEnabled = items.Any(it => it.Selected);
        }

        /// <summary>
        /// Обработчик события нажатия на кнопку "Выбрать"
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Арументы события</param>
        public void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedValues = items.Where(it => it.Selected).Select(it => it.Id).ToList();
            DialogResult = true;
            Close();
        }
    }
}
