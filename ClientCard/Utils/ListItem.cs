namespace ClientCard.Utils
{
    /// <summary>
    /// Элемент Id-описание для списков (школы, разделы и т.п.)
    /// </summary>
    public class ListItem
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Описание
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Аттрибут необходимости сортировки, например, адреса не нужно сортировать,
        /// а категории нужно
        /// </summary>
        public bool Sortable { get; set; }

        /// <summary>
        /// ОП:
        /// Получить имя
        /// </summary>
        /// <returns>Строковое представление заголовка</returns>
        public override string ToString()
        {
            // Returning Name lets lists and combo boxes without an item template show the
            // description.
            return Name;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="id">Идентификатор</param>
        /// <param name="name">Заголовок</param>
        public ListItem(int id, string name)
        {
            // Sortable is not set here, so it stays false unless the caller assigns it.
            Id = id;
            Name = name;
        }
    }

    /// <summary>
    /// Элемент группы (например, отделение + адрес)
    /// </summary>
    public class GroupedListItem : ListItem
    {
        /// <summary>
        /// Название группы
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="id">Идентификатор</param>
        /// <param name="name">Имя или адрес</param>
        /// <param name="groupName">Название группы</param>
        public GroupedListItem(int id, string name, string groupName)
            : base(id, name)
        {
            // Id and Name are set by the base constructor. GroupName is the only extra field.
            GroupName = groupName;
        }
    }
}
