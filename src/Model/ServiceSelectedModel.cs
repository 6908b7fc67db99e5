using System.ComponentModel;

namespace EvlaNo.Model
{
    /// <summary>
    /// One service in the installer's list. MainWindowViewModel listens for "bSelected" to keep
    /// bAnyServiceSelected up to date, and the service list binds to the properties.
    /// </summary>
    public class ServiceSelectedModel : INotifyPropertyChanged
    {
        public enum ServiceType
        {
            None,
            Service_VBS,
            Service_Desk,
            Service_OETTracker
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool m_bSelected = false;

        public bool bSelected
        {
            get { return m_bSelected; }
            set
            {
                m_bSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("bSelected"));
            }
        }

        public bool bMustInstall { get; set; }
        public string strServiceName { get; set; }
        public string strServiceShowName { get; set; }
        public ServiceType eServiceType { get; set; }
    }
}
