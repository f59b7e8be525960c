/*
 * Provides the receipt-printing HTTP API on the embedded EmbedIO server, which WebService.StartApi
 * registers. A client sends a receipt as a list of text lines, either as JSON inside the GET route
 * or as a JSON POST body. AppMethods.GetBonFromTxt turns the lines into a Receipt, and
 * Interpretare sends it to the driver returned by Utils.Selector. Each outcome becomes ApiResponse
 * JSON, sent with status 200 and also appended to AppSettings.Logs. An exception during handling
 * is logged and answered with status 500.
 */
using AltaVo.Models;

using FiscalNetMd.Models;
using FiscalNetMd.Services;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Threading.Tasks;

using Unosquare.Labs.EmbedIO;
using Unosquare.Labs.EmbedIO.Modules;

namespace FiscalNetMd.WebServices
{
    public class ReceiptController : WebApiController
    {

        public ReceiptController(IHttpContext context) : base(context)
        {
        }

        /// <summary>
        /// Receives the receipt lines as JSON in the route and prints them.
        /// </summary>
        /// <returns></returns>
        [WebApiHandler(Unosquare.Labs.EmbedIO.Constants.HttpVerbs.Get, @"/api/Receipt/{ReceiptJson}")]
        public async Task<bool> GetReceip(string ReceiptJson)
        {
            // The outer try turns any exception not caught inside, such as one while writing the
            // response, into status 500.
            try
            {
                // Starts as an empty list so the exception log still has a list when
                // deserialization fails before assigning it.
                List<string> ReceitList = new List<string>();
                var driver = AppSettings.FiscalDriver;
                OperationResult result = new OperationResult(false,"","");
                string ResponseString = "";
                try
                {
                    // The route segment must be a JSON array of strings; any other JSON value
                    // throws and ends in the 500 path.
                    ReceitList = JsonConvert.DeserializeObject<List<string>>(ReceiptJson);

                    Receipt receipt = AppMethods.GetBonFromTxt(ReceitList);

                    // Unlike the POST handler, this path appends no trial-licence lines, so GET
                    // receipts go to the driver exactly as sent.
                    OperationResult operationResult = await Interpretare(receipt);
                    if (operationResult.Succeded == true)
                    {
                        // On success, ReceiptNumber is the driver's ResultInfo with every space
                        // removed; for example " 00 12" becomes "0012".
                        ResponseString = JsonConvert.SerializeObject(new ApiResponse { ReceiptStatus = true, ReceiptNumber = operationResult.ResultInfo.Replace(" ", ""), ErrorCode = "", ErrorInfo = "" });
                        // The log text is the response JSON with braces and quotes removed and
                        // commas turned into line breaks. For example
                        // {"ReceiptStatus":true,"ReceiptNumber":"12"} is logged as
                        // ReceiptStatus:true and ReceiptNumber:12 on separate lines. Commas inside
                        // values are split the same way.
                        AppSettings.Logs.Add(new LogModel(Color.Black, ResponseString.Replace("{", "").Replace("}", "").Replace(',', '\n').Replace("\"", ""), DateTime.Now, ReceitList));
                    }
                    if (operationResult.Succeded == false)
                    {
                        // Device errors take priority. Only the first MelvavelError is reported,
                        // with its info and observation joined by a space.
                        if (operationResult.MelvavelErrors.Count > 0)
                        {
                            MelvavelError melvavelError = (MelvavelError)operationResult.MelvavelErrors[0];
                            ResponseString = JsonConvert.SerializeObject(new ApiResponse { ReceiptStatus = false, ReceiptNumber = "", ErrorCode = melvavelError.ErrorCode, ErrorInfo = melvavelError.ErrorInfo + " " + melvavelError.ErrorObservation });
                            AppSettings.Logs.Add(new LogModel(Color.Red, ResponseString.Replace("{", "").Replace("}", "").Replace(',', '\n').Replace("\"", ""), DateTime.Now, ReceitList));
                        }
                        // When there are no device errors, the operation's own ErrorCode and
                        // ResultInfo are returned.
                        if (operationResult.MelvavelErrors.Count == 0)
                        {
                           
                            ResponseString = JsonConvert.SerializeObject(new ApiResponse { ReceiptStatus = false, ReceiptNumber = "", ErrorCode = operationResult.ErrorCode, ErrorInfo = operationResult.ResultInfo });
                            AppSettings.Logs.Add(new LogModel(Color.Red, ResponseString.Replace("{", "").Replace("}", "").Replace(',', '\n').Replace("\"", ""), DateTime.Now, ReceitList));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the exception message together with whatever lines were parsed, which
                    // is an empty list if the JSON could not be read.
                    AppSettings.Logs.Add(new LogModel(Color.Red, ex.Message, DateTime.Now, ReceitList));
                    return await InternalServerError(ex, HttpStatusCode.InternalServerError);
                }
                if (result.Succeded == true)
                {
                    return await Ok(ResponseString, "application/json");
                }
                if (result.Succeded == false)
                {
                    return await Ok(ResponseString, "application/json");
                }
            }
            catch (Exception ex)
            {
                return await InternalServerError(ex, HttpStatusCode.InternalServerError);
            }
            return false;
        }

        [WebApiHandler(Unosquare.Labs.EmbedIO.Constants.HttpVerbs.Post, @"/api/Receipt")]
        public async Task<bool> PostReceip()
        {
            try
            {
                List<string> ReceitList = new List<string>();
                var driver = AppSettings.FiscalDriver;
                OperationResult result = new OperationResult(false,"","");
                string ResponseString = "";

                try
                {
                    // Reads the request body as a JSON array of strings.
                    ReceitList = await HttpContext.ParseJsonAsync<List<string>>();

                    // With an expired trial, five text lines asking for a licence are appended to
                    // the end of the receipt, unless the list holds an exact Z^, X^ or STATUS^
                    // entry. Contains compares whole entries, so an entry with extra characters
                    // after Z^ does not count.
                    if(AppSettings.LicenseStatus==LicenceStatus.TrialExpired&&!ReceitList.Contains("Z^")&&!ReceitList.Contains("X^")&& !ReceitList.Contains("STATUS^"))
                    {
                        ReceitList.Add("TL^******^B^C");
                        ReceitList.Add("TL^* APLICATIE NELICENTIATA *^B^C");
                        ReceitList.Add("TL^* VA RUGAM LICENTIATI APLICATIA *^B^C");
                        ReceitList.Add("TL^* INAINTE DE EXPIRARE TRIAL *^B^C");
                        ReceitList.Add("TL^******^B^C");
                    }

                    // Parsing happens after the notice is appended, so the notice lines become
                    // part of the Receipt sent to the driver.
                    Receipt receipt = AppMethods.GetBonFromTxt(ReceitList);

                    OperationResult operationResult = await Interpretare(receipt);
                    if (operationResult.Succeded == true)
                    {
                        // The response and log entries are built the same way as in the GET
                        // handler.
                        ResponseString = JsonConvert.SerializeObject(new ApiResponse { ReceiptStatus = true, ReceiptNumber = operationResult.ResultInfo.Replace(" ", ""), ErrorCode = "", ErrorInfo = "" });
                        AppSettings.Logs.Add(new LogModel(Color.Black, ResponseString.Replace("{", "").Replace("}", "").Replace(',', '\n').Replace("\"", ""), DateTime.Now, ReceitList));
                    }
                    if (operationResult.Succeded == false)
                    {
                        if (operationResult.MelvavelErrors.Count > 0)
                        {
                            MelvavelError melvavelError = (MelvavelError)operationResult.MelvavelErrors[0];
                            ResponseString = JsonConvert.SerializeObject(new ApiResponse { ReceiptStatus = false, ReceiptNumber = "", ErrorCode = melvavelError.ErrorCode, ErrorInfo = melvavelError.ErrorInfo + " " + melvavelError.ErrorObservation });
                            AppSettings.Logs.Add(new LogModel(Color.Red, ResponseString.Replace("{", "").Replace("}", "").Replace(',', '\n').Replace("\"", ""), DateTime.Now, ReceitList));
                        }
                        if (operationResult.MelvavelErrors.Count == 0)
                        {

                            ResponseString = JsonConvert.SerializeObject(new ApiResponse { ReceiptStatus = false, ReceiptNumber = "", ErrorCode = operationResult.ErrorCode, ErrorInfo = operationResult.ResultInfo });
                            AppSettings.Logs.Add(new LogModel(Color.Red, ResponseString.Replace("{", "").Replace("}", "").Replace(',', '\n').Replace("\"", ""), DateTime.Now, ReceitList));
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppSettings.Logs.Add(new LogModel(Color.Red, ex.Message, DateTime.Now, ReceitList));
                    return await InternalServerError(ex, HttpStatusCode.InternalServerError);
                }
                if (result.Succeded == true)
                {
                    return await Ok(ResponseString, "application/json");
                }
                if (result.Succeded == false)
                {
                    return await Ok(ResponseString, "application/json");
                }
            }
            catch (Exception ex)
            {
                return await InternalServerError(ex, HttpStatusCode.InternalServerError);
            }
            return false;
        }



        /// <summary>
        /// Chooses one driver action from the parsed receipt and returns its result. When no branch
        /// fires, the receipt's own OperationResult is returned unchanged. Without payments, the
        /// first line whose RType is XReport, ZReport, AnulareBon, DeschidereSertar, MesajDisplay,
        /// CashIn, CashOut or Status runs that command and stops the scan. With at least one
        /// payment, the first Sale line makes the whole receipt print through PrintBon.
        /// </summary>
        public async Task<OperationResult> Interpretare(Receipt receipt)
        {
            // The driver comes from Utils.Selector.Driver() on every call, not from
            // AppSettings.FiscalDriver.
            var fiscalDriver =Utils.Selector.Driver();
            OperationResult mOpr = receipt.OperationResult;
            // Lines whose RType matches none of the branches are skipped, so the scan moves on to
            // later lines.
            if (receipt.ReceiptLines != null && receipt.ReceiptPayments.Count == 0)
            {
                foreach (ReceiptLine line in receipt.ReceiptLines)
                {
                    if (line.RType == "XReport")
                    {
                        mOpr = await fiscalDriver.XReport();
                        break;
                    }
                    else
                    if (line.RType == "ZReport")
                    {
                        mOpr =await fiscalDriver.ZReport();
                        break;
                    }
                    else
                    if (line.RType == "AnulareBon")
                    {
                        mOpr =await fiscalDriver.AnulareBon();
                        break;
                    }
                    else
                    if (line.RType == "DeschidereSertar")
                    {
                        mOpr =await fiscalDriver.DeschideSertar();
                        break;
                    }
                    else if (line.RType == "MesajDisplay")
                    {
                        mOpr =await fiscalDriver.MesajDisplay(line.StrR1, line.StrR2);
                        break;
                    }
                    else if(line.RType=="CashIn")
                    {
                        // CashIn and CashOut take the amount from the line's Price.
                        mOpr =await fiscalDriver.CashIn(line.Price);
                        break;
                    }
                    else if (line.RType == "CashOut")
                    {
                        mOpr =await fiscalDriver.CashOut(line.Price);
                        break;
                    }
                    else if(line.RType== "RaportFinante")
                    {
                        // RaportFinante ends the scan without calling the driver, so the receipt's
                        // own OperationResult is kept.
                        break;
                    }
                    else if(line.RType=="Status")
                    {
                        // Status runs the driver test with FiscalDevice.InfoDevice.
                        mOpr =await fiscalDriver.TestDriver(FiscalDevice.InfoDevice);
                        break;

                    }
                    
                }
            }
            if (receipt.ReceiptLines != null && receipt.ReceiptPayments.Count >= 1)
            {
               foreach (ReceiptLine line in receipt.ReceiptLines)
                {
                    if (line.RType == "Sale")
                    {
                        // The driver receives the whole Receipt before PrintBon, which takes no
                        // argument. This happens only once, at the first Sale line found.
                        fiscalDriver.Receipt = receipt;
                        mOpr = await fiscalDriver.PrintBon();
                        break;
                    }
                }

            }
            // This check runs independently of the first block. A payment-free receipt that holds
            // both a command line and a Text or BarCode line runs the command and then prints the
            // non-fiscal receipt, returning the second result.
            if (receipt.ReceiptLines != null && receipt.ReceiptPayments.Count == 0&& receipt.ReceiptLines.Count>=1)
            {
                foreach (ReceiptLine line in receipt.ReceiptLines)
                {
                    if (line.RType == "Text"||line.RType=="BarCode")
                    {
                        fiscalDriver.Receipt = receipt;
                        mOpr = await fiscalDriver.PrintBonNefiscal();
                        break;
                    }
                }
            }
            return mOpr;

        }

        /// <summary>
        /// Marks every response from this controller as not cacheable.
        /// </summary>
        public override void SetDefaultHeaders()
        {
            HttpContext.NoCache();
        }
    }
}
