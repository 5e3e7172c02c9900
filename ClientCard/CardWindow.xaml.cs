using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using ClientCard.Utils;
using ClientCard.ViewModels;
using CardFileFormat;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ClientCard
{
    /// <summary>
    /// Основное окно ввода данных
    /// </summary>
    public partial class CardWindow : ICallbacks
    {
        /// <summary>
        /// Appended to every area and district XPath filter, so items with this id stay visible
        /// whatever city or area is selected.
        /// </summary>
        private const int OtherItemId = 999;
        /// <summary>
        /// References are populated only once this many distinct root element names have been
        /// collected from providers with absolute sources.
        /// </summary>
        private const int NeedToRebindCount = 3;

        /// <summary>
        /// Keyed by document root element name, so reloading the same document overwrites its entry
        /// instead of raising the count.
        /// </summary>
        private Dictionary<string, XmlDataProvider> reboundSources;

        private Client CurrentClient
        {
            get
            {
                // Null when nothing is selected; the selector handlers below require a selected
                // client.
                return ClientsList.SelectedValue as Client;
            }
        }
        
        /// <summary>
        /// Версия приложения, отображаемая в заголовке
        /// </summary>
        public string VersionToShow { get; set; }
        /// <summary>
        /// Признак, что данные загружены из локального кэша и могут быть неактуальны
        /// </summary>
        public bool Offline { get; set; }

        #region ICallbacks impl
        /// <summary>
        /// Сообщить об успешном сохранении данных
        /// </summary>
        public void ClientsStored()
        {
            MessageBox.Show("Данные сохранены",
                "Сохранено", MessageBoxButton.OK, MessageBoxImage.Information);
            Close();
        }

        /// <summary>
        /// Сообщить об успешном сохранении и заполнении данных
        /// </summary>
        public void ClientsFinished()
        {
            MessageBox.Show("Данные сохранены и готовы к отправке",
                "Готово", MessageBoxButton.OK, MessageBoxImage.Information);
            Close();
        }

        /// <summary>
        /// Клиент удален из списка
        /// </summary>
        /// <param name="index">Индекс удаленного клиента</param>
        public void ClientRemovedAtIndex(int index)
        {
            // Moves to the next client when one exists, otherwise to the previous; with index 0
            // and no later item this sets -1 and clears the selection.
            if (index < ClientsList.Items.Count - 1)
            {
                ClientsList.SelectedIndex = index + 1;
            }
            else
            {
                ClientsList.SelectedIndex = index - 1;
            }
        }

        #endregion

        /// <summary>
        /// Принудительно обновляет связанные фильтры
        /// </summary>
        private void ForceUpdateFilters()
        {
            // Order matters: the city handler rebuilds the area source and clears districts, so
            // the area value must be re-read before the area handler rebinds districts.
            CitiesList_SelectionChanged(this, null);
            var abe = AreasList.GetBindingExpression(Selector.SelectedValueProperty);
            abe.UpdateTarget();
            AreasList_SelectionChanged(ClientsList, null);
            var dbe = DistrictsList.GetBindingExpression(Selector.SelectedValueProperty);
            // Checked for null, unlike the area binding above.
            if (dbe != null)
            {
                dbe.UpdateTarget();
            }
        }

        private void FilterXPath(ComboBox combo, string expr, int arg)
        {
            var b = new Binding()
            {
                XPath = string.Format(expr, arg, OtherItemId)
            };
            combo.SetBinding(ItemsControl.ItemsSourceProperty, b);
        }
        
        /// <summary>
        /// Обработчик изменения выбранного клиента
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Арументы события</param>
        private void ClientsList_SelectionChanged(object sender, System.EventArgs e)
        {
            if (CitiesList != null)
            {
                // Forces a city when the client has none, so the area filter has an id to use.
                if (CitiesList.SelectedIndex < 0)
                {
                    CitiesList.SelectedIndex = 0;
                }
                ForceUpdateFilters();
            }
        }

        /// <summary>
        /// Обработчик изменения выбранного города
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Арументы события</param>
        private void CitiesList_SelectionChanged(object sender, System.EventArgs e)
        {
            if (CitiesList.SelectedValue != null)
            {
                // int.Parse throws if the selected value is not an integer.
                var cityId = int.Parse(CitiesList.SelectedValue.ToString());
                FilterXPath(AreasList, "//*/Area[@CityId={0} or @CityId={1}]", cityId);
            }
            // Districts are cleared on every city change, even without a selected city; only the
            // area handler fills them again.
            DistrictsList.ItemsSource = null;
        }

        /// <summary>
        /// Обработчик изменения выбранного района
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Арументы события</param>
        private void AreasList_SelectionChanged(object sender, System.EventArgs e)
        {
            if (AreasList.SelectedValue != null)
            {
                var areaId = int.Parse(AreasList.SelectedValue.ToString());
                FilterXPath(DistrictsList, "//*/District[@AreaId={0} or @AreaId={1}]", areaId);
            }
        }

        /// <summary>
        /// Обработчик события выбора школы
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Арументы события</param>
        public void SchoolSelector_Click(object sender, RoutedEventArgs e)
        {
            var window = new ListSelector(References.Schools);
            // Only a true dialog result applies the choice; cancelling leaves the client
            // unchanged.
            if(window.ShowDialog().Value)
            {
                CurrentClient.SchoolId = window.SelectedValue;
            }
        }

        /// <summary>
        /// Обработчик события выбора категории
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Арументы события</param>
        public void CategorySelector_Click(object sender, RoutedEventArgs e)
        {
            // The result replaces the client's whole category list.
            var window = new ListMultiSelector(References.Categories, CurrentClient.CategoryIds);
            if (window.ShowDialog().Value)
            {
                CurrentClient.CategoryIds = window.SelectedValues;
            }
        }

        /// <summary>
        /// Обработчик события загрузки окна
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Арументы события</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as FillModel;
            // The XAML title is a format string: {0} gets the download date as dd.MM.yyyy HH:mm,
            // {1} the version.
            var fileDownloadText = vm.FileDownloadDate.ToString("dd.MM.yyyy HH:mm");
            Title = string.Format(Title, fileDownloadText, VersionToShow);
            if (Offline)
            {
                Title += " (оффлайн)";
            }
        }

        /// <summary>
        /// Загружает данные из файлов в каталоге или произвольного расположения
        /// </summary>
        /// <param name="sender">Провайдер данных</param>
        /// <param name="e">Аргументы события</param>
        private void XmlDataProvider_DataChanged(object sender, System.EventArgs e)
        {
            var dataDir = References.DataDirectory;
            var provider = sender as XmlDataProvider;
            var source = provider.Source;
            // A relative source is rebuilt under the data directory and loaded synchronously; the
            // new Source raises DataChanged again, which then takes the absolute branch.
            if (!source.IsAbsoluteUri)
            {
                provider.IsAsynchronous = false;
                // E.g. source "refs\a.xml" with data directory D becomes "D\refs\a.xml".
                var fullName = dataDir + @"\" + provider.Source;
                provider.Source = new Uri(fullName); 
            }
            else
            {
                string name = provider.Document.DocumentElement.Name;
                reboundSources[name] = provider;
                // Uses ==, so this runs when the third document arrives and again on any later
                // reload, since overwriting keeps the count at three.
                if (reboundSources.Count == NeedToRebindCount)
                {
                    PopulateReferences();
                    RefreshReferenceBindings();
                }
            }
        }

        /// <summary>
        /// Заполняет главный справочник из провайдеров данных
        /// </summary>
        private void PopulateReferences()
        {
            // Resource keys must match those declared in XAML; a missing key throws.
            var schoolsData = FindResource("SchoolsData") as XmlDataProvider;
            References.PopulateSchools(schoolsData);

            var categoriesData = FindResource("SocialData") as XmlDataProvider;
            References.PopulateCategories(categoriesData);
        }

        /// <summary>
        /// Перезагружает данные, связанные с элементами справочника
        /// </summary>
        private void RefreshReferenceBindings()
        {
            // Re-read so the school and category boxes reflect the newly populated references.
            School.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            Categories.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }

        /// <summary>
        /// Загружает список внутренних адресов
        /// </summary>
        private void BindDepAddresses()
        {
            References.LoadDepAddresses();

            // Addresses are grouped by their GroupName property.
            var view = new ListCollectionView(References.Addresses);
            var description = new PropertyGroupDescription("GroupName");
            view.GroupDescriptions.Add(description);

            Addresses.ItemsSource = view;
        }
        
        /// <summary>
        /// Инициализирует окно ввода данными из файла
        /// </summary>
        /// <param name="dataFile">Файл с данными</param>
        public CardWindow(CardFile dataFile)
        {
            // DataContext is set before InitializeComponent so XAML bindings resolve against the
            // model.
            var vm = new FillModel(dataFile);
            vm.CallbacksTarget = this;
            this.DataContext = vm;

            // Must exist before InitializeComponent, since providers declared in XAML can raise
            // DataChanged during it.
            reboundSources = new Dictionary<string, XmlDataProvider>();
            InitializeComponent();

            BindDepAddresses();
        }
    }
}
