/*
 * A page for picking a date range, exporting fiscal XML files for that range through the fiscal
 * driver, and sharing the resulting zip. The export button shows a busy popup and runs the driver
 * export on a background task. It then hides the popup and, on success, shows the driver's message
 * and opens the share sheet for a zip in the export folder named from the same dates. Errors
 * raised while sharing go to App Center Crashes.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FiscalNetMd.Models;
using FiscalNetMd.Interfaces;
using FiscalNetMd.Utils;
using FiscalNetMd.Language;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using System.Threading.Tasks;

namespace FiscalNetMd.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExportXml : ContentPage
    {
        /// <summary>
        /// Opens with the range preset to the whole previous calendar month, for example on 15 Jan
        /// 2024 it runs from 01/12/2023 to 31/12/2023.
        /// </summary>
        public ExportXml()
        {
            InitializeComponent();

            int firstDay = 1;
            int previosMonth = (DateTime.Now.Month == 1) ? (12) : (DateTime.Now.Month - 1);
            int previosYear = (DateTime.Now.Month == 1) ? (DateTime.Now.Year - 1) : DateTime.Now.Year;
            int lastDay = DateTime.DaysInMonth(previosYear, previosMonth);
    
            FromDate.Date = new DateTime(previosYear, previosMonth, firstDay);
            ToDate.Date = new DateTime(previosYear, previosMonth, lastDay);
        }

        private async void Btn_Export_Clicked(object sender, EventArgs e)
        {
            IMessage message = DependencyService.Get<IMessage>();

            // Both ends are widened to whole days, so picking 01/12 to 31/12 covers 01/12 00:00:00
            // through 31/12 23:59:59.
            DateTime DeLa = new DateTime(FromDate.Date.Year, FromDate.Date.Month, FromDate.Date.Day, 0, 0, 0);
            DateTime PanaLa = new DateTime(ToDate.Date.Year, ToDate.Date.Month, ToDate.Date.Day, 23, 59, 59);

            ActivityPopup.IsVisible = true;
            ActivityIndicator.Title = AppResource.ExprotActivityTitle;
            ActivityIndicator.TextSize = 18;
            ActivityIndicator.AnimationType = Syncfusion.SfBusyIndicator.XForms.AnimationTypes.CircularMaterial;

            // Awaiting briefly yields to the UI loop, so the popup can appear before the export
            // starts.
            await Task.Delay(50);
            // This starts as a failure, so nothing is shared unless the export assigns a
            // successful result.
            OperationResult result = new OperationResult(false, "", "", null);
            await Task.Run(async () =>
            {                   
                result = await AppSettings.FiscalDriver.ExportAnafFiles(DeLa, PanaLa, AppSettings.ExportFolder);
            });

            ActivityPopup.IsVisible = false;
            if (result.Succeded)
            {
                message.LongAlert(result.ResultInfo);

                try
                {

                    // The file path must match the zip name the export writes, built from the same
                    // dd-MM-yyyy dates.
                    await Share.RequestAsync(new ShareFileRequest
                    {
                        Title = "XML_Perioada_" + DeLa.ToString("dd-MM-yyyy") + "_" + PanaLa.ToString("dd-MM-yyyy")+ ".zip",
                        File = new ShareFile(AppSettings.ExportFolder + "/" + "XML_Perioada_" + DeLa.ToString("dd-MM-yyyy") + "_" + PanaLa.ToString("dd-MM-yyyy") + ".zip")
                    });
                }
                catch (Exception ex)
                {
                    // Sharing failures are only logged, and the user sees no alert.
                    Crashes.TrackError(ex, null, null);
                }
            }
        }

        private async void SfButton_Clicked(object sender, EventArgs e)
        {
            // Closes this page.
            await Navigation.PopModalAsync();
        }
    }
}
