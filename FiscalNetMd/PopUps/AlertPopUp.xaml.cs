/*
 * A modal alert page that binds its title, message, icon and button texts to itself and reports
 * the user's choice through a task. A caller sets the string properties, shows the page, then
 * awaits PageClosedTask. Whichever button is pressed first completes that task, and Result tells
 * which one it was. The cancel button is hidden whenever its text is empty.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FiscalNetMd.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertPopUp : ContentPage, INotifyPropertyChanged
    {
        #region Propriedades Privadas
        string titleString = "";
        string messageString = "";
        string iconString = "";
        string btn_OkString = "";
        string btn_CancelString = "";

        #endregion

        #region Propriedades Publicas
        public bool Result { get; private set; }

        /// <summary>
        /// Created in the constructor and completed by the first button press; later presses return
        /// early because SetResult would throw on an already completed task.
        /// </summary>
        private TaskCompletionSource<bool> tcs { get; set; }

        /// <summary>
        /// Always completes with true, even on cancel, so callers must read Result rather than the
        /// task's value.
        /// </summary>
        public Task PageClosedTask => tcs.Task;

        public string TitleString
        {
            get
            {
                return titleString;
            }
            set
            {
                titleString = value;

                OnPropertyChanged();
            }
        }

        public string MessageString
        {
            get
            {
                return messageString;
            }
            set
            {
                messageString = value;

                OnPropertyChanged();
            }
        }

        public string IconString
        {
            get
            {
                return iconString;
            }
            set
            {
                iconString = value;

                OnPropertyChanged();
            }
        }

        public string Btn_OkString
        {
            get
            {
                return btn_OkString;
            }
            set
            {
                btn_OkString = value;

                OnPropertyChanged();
            }
        }

        public string Btn_CancelString
        {
            get
            {
                return btn_CancelString;
            }
            set
            {
                btn_CancelString = value;

                OnPropertyChanged();

                // Hides the button as soon as the text is cleared; OnAppearing repeats the check
                // so text set before the page appears also decides visibility.
                if (string.IsNullOrEmpty(value))
                {
                    Btn_Cancel.IsVisible = false;
                }
            }
        }

        public string ValueString = "";
        #endregion

        #region Comandos 
        public AlertPopUp()
        {
            InitializeComponent();

            tcs = new TaskCompletionSource<bool>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Binding the page to itself lets the XAML read the string properties above, and their
            // setters raise PropertyChanged when they change later.
            this.BindingContext = this;

            if (string.IsNullOrEmpty(Btn_CancelString))
                Btn_Cancel.IsVisible = false;
            else
                Btn_Cancel.IsVisible = true;
        }

        private void Btn_Ok_Clicked(object sender, EventArgs e)
        {
            if (this.tcs.Task.IsCompleted)
                return;

            Result = true;
            this.tcs.SetResult(true);
        }

        private void Btn_Cancel_Clicked(object sender, EventArgs e)
        {
            if (this.tcs.Task.IsCompleted)
                return;

            // Result is set before SetResult so code resumed by the awaited task already sees the
            // final value.
            Result = false;
            this.tcs.SetResult(true);
        }

        #endregion

        #region PropertyChangedEventHandler
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, for example "TitleString" when
        /// called from that setter.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged is null)
            {
                return;
            }

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
