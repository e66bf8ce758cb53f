using System.ComponentModel;

namespace DorroVan.Projects
{
    /// <summary>
    /// GUI options of the main window: the device list sort column (a column header name, which is
    /// also the DeviceDescriptor property sorted on) and its direction.
    /// </summary>
    public class ProjectData : INotifyPropertyChanged
    {
        private string m_orderingColumn = string.Empty;
        private ListSortDirection m_orderingDirection = ListSortDirection.Ascending;

        public event PropertyChangedEventHandler PropertyChanged;

        public string OrderingColumn
        {
            get { return m_orderingColumn; }
            set
            {
                m_orderingColumn = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OrderingColumn"));
            }
        }

        public ListSortDirection OrderingDirection
        {
            get { return m_orderingDirection; }
            set
            {
                m_orderingDirection = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OrderingDirection"));
            }
        }
    }
}
