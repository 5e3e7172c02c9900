/*
 * Holds the lookup lists the UI reads statically: schools, training categories and department
 * addresses. Schools and Categories are rebuilt from an XmlDataProvider document by one shared
 * parser, and Addresses from departments.xml in the data directory. Each list stays null until its
 * Populate or Load method runs, and each call replaces it outright. AutoUpdater writes downloaded
 * data files under the same DataDirectory.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows.Data;
using System.Xml.Linq;

namespace ClientCard.Utils
{
    /// <summary>
    /// Данные связных таблиц из базы данных
    /// </summary>
    public static class References
    {
        /// <summary>
        /// Каталог с данными приложения
        /// </summary>
        public static string DataDirectory
        {
            get
            {
                // CommonApplicationData is machine-wide, so every Windows user of the machine
                // shares one data directory.
                const Environment.SpecialFolder folder = Environment.SpecialFolder.CommonApplicationData;
                string commonFolder = Environment.GetFolderPath(folder);
                return Path.Combine(commonFolder, "ClientCard");
            }
        }
        
        /// <summary>
        /// Список школ
        /// </summary>
        public static List<ListItem> Schools { get; private set; }

        /// <summary>
        /// Список категорий обучения
        /// </summary>
        public static List<ListItem> Categories { get; private set; }

        /// <summary>
        /// Адреса ТО и их принадлежность к отделению
        /// </summary>
        public static List<GroupedListItem> Addresses { get; private set; }

        /// <summary>
        /// Задать список допустимых значений для школ
        /// </summary>
        /// <param name="data">Данные из конфигурации программы, ссылка на DataContext</param>
        public static void PopulateSchools(XmlDataProvider data)
        {
            Schools = GetItemsFromXml(data, "Schools");
        }

        /// <summary>
        /// Задать список допустимых значений для категорий
        /// </summary>
        /// <param name="data">Данные из конфигурации программы, ссылка на DataContext</param>
        public static void PopulateCategories(XmlDataProvider data)
        {
            Categories = GetItemsFromXml(data, "Categories");
        }

        /// <summary>
        /// Загрузить ресурс адресов ТО
        /// </summary>
        public static void LoadDepAddresses()
        {
            string depPath = Path.Combine(DataDirectory, "Data", "departments.xml");
            XDocument depDoc = XDocument.Load(depPath);
            Addresses = new List<GroupedListItem>();
            // A placeholder with id 0 goes first, so the list opens with the prompt text.
            Addresses.Add(new GroupedListItem(0, String.Empty, "- Выберите адрес ТО -"));
            IEnumerable<XElement> deps = depDoc.Descendants(XName.Get("Department"));
            foreach (XElement dep in deps)
            {
                // A Department without a Name element, or an Address without a numeric Id
                // attribute, makes this method throw.
                string depName = dep.Element(XName.Get("Name")).Value;
                // Descendants finds Address elements at any depth under the department.
                IEnumerable<XElement> addrs = dep.Descendants(XName.Get("Address"));
                foreach (XElement addr in addrs)
                {
                    XName idName = XName.Get("Id");
                    int addrId = int.Parse(addr.Attribute(idName).Value);
                    string addrName = addr.Value;
                    GroupedListItem gli = new GroupedListItem(addrId, addrName, depName);
                    Addresses.Add(gli);
                }
            }
        }

        // Вся обработка XML выполняется здесь
        private static List<ListItem> GetItemsFromXml(XmlDataProvider provider, string rootNode)
        {
            // fixedItem only receives the TryParse result inside the lambda.
            bool fixedItem;
            XDocument doc = XDocument.Parse(provider.Document.OuterXml);
            // Only the first element named rootNode is used; if none exists, indexing the empty
            // array throws.
            XElement rootElement = doc.Descendants(XName.Get(rootNode)).ToArray()[0];
            bool allSortable = rootElement.Attribute(XName.Get("Fixed")) == null;
            IEnumerable<ListItem> items = rootElement.Elements()
                .Select<XElement, ListItem>(el => new ListItem(
                    int.Parse(el.Attribute(XName.Get("Id")).Value),
                    el.Value)
                {
                    // An item stays sortable unless its Fixed attribute parses as true;
                    // Fixed="yes" or Fixed="false" leaves it sortable.
                    Sortable = el.Attribute(XName.Get("Fixed")) == null
                    || !bool.TryParse(el.Attribute(XName.Get("Fixed")).Value, out fixedItem)
                    || !fixedItem
                });
            // When the root has no Fixed attribute, fixed items keep document order and come
            // first, then the rest sorted by Name: A (fixed), C, B gives A, B, C. Otherwise
            // document order is kept.
            IEnumerable<ListItem> result = allSortable
                ? items.Where(it => !it.Sortable)
                    .Union(items.Where(it => it.Sortable)
                        .OrderBy(it => it.Name))
                : items;

            return result.ToList();
        }
    }
}
