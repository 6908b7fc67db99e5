/*
 * Holds the installer's shared state as dependency properties that pages can bind to: progress,
 * install folders, an error message, and SteamVR and service check flags. It also derives
 * bAnyServiceSelected. Each ServiceSelectedModel added to serviceSelectedModels gets a
 * PropertyChanged handler, and each one removed loses it. Any collection change, or any change to
 * an item's bSelected, recounts the selected items. The flag is true when at least one item is
 * selected and false otherwise, including for an empty collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using EvlaNo.Model;

namespace EvlaNo.ViewModel
{
    /// <summary>
    /// As a DependencyObject it may only be read and written on the thread that created it, so
    /// values must be set from that thread, for example through its Dispatcher.
    /// </summary>
    public class MainWindowViewModel : DependencyObject
    {
        /// <summary>
        /// The default collection in this metadata is a single instance, shared as the default by
        /// every MainWindowViewModel that never assigns its own.
        /// </summary>
        public static readonly DependencyProperty serviceSelectedModelsProperty =
            DependencyProperty.Register(
                " serviceSelectedModels",
                typeof(ObservableCollection<ServiceSelectedModel>),
                typeof(MainWindowViewModel),
                new PropertyMetadata(new ObservableCollection<ServiceSelectedModel>())
                );

        /// <summary>
        /// Bound by the progress bars on PreparingPage and InstallProcessingPage; starts at 0.
        /// </summary>
        public static readonly DependencyProperty nProgressProperty =
            DependencyProperty.Register(
                "nProgress",
                typeof(int),
                typeof(MainWindowViewModel),
                new PropertyMetadata(0)
                );

        public static readonly DependencyProperty strInstallFolderProperty =
            DependencyProperty.Register(
                "strInstallFolder",
                typeof(string),
                typeof(MainWindowViewModel),
                new PropertyMetadata(string.Empty)
                );

        public static readonly DependencyProperty strSelectInstallFolderProperty =
            DependencyProperty.Register(
                "strSelectInstallFolder",
                typeof(string),
                typeof(MainWindowViewModel),
                new PropertyMetadata(string.Empty)
                );

        public static readonly DependencyProperty strErrorMsgProperty =
            DependencyProperty.Register(
                "strErrorMsg",
                typeof(string),
                typeof(MainWindowViewModel),
                new PropertyMetadata(string.Empty)
                );

        public static readonly DependencyProperty bUserConfirmSkipSteamVRCheckProperty =
            DependencyProperty.Register(
                "bUserConfirmSkipSteamVRCheck",
                typeof(bool),
                typeof(MainWindowViewModel),
                new PropertyMetadata(false)
                );

        public static readonly DependencyProperty SteamVRcheckStackVisibilityProperty =
            DependencyProperty.Register(
                "SteamVRcheckStackVisibility",
                typeof(Visibility),
                typeof(MainWindowViewModel),
                new PropertyMetadata(Visibility.Hidden)
                );

        public static readonly DependencyProperty bServiceCheckResultProperty =
            DependencyProperty.Register(
                "bServiceCheckResult",
                typeof(bool),
                typeof(MainWindowViewModel),
                new PropertyMetadata(false)
                );

        /// <summary>
        /// A derived value kept current by the two handlers below; a value set directly is
        /// overwritten at the next collection or selection change.
        /// </summary>
        public static readonly DependencyProperty bAnyServiceSelectedProperty =
            DependencyProperty.Register(
                "bAnyServiceSelected",
                typeof(bool),
                typeof(MainWindowViewModel),
                new PropertyMetadata(false)
                );

        /// <summary>
        /// Only the collection present at construction is watched. A collection assigned later
        /// through the setter gets no CollectionChanged handler, and items already in the
        /// collection get no PropertyChanged handler.
        /// </summary>
        public MainWindowViewModel()
        {
            //註冊當CollectionChanged事件時──抓取最新resluts
            this.serviceSelectedModels.CollectionChanged += ServiceSelectedModels_CollectionChanged;
        }

        /// <summary>
        /// Example: with items whose bSelected values are false and true, the flag is true.
        /// Removing the true item detaches its handler, and the recount sets the flag to false.
        /// </summary>
        private void ServiceSelectedModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //新增了item時,註冊PropertyChanged
            if (e.NewItems != null)
            {
                foreach (ServiceSelectedModel item in e.NewItems)
                {
                    item.PropertyChanged += ServiceSelectedModel_PropertyChanged;
                }
            }
            //移除了item時,解除PropertyChanged
            if (e.OldItems != null)
            {
                foreach (ServiceSelectedModel item in e.OldItems)
                {
                    // Detaching keeps a removed item from changing the flag if it is selected
                    // later.
                    item.PropertyChanged -= ServiceSelectedModel_PropertyChanged;
                }
            }

            if (this.serviceSelectedModels.Where(p => p.bSelected == true).Count<ServiceSelectedModel>() > 0)
            {
                this.bAnyServiceSelected = true;
            }
            else
            {
                this.bAnyServiceSelected = false;
            }
        }

        private void ServiceSelectedModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to any other property of an item leave the flag alone.
            if (e.PropertyName == "bSelected")
            {
                //有任一選項更改時,update result值
                if (this.serviceSelectedModels.Where(p => p.bSelected == true).Count<ServiceSelectedModel>() > 0)
                {
                    this.bAnyServiceSelected = true;
                }
                else
                {
                    this.bAnyServiceSelected = false;
                }
            }
        }

        /// <summary>
        /// Bindings read the dependency property directly, so logic added to these setters does not
        /// run when WPF changes the value.
        /// </summary>
        public ObservableCollection<ServiceSelectedModel> serviceSelectedModels
        {
            get { return (ObservableCollection<ServiceSelectedModel>)GetValue(serviceSelectedModelsProperty); }
            set { SetValue(serviceSelectedModelsProperty, value); }
        }

        public int nProgress
        {
            get { return (int)GetValue(nProgressProperty); }
            set { SetValue(nProgressProperty, value); }
        }

        public string strInstallFolder
        {
            get { return (string)GetValue(strInstallFolderProperty); }
            set { SetValue(strInstallFolderProperty, value); }
        }

        public string strSelectInstallFolder
        {
            get { return (string)GetValue(strSelectInstallFolderProperty); }
            set { SetValue(strSelectInstallFolderProperty, value); }
        }

        public string strErrorMsg
        {
            get { return (string)GetValue(strErrorMsgProperty); }
            set { SetValue(strErrorMsgProperty, value); }
        }

        public bool bUserConfirmSkipSteamVRCheck
        {
            get { return (bool)GetValue(bUserConfirmSkipSteamVRCheckProperty); }
            set { SetValue(bUserConfirmSkipSteamVRCheckProperty, value); }
        }
        
        public Visibility SteamVRcheckStackVisibility
        {
            get { return (Visibility)GetValue(SteamVRcheckStackVisibilityProperty); }
            set { SetValue(SteamVRcheckStackVisibilityProperty, value); }
        }

        public bool bServiceCheckResult
        {
            get { return (bool)GetValue(bServiceCheckResultProperty); }
            set { SetValue(bServiceCheckResultProperty, value); }
        }

        public bool bAnyServiceSelected
        {
            get { return (bool)GetValue(bAnyServiceSelectedProperty); }
            set { SetValue(bAnyServiceSelectedProperty, value); }
        }
    }
}
