/*
 * Drives the main page's tab bar and content area. Load builds three tabs (home, settings, log)
 * with home active, sets the connection label from whether a fiscal driver exists, creates the
 * PageChange command and shows the home view. PageChange deactivates the current tab, activates
 * the chosen one and replaces the content of the page's LazyView container with a lazily loaded
 * view of the chosen type. TabbItems holds each tab's title, target view type and active flag, and
 * switches its Icon between the active and inactive icons whenever Active is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using FiscalNetMd.ViewModels;
using Xamarin.Forms;
using FiscalNetMd.Views;
using FiscalNetMd.Language;
using FiscalNetMd.Utils;

namespace FiscalNetMd.Bindings
{
    public class MainPageBinding: System.ComponentModel.INotifyPropertyChanged
    {
        private bool connected;
        private Command pageChange;

        /// <summary>
        /// Replaced wholesale in Load; the setter raises Pages so bindings pick up the new
        /// collection.
        /// </summary>
        ObservableCollection<TabbItems> pages = new ObservableCollection<TabbItems>();

        public ObservableCollection<TabbItems> Pages
        {
            get { return pages; }
            set { pages = value; OnPropertyChanged("Pages"); }
        }
       /// <summary>
       /// Set only from a non-null constructor argument. Both the command and the end of Load reach
       /// LazyView through it.
       /// </summary>
       private MainPage Page;
        
        public bool Connected { get { return connected; }
            set { connected = value; OnPropertyChanged("Connected");
               // Serial follows Connected: the equipment serial from settings when true, the
               // localized disconnected text when false.
               Serial= value ?AppSettings.SerialEchipament: AppResource.Disconnected;
            }
        }
        /// <summary>
        /// Starts as the disconnected text, matching Connected's default of false before Load runs.
        /// </summary>
        String serial = AppResource.Disconnected;
        public String Serial { get { return serial; } set { serial = value; OnPropertyChanged("Serial"); } }
        public Command PageChange { get { return pageChange; } set { pageChange = value;OnPropertyChanged("PageChange"); } }
        
        public MainPageBinding(MainPage p)
        {
            Load(p);
        }

        /// <summary>
        /// async void started by the constructor. It runs synchronously up to the await on the home
        /// view load, so Pages, Connected and PageChange are assigned before the constructor
        /// returns.
        /// </summary>
        private async void Load(MainPage p)
        {
            if(p!=null) {
                Page = p;
            }
            Pages = new ObservableCollection<TabbItems>(new[]
            {
                new TabbItems() {
                    // In each initializer Active is assigned after both icons, so the ChangeState
                    // call in its setter picks the right one: the home tab's Icon ends as the
                    // active icon and the others end with their inactive icon.
                    Title = AppResource.HomeBtn,
                    Icon= App.Current.Resources["HomeIconActive"] as string,
                    ActiveIcon= App.Current.Resources["HomeIconActive"] as string,
                    InactiveIcon= App.Current.Resources["HomeIconInactive"] as string,
                    Page= typeof(HomeView),
                    Active =true},
                new TabbItems() {
                    Title = AppResource.SettingsBtn,
                    Icon= App.Current.Resources["SettingsIconInactive"] as string,
                    ActiveIcon= App.Current.Resources["SettingsIconActive"] as string,
                    InactiveIcon= App.Current.Resources["SettingsIconInactive"] as string,
                    Page= typeof(SettingView),
                    Active =false},
                new TabbItems() {
                    Title = AppResource.LogBtn,
                    Icon= App.Current.Resources["LogIconInactive"] as string,
                    ActiveIcon= App.Current.Resources["LogIconActive"] as string,
                    InactiveIcon= App.Current.Resources["LogIconInactive"] as string,
                    Page= typeof(LogView),
                    Active =false},
            });
            // True exactly when a fiscal driver object is present at load time; later driver
            // changes are not picked up here.
            Connected =AppSettings.FiscalDriver!=null;

            // The command parameter is expected to be the tapped TabbItems.
            PageChange = new Command(async (x) => {
                TabbItems tab = x as TabbItems;
                // Load and this command each leave only one tab active, so the first active tab is
                // the current one.
                var activeTab = Pages.FirstOrDefault(y => y.Active);
                if (activeTab != null)
                {
                    // Tapping the tab whose view is already shown returns here, so that view is
                    // not rebuilt.
                    if (activeTab.Page == tab.Page)
                        return;
                    activeTab.Active = false;
                }
                tab.Active = true;
                // Clearing first keeps a single view in the container; a tab whose Page type
                // matches none of the three branches leaves it empty.
                Page.LazyView.Children.Clear();
             if (tab.Page == typeof(HomeView))
                {
                    MyLazyView<HomeView> view = new MyLazyView<HomeView> { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                    Page.LazyView.Children.Add(view);
                    // Layout is forced after the view finishes loading so the page is re-measured
                    // with its new content.
                    await view.LoadViewAsync();
                    Page.ForceLayout();
                }
                else if (tab.Page == typeof(LogView))
                {
                    MyLazyView<LogView> view = new MyLazyView<LogView> { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                    Page.LazyView.Children.Add(view);
                    await view.LoadViewAsync();
                    Page.ForceLayout();
                }
                else if (tab.Page == typeof(SettingView))
                {
                    MyLazyView<SettingView> view = new MyLazyView<SettingView> { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                    Page.LazyView.Children.Add(view);
                    await view.LoadViewAsync();
                    Page.ForceLayout();
                }
            });
            // The initial content repeats the home branch of PageChange, matching the home tab
            // being active.
            MyLazyView<HomeView> homeView = new MyLazyView<HomeView> { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            Page.LazyView.Children.Add(homeView);
            await homeView.LoadViewAsync();
            Page.ForceLayout();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
    public class TabbItems : System.ComponentModel.INotifyPropertyChanged
    {
        
        private string title = "";

        public string Title
        {
            get { return title; }
            set { title = value;OnPropertyChanged("Title"); }
        }
        string icon="";

        public string Icon
        {
            get { return icon; }
            set { icon = value;OnPropertyChanged("Icon"); }
        }
        Type page;

        public Type Page
        {
            get { return page; }
            set { page = value;OnPropertyChanged("Page"); }
        }
        bool active = false;

        public bool Active
        {
            get { return active; }
            // ChangeState runs after the Active notification, so listeners see Active change
            // before Icon does.
            set { active = value;OnPropertyChanged("Active");ChangeState(); }
        }
       public  string ActiveIcon { get; set; }
        public string InactiveIcon { get; set; }

        /// <summary>
        /// Copies the icon for the current state into Icon, which raises Icon's change; a null
        /// ActiveIcon or InactiveIcon gives a null Icon.
        /// </summary>
        public void ChangeState()
        {
            if (Active)
                Icon = ActiveIcon;
            if (!Active)
                Icon = InactiveIcon;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
