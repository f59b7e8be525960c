/*
 * A prompt page with title, message, icon and button captions held in properties that raise
 * PropertyChanged, so its bindings refresh when they are set. Callers set these strings and await
 * PageClosedTask. The first button tap completes that task, and Result then tells OK (true) from
 * Cancel (false). Text typed into the entry is copied into ValueString as it changes.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DevExpress.XamarinForms.Editors;

namespace FiscalNetMd.PopUps {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PropmptPopUp : ContentPage, System.ComponentModel.INotifyPropertyChanged {
        private String titleString = "";
        private String messageString = "";
        private String iconString = "";
        private String btn_OkString = "";
        private String btn_CancelString = "";

        public bool Result { get; private set; }

        /// <summary>
        /// Created once in the constructor, so a page instance can finish only one prompt; each new
        /// prompt needs a new page.
        /// </summary>
        TaskCompletionSource<bool> tcs { get; set; }

        public Task PageClosedTask => tcs.Task;

        public String TitleString { get { return titleString; } set { titleString = value; this.OnPropertyChanged(); } }
        public String MessageString { get { return messageString; } set { messageString = value; this.OnPropertyChanged(); } }
        public String IconString { get { return iconString; } set { iconString = value; this.OnPropertyChanged(); } }
        public String Btn_OkString { get { return btn_OkString; } set { btn_OkString = value; this.OnPropertyChanged(); } }
        public String Btn_CancelString {
            get { return btn_CancelString; }
            set {
                btn_CancelString = value;
                this.OnPropertyChanged();
                // A null or empty caption hides the cancel button, and setting a caption later
                // does not show it again.
                if (String.IsNullOrEmpty(value))
                    Btn_Cancel.IsVisible = false;
            }
        }
        
        public String ValueString = "";
        public PropmptPopUp() {
            InitializeComponent();
            tcs = new TaskCompletionSource<bool>();
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // The page is set as its own binding context when it appears, so strings set before
            // display are picked up by the bindings.
            this.BindingContext = this;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        void ValueEntry_TextChanged(System.Object sender, System.EventArgs e) {
            // Updated on every edit, so ValueString keeps the last text even when Cancel is
            // tapped.
            ValueString = ValueEntry.Text;
        }

        void Btn_Ok_Clicked(System.Object sender, System.EventArgs e) {
            // Both buttons complete the task with true; Result says which one it was. Only the
            // first tap counts; a tap before the page is gone changes nothing.
            if (tcs.Task.IsCompleted) return;
            Result = true;
            tcs.SetResult(true);
        }

        void Btn_Cancel_Clicked(System.Object sender, System.EventArgs e) {
            if (tcs.Task.IsCompleted) return;
            Result = false;
            tcs.SetResult(true);
        }
    }
}
