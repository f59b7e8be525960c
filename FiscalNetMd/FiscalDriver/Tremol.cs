/*
 * Drives a fiscal printer over an IConnection by turning receipts, reports and cash movements into
 * short text commands. Commands go through SendCommand, which wraps each one in a frame (start
 * byte, length, sequence id, XOR checksum, end byte 10). It first pings the device until it
 * reports ready, writes the frame and, when a reply is wanted, lets GetResponse read and verify
 * the answer. Device status codes and transport failures become TremolException. PrintBon and
 * PrintBonNefiscal walk the receipt lines in list order, read each item's discount from the line
 * after it, then pay and close. The static next_cmd_id and TextEncoding are shared by every
 * instance, and slow commands are followed by WaitSlowCommand, which polls until the device is no
 * longer busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FiscalNetMd.Models;
using AltaVo;
using FiscalNetMd.Interfaces;
using FiscalNetMd.Services;
using FiscalNetMd.Utils;
using System.Threading.Tasks;
using System.IO;
using System.Security.Cryptography;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Threading;
using Xamarin.Forms;

namespace FiscalNetMd.FiscalDriver
{
    /// <summary>
    /// Holds the state of one device conversation: cmd_id, last_response_raw and LastFullRespRaw
    /// are overwritten by every SendCommand. A reply can only be matched to its command when calls
    /// on an instance are made one after another.
    /// </summary>
    public class Tremol : IFiscalDriver
    {
        /// <summary>
        /// PrintBon, PrintBonNefiscal, CheckReceiptValue and the GetNextPoz helpers all read this
        /// receipt. The GetNextPoz helpers dereference it directly, so it must be set before any of
        /// them run.
        /// </summary>
        public Receipt Receipt { get => receipt; set => receipt = value; }
        /// <summary>
        /// PrintBon reads Disc100Pret0 from it only when a Sale line has price 0, so it must be set
        /// before such a line is printed.
        /// </summary>
        public Setting Setting { get => setting; set => setting = value; }
        /// <summary>
        /// Byte 10 ends every frame in both directions. GetResponse and CitestePagini stop
        /// collecting on it.
        /// </summary>
        public const byte ETX = 10;
        /// <summary>
        /// These single control bytes appear outside frames. GetResponse acts on ANTIECHO, NACK and
        /// RETRY when they arrive as the first byte of a reply, and Ping compares its one-byte
        /// answer with PING, BUSY, OUTOFPAPER and PING_NEW.
        /// </summary>
        public const byte ANTIECHO = 3;
        public const byte PING = 4;
        public const byte BUSY = 5;
        public const byte ACK = 6;
        public const byte OUTOFPAPER = 7;
        public const byte PING_NEW = 9;
        public const byte RETRY = 14;
        public const byte NACK = 21;
        /// <summary>
        /// Start byte of a frame. GetResponse drops any bytes received before the first STX or ACK.
        /// </summary>
        public static byte STX = 2;

        private Setting setting;
        Receipt receipt;

        /// <summary>
        /// Every read and write goes through this connection. Ping raises Status10F when it is
        /// null.
        /// </summary>
        IConnection melvavelConnection; // tpm, rs232 or ipclient
        int mPacketSeq = 32;
        char sep = '\t';
        SHA256Managed Sha = new SHA256Managed();
        /// <summary>
        /// Cleared at the start of each SendCommand and GetResponse, and again on each RETRY. It
        /// collects the bytes GetResponse reads one at a time with ReadByte, including the final
        /// byte 10. The block fetched with Read right after a length byte is not added.
        /// </summary>
        public List<byte> LastFullRespRaw = new List<byte>(255);

        public static FiscalStatusCode last_command_error;
        public int Data_Display_Time;
        /// <summary>
        /// Shared by every instance. Each SendCommand increments it as a byte, so it wraps from 255
        /// to 0, and derives cmd_id from it.
        /// </summary>
        private static byte next_cmd_id;
        /// <summary>
        /// Sequence id of the frame in flight, always in 32 to 158. GetResponse rejects a data
        /// reply whose id byte differs with Status10B.
        /// </summary>
        private byte cmd_id;
        /// <summary>
        /// Data part of the last reply. SendCommand sets it to null before each send, and it stays
        /// null for ACK replies, for get_reply false and in TEST mode.
        /// </summary>
        public byte[] last_response_raw;
        /// <summary>
        /// Attempts IsPrinterBusy gives Ping. SendCommand passes its own count of 10.
        /// </summary>
        private int ping_retries = 10;
        /// <summary>
        /// How many times GetResponse resends the request after a RETRY byte before it gives
        /// Status107.
        /// </summary>
        private int cmd_retries = 3;
        /// <summary>
        /// When false, WaitSlowCommand returns at once, so no busy polling follows slow commands.
        /// SendCommand still pings before every frame.
        /// </summary>
        public bool WaitAfterSlowCommands = true;
        /// <summary>
        /// Width every text line is padded or cut to by PrintText, and the width the aligned
        /// PrintText centres and right-aligns against.
        /// </summary>
        public int TextLineWidth = 38;
        /// <summary>
        /// Null until the first ping answer is read. It then becomes false if that answer was PING
        /// or BUSY, and true for any other answer. It decides which bytes Ping sends and whether
        /// Ping reads the answer as a status mask.
        /// </summary>
        private bool? new_ping;
        internal static int? ping_user_to = null;
        /// <summary>
        /// Static and reset by every constructor. SendCommand encodes command text with it and
        /// SendCommandGetString decodes replies with it.
        /// </summary>
        public static Encoding TextEncoding = null;

        /// <summary>
        /// When true, SendCommand builds the frame and clears the input, but returns null without
        /// writing, and Ping reports the device ready without touching the connection.
        /// </summary>
        public bool TEST;

        /// <summary>
        /// Uses the given connection and message sink. When they are missing, it falls back to
        /// Selector.Transport() and to the IMessage registered with the Xamarin.Forms
        /// DependencyService.
        /// </summary>
        public Tremol(IConnection connection = null, IMessage message = null)
        {
            // Registering the code-pages provider lets Encoding.GetEncoding return Windows-1252 on
            // runtimes that ship only the Unicode encodings. Without it, GetEncoding throws for
            // that name.
            System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // TextEncoding is static, so building any instance resets it for all instances.
            TextEncoding = Encoding.GetEncoding("Windows-1252");

            if (connection != null)
            {
                this.melvavelConnection = connection;
            }
            if (connection == null)
            {
                this.melvavelConnection = FiscalNetMd.Utils.Selector.Transport();
            }

            if (message != null)
            {
                this.Message = message;
            }

            if (message == null)
            {
                Message = DependencyService.Get<IMessage>();
            }
        }

        /// <summary>
        /// Sink for user notifications. PrintBonNefiscal, XReport and ZReport push connection
        /// errors through it.
        /// </summary>
        private IMessage Message;
        /// <summary>
        /// Prints the current receipt as a fiscal receipt and returns the outcome. The steps run in
        /// a fixed order: CheckReceiptValue, open (fiscal or storno), one command per line,
        /// non-cash payments, cash payments, any small remainder paid as cash, close, then read
        /// back the receipt number. Once receiptResult.Succeded turns false, later lines and
        /// payments are skipped. A failure before the closing step still sends the close command.
        /// Exceptions that escape the inner handlers become a failed result with a fixed message.
        /// </summary>
        public async Task<OperationResult> PrintBon()
        {
            try
            {
                var receiptResult = new OperationResult(true, "", "", null);
                decimal sumaTotala = 0;
                decimal sumaRamasa = 0;

                // With no receipt set, nothing is sent and the initial success result is returned.
                if (receipt != null)
                {
                    //Verificare Valoare Bon
                    receiptResult = await this.CheckReceiptValue(receipt);

                    // A failed check is returned before any command reaches the device. For the
                    // single PaymentType "2" case in CheckReceiptValue, that result carries no
                    // error code and an empty ResultInfo.
                    if (!receiptResult.Succeded)
                    {
                        return receiptResult;
                    }

                    bool storno = false;
                    // pozCurenta follows the index of the current line in ReceiptLines. It is
                    // incremented after every line of any type, so
                    // GetNextPozDiscountType(pozCurenta) always looks at the line that follows the
                    // current one.
                    int pozCurenta = 0;

                    string paymentType = "0";
                    int currentLine = 1;
                    string currentLineSource = "";

                    // Operator 1 with password "0". The open methods pad the password to 4
                    // characters, so it goes out as "0" followed by three spaces.
                    int opNum = 1;
                    string opPass = "0";

                    try
                    {
                        if (receipt.ReceiptLines != null && receipt.ReceiptLines.Count > 0)
                        {
                            string codFiscal = "";
                            // This first pass sends nothing. The last FiscalCode line's Article
                            // and the presence of any Storno line decide which open command is
                            // used.
                            foreach (ReceiptLine receiptLine in receipt.ReceiptLines)
                            {
                                if (receiptLine.RType == "FiscalCode")
                                {
                                    codFiscal = receiptLine.Article;
                                    currentLine = receiptLine.LineNumber;
                                    currentLineSource = receiptLine.LineSource;
                                    if (receiptLine.StrR1 != null)
                                    {
                                        string receiptPrintFormat = receiptLine.StrR1;
                                    }
                                    if (receiptLine.StrR2 != null)
                                    {
                                        string receiptPrintMode = receiptLine.StrR2;
                                    }
                                }
                                if (receiptLine.RType == "Storno")
                                {
                                    currentLine = receiptLine.LineNumber;
                                    currentLineSource = receiptLine.LineSource;
                                    storno = true;
                                }
                            }

                            // OpenFiscalReceipt is used only when no FiscalCode line gave a
                            // non-empty Article and no Storno line was seen. Every other case
                            // opens with OpenStornoReceipt.
                            if (codFiscal == "" && !storno)
                            {
                                try
                                {

                                    receiptResult = await OpenFiscalReceipt(opNum, opPass);

                                    if (!receiptResult.Succeded)
                                    {
                                        return receiptResult;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // An exception from the open does not return here; it only
                                    // clears Succeded. Every later line and payment is then
                                    // skipped, and the final branch still sends the close command.
                                    receiptResult.Succeded = false;
                                    receiptResult.ResultInfo = e.Message;
                                }
                            }
                            else
                            {
                                try
                                {
                                    receiptResult = await OpenStornoReceipt(opNum, opPass);

                                    if (!receiptResult.Succeded)
                                    {
                                        return receiptResult;
                                    }
                                }
                                catch (Exception e)
                                {
                                    receiptResult.Succeded = false;
                                    receiptResult.ResultInfo = e.Message;
                                    receiptResult.ErrorLine = currentLine;
                                    receiptResult.ErrorLineSource = currentLineSource;
                                }
                            }
                            // Second pass: lines are sent in list order. Discount and markup lines
                            // send nothing themselves; their value is read from the item or
                            // Subtotal line before them.
                            foreach (ReceiptLine receiptLine in receipt.ReceiptLines)
                            {
                                if (receiptLine.RType == "Sale" || receiptLine.RType == "Void" || receiptLine.RType == "Return")
                                {
                                    if (receiptResult.Succeded)
                                    {
                                        try
                                        {
                                            // The unit defaults to BUC when empty and is cut to 3
                                            // characters.
                                            string unitMeasure = "BUC";
                                            if (receiptLine.UM != null && receiptLine.UM != "")
                                            {
                                                unitMeasure = receiptLine.UM;
                                            }
                                            if (unitMeasure.Length > 3)
                                            {
                                                unitMeasure = unitMeasure.Substring(0, 3);
                                            }
                                            // The name is cut to 35 minus the unit length, so
                                            // name, the ` separator and the unit fit in the 36
                                            // characters SellPLUwithSpecifiedVATfromDep pads to.
                                            // For example, unit KG allows 33 name characters: 33 +
                                            // 1 + 2 = 36.
                                            int maxName = 35 - unitMeasure.Length;
                                            string itemName = receiptLine.Article;
                                            if (itemName.Contains("x"))
                                                itemName = itemName.Replace("x", "X");
                                            if (itemName.Length > maxName)
                                            {
                                                itemName = itemName.Substring(0, maxName);
                                            }
                                            string itemNameFullWithUM = itemName + "`" + unitMeasure;

                                            // VatPoz 1 to 6 selects VAT letters A to F. Any other
                                            // value falls back to A.
                                            string optionVat = "A";
                                            if (receiptLine.VatPoz == 1)
                                            {
                                                optionVat = "A";
                                            }
                                            if (receiptLine.VatPoz == 2)
                                            {
                                                optionVat = "B";
                                            }
                                            if (receiptLine.VatPoz == 3)
                                            {
                                                optionVat = "C";
                                            }
                                            if (receiptLine.VatPoz == 4)
                                            {
                                                optionVat = "D";
                                            }
                                            if (receiptLine.VatPoz == 5)
                                            {
                                                optionVat = "E";
                                            }
                                            if (receiptLine.VatPoz == 6)
                                            {
                                                optionVat = "F";
                                            }
                                            // The adjustment comes from the next line. Discounts
                                            // are sent negative and markups positive, and the
                                            // in-percent flag is cleared only for the Val types.
                                            // For example, a DiscountProc line with Price 10 after
                                            // this item gives discVal -10 in percent.
                                            string discountType = GetNextPozDiscountType(pozCurenta);
                                            decimal discVal = 0;
                                            bool discount_in_percent = true;
                                            if (discountType != "")
                                            {
                                                if (discountType == "DiscountVal")
                                                {
                                                    discount_in_percent = false;
                                                    discVal = -this.GetNextPozDiscountValue(pozCurenta);
                                                }
                                                if (discountType == "MajVal")
                                                {
                                                    discount_in_percent = false; // adaos valoric
                                                    discVal = this.GetNextPozDiscountValue(pozCurenta);
                                                }
                                                if (discountType == "DiscountProc")  // discount procentual
                                                {
                                                    discVal = -this.GetNextPozDiscountValue(pozCurenta);
                                                }
                                                if (discountType == "MajProc")  // adaos procentual
                                                {
                                                    discVal = this.GetNextPozDiscountValue(pozCurenta);
                                                }
                                            }

                                            if (receiptLine.RType == "Sale")
                                            {
                                                // With Disc100Pret0 set, a zero-price sale is sent
                                                // as 0.01 with a -99.99 adjustment. This overwrites
                                                // Price on the receipt line itself and replaces any
                                                // adjustment read from the next line.
                                                if (receiptLine.Price == 0 && Setting.Disc100Pret0)
                                                {
                                                    receiptLine.Price = 0.01M;
                                                    discVal = -99.99M;
                                                }

                                                // In a storno receipt, sale prices go out negated.
                                                // Void and Return lines below are negated in every
                                                // receipt.
                                                await this.SellPLUwithSpecifiedVATfromDep(itemNameFullWithUM, optionVat, storno ? -receiptLine.Price : receiptLine.Price, receiptLine.Quantity, discVal, discount_in_percent, null, null, receiptLine.DepPoz, "", "");
                                            }
                                            if (receiptLine.RType == "Void" || receiptLine.RType == "Return")
                                            {
                                                await this.SellPLUwithSpecifiedVATfromDep(itemNameFullWithUM, optionVat, -receiptLine.Price, receiptLine.Quantity, discVal, discount_in_percent, null, null, receiptLine.DepPoz, "", "");
                                            }
                                            
                                        }
                                        catch (Exception e)
                                        {
                                            receiptResult.Succeded = false;
                                            receiptResult.ResultInfo = e.Message;
                                            receiptResult.ErrorLine = receiptLine.LineNumber;
                                            receiptResult.ErrorLineSource = receiptLine.LineSource;
                                            break;
                                        }
                                    }
                                }

                                // PrintText reports failure as a result rather than throwing. The
                                // failure is rethrown here so the shared catch records this line's
                                // number and source.
                                if (receiptLine.RType == "Text")
                                {
                                    if (receiptResult.Succeded)
                                    {
                                        try
                                        {
                                            string lineText = receiptLine.Article;
                                            OperationResult resultLineText = await PrintText(lineText);
                                            if (!resultLineText.Succeded)
                                            {
                                                throw new Exception(resultLineText.ResultInfo);
                                            }

                                        }
                                        catch (Exception e)
                                        {
                                            receiptResult.Succeded = false;
                                            receiptResult.ResultInfo = e.Message;
                                            receiptResult.ErrorLine = receiptLine.LineNumber;
                                            receiptResult.ErrorLineSource = receiptLine.LineSource;
                                            break;
                                        }
                                    }
                                }

                                // StrR1 picks the code type through PrintBarcode's mapping. The
                                // length passed here is one less than the data length, while
                                // PrintBonNefiscal passes the full length.
                                if (receiptLine.RType == "BarCode")
                                {
                                    if (receiptResult.Succeded)
                                    {
                                        try
                                        {
                                            string barcodeType = receiptLine.StrR1;
                                            string barcodeData = receiptLine.Article;
                                            await PrintBarcode(barcodeType, (barcodeData.Length - 1), barcodeData);
                                        }
                                        catch (Exception e)
                                        {
                                            receiptResult.Succeded = false;
                                            receiptResult.ResultInfo = e.Message;
                                            receiptResult.ErrorLine = receiptLine.LineNumber;
                                            receiptResult.ErrorLineSource = receiptLine.LineSource;
                                            break;
                                        }
                                    }
                                }

                                // A Subtotal line sends command 3 with print on and display off,
                                // but only when the next line carries a non-zero discount or
                                // markup. It then always pauses one second on the calling thread.
                                if (receiptLine.RType == "Subtotal")
                                {
                                    if (receiptResult.Succeded)
                                    {
                                        try
                                        {
                                            string discountType = GetNextPozDiscountType(pozCurenta);
                                            decimal discVal = 0;
                                            bool discount_in_percent = true;
                                            if (discountType != "")
                                            {
                                                if (discountType == "DiscountProc")  // discount procentual
                                                {
                                                    discVal = -this.GetNextPozDiscountValue(pozCurenta);
                                                }
                                                if (discountType == "MajProc")  // adaos procentual
                                                {
                                                    discVal = this.GetNextPozDiscountValue(pozCurenta);
                                                }
                                                if (discountType == "DiscountVal")
                                                {
                                                    discount_in_percent = false;
                                                    discVal = -this.GetNextPozDiscountValue(pozCurenta);
                                                }
                                                if (discountType == "MajVal")
                                                {
                                                    discount_in_percent = false; // adaos valoric
                                                    discVal = this.GetNextPozDiscountValue(pozCurenta);
                                                }
                                            }

                                            if (discVal != 0)
                                            {
                                                await Subtotal(discVal, discount_in_percent, true, false);
                                            }
                                            Thread.Sleep(1000);
                                        }
                                        catch (Exception e)
                                        {
                                            receiptResult.Succeded = false;
                                            receiptResult.ResultInfo = e.Message;
                                            receiptResult.ErrorLine = receiptLine.LineNumber;
                                            receiptResult.ErrorLineSource = receiptLine.LineSource;
                                            break;
                                        }
                                    }
                                }

                                // DeschidereSertar lines send the same '*' command that
                                // DeschideSertar sends.
                                if (receiptLine.RType == "DeschidereSertar")
                                {
                                    if (receiptResult.Succeded)
                                    {
                                        try
                                        {
                                            await SendCommand(true, "*");
                                        }
                                        catch (Exception e)
                                        {
                                            receiptResult.Succeded = false;
                                            receiptResult.ResultInfo = e.Message;
                                            receiptResult.ErrorLine = receiptLine.LineNumber;
                                            receiptResult.ErrorLineSource = receiptLine.LineSource;
                                            break;
                                        }
                                    }
                                }
                                pozCurenta++;
                            }
                        }

                        // Payments run only when ReceiptPayments is set and every line succeeded.
                        // The storno and non-storno branches run the same steps: ask for the
                        // subtotal, pay all non-cash positions, then pay cash.
                        if (receipt.ReceiptPayments != null)
                        {
                            if (receiptResult.Succeded)
                            {
                                if (storno == false)
                                {
                                    // A subtotal with no adjustment, no print and no display sends
                                    // 30;0 and parses the reply as the amount still due.
                                    // sumaRamasa then drops with each payment.
                                    sumaRamasa = await Subtotal(0, false, false, false);
                                    foreach (ReceiptPayment paymentLine in receipt.ReceiptPayments)
                                    {
                                        // Non-cash positions go first. PaymentPoz 1 is held back
                                        // for the cash loop below, so clamping against the amount
                                        // due applies to the other types.
                                        if (paymentLine.PaymentPoz != 1)
                                        {
                                            if (receiptResult.Succeded)
                                            {
                                                try
                                                {
                                                    // PaymentPoz maps to the device payment digit: 1
                                                    // gives 0, 2 gives 1, 3 gives 6, 4 gives 4, 5 gives
                                                    // 3, 6 gives 5, 7 gives 7, 8 gives 2, 9 gives 8 and
                                                    // 10 gives 9. Any other value falls back to 0.
                                                    string paymentCommand = "0";
                                                    if (paymentLine.PaymentPoz == 1)
                                                    {
                                                        paymentCommand = "0";
                                                    }
                                                    if (paymentLine.PaymentPoz == 2)
                                                    {
                                                        paymentCommand = "1";
                                                    }
                                                    if (paymentLine.PaymentPoz == 3)
                                                    {
                                                        paymentCommand = "6";
                                                    }
                                                    if (paymentLine.PaymentPoz == 4)
                                                    {
                                                        paymentCommand = "4";
                                                    }
                                                    if (paymentLine.PaymentPoz == 5)
                                                    {
                                                        paymentCommand = "3";
                                                    }
                                                    if (paymentLine.PaymentPoz == 6)
                                                    {
                                                        paymentCommand = "5";
                                                    }
                                                    if (paymentLine.PaymentPoz == 7)
                                                    {
                                                        paymentCommand = "7";
                                                    }
                                                    if (paymentLine.PaymentPoz == 8)
                                                    {
                                                        paymentCommand = "2";
                                                    }
                                                    if (paymentLine.PaymentPoz == 9)
                                                    {
                                                        paymentCommand = "8";
                                                    }
                                                    if (paymentLine.PaymentPoz == 10)
                                                    {
                                                        paymentCommand = "9";
                                                    }

                                                    paymentType = paymentCommand;
                                                    // A zero Amount means pay the rest exactly.
                                                    // CloseFiscalReceiptExactSum is sent, sumaRamasa
                                                    // drops to 0 and continue moves on to the next
                                                    // payment.
                                                    if (paymentLine.Amount == 0)
                                                    {
                                                        await CloseFiscalReceiptExactSum(paymentCommand);
                                                        sumaRamasa = 0;
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        decimal amount = paymentLine.Amount;
                                                        // An overpayment of up to
                                                        // AppSettings.DiferentaInchidereBon is clamped to
                                                        // the amount due. Beyond that, the receipt fails
                                                        // with DiferentaBonInchidereFortata and the loop
                                                        // stops. For example, with 100.00 due and a 0.05
                                                        // tolerance, a card amount of 100.03 sends 100.00,
                                                        // while 100.10 fails.
                                                        if (amount > sumaRamasa)
                                                        {
                                                            if ((amount - sumaRamasa) > AppSettings.DiferentaInchidereBon)
                                                            {
                                                                receiptResult.Succeded = false;
                                                                receiptResult.ErrorCode = CommonMelvavelErrors.DiferentaBonInchidereFortata.ErrorCode;
                                                                receiptResult.ResultInfo = CommonMelvavelErrors.DiferentaBonInchidereFortata.ErrorInfo;
                                                                receiptResult.MelvavelErrors.Add(CommonMelvavelErrors.DiferentaBonInchidereFortata);

                                                                break;
                                                            }
                                                            else
                                                            {
                                                                amount = sumaRamasa;
                                                            }
                                                        }
                                                        // Sends payment digit, 0, the amount with a dot
                                                        // decimal separator whatever the culture, and 1. For
                                                        // example, PaymentPoz 2 paying 40 sends
                                                        // 51;0;40.00;1.
                                                        await this.SendCommand(true, "5" + paymentCommand + ";0;" + amount.ToString("0.00").Replace(",", ".") + ";1");                                                        
                                                        // The test uses the original Amount, so a clamped
                                                        // payment sets sumaRamasa to 0. Otherwise the amount
                                                        // is subtracted: 100.00 due minus 40.00 leaves
                                                        // 60.00.
                                                        if (paymentLine.Amount <= sumaRamasa)
                                                        {
                                                            sumaRamasa = sumaRamasa - amount;
                                                        }
                                                        else
                                                        {
                                                            sumaRamasa = 0;
                                                        }
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    receiptResult.Succeded = false;
                                                    receiptResult.ResultInfo = e.Message;
                                                    receiptResult.ErrorLine = paymentLine.LineNumber;
                                                    receiptResult.ErrorLineSource = paymentLine.LineSource;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    //pentru cash
                                    foreach (ReceiptPayment paymentLine in receipt.ReceiptPayments)
                                    {
                                        // Cash is not clamped. Its Amount is sent in full, and
                                        // when it exceeds what is due, sumaRamasa is set to 0.
                                        // Only PaymentPoz 1 passes the test, so the mapping below
                                        // yields digit 0.
                                        if (paymentLine.PaymentPoz == 1 && receiptResult.Succeded)
                                        {
                                            try
                                            {
                                                string paymentCommand = "0";
                                                if (paymentLine.PaymentPoz == 1)
                                                {
                                                    paymentCommand = "0";
                                                }
                                                if (paymentLine.PaymentPoz == 2)
                                                {
                                                    paymentCommand = "1";
                                                }
                                                if (paymentLine.PaymentPoz == 3)
                                                {
                                                    paymentCommand = "6";
                                                }
                                                if (paymentLine.PaymentPoz == 4)
                                                {
                                                    paymentCommand = "4";
                                                }
                                                if (paymentLine.PaymentPoz == 5)
                                                {
                                                    paymentCommand = "3";
                                                }
                                                if (paymentLine.PaymentPoz == 6)
                                                {
                                                    paymentCommand = "5";
                                                }
                                                if (paymentLine.PaymentPoz == 7)
                                                {
                                                    paymentCommand = "7";
                                                }
                                                if (paymentLine.PaymentPoz == 8)
                                                {
                                                    paymentCommand = "2";
                                                }
                                                if (paymentLine.PaymentPoz == 9)
                                                {
                                                    paymentCommand = "8";
                                                }
                                                if (paymentLine.PaymentPoz == 10)
                                                {
                                                    paymentCommand = "9";
                                                }

                                                paymentType = paymentCommand;
                                                if (paymentLine.Amount == 0)
                                                {
                                                    await CloseFiscalReceiptExactSum(paymentType);
                                                    sumaRamasa = 0;
                                                    continue;
                                                }
                                                else
                                                {
                                                    await this.SendCommand(true, "5" + paymentCommand + ";0;" + paymentLine.Amount.ToString("0.00").Replace(",", ".") + ";1");
                                                    if (paymentLine.Amount <= sumaRamasa)
                                                    {
                                                        sumaRamasa = sumaRamasa - paymentLine.Amount;
                                                    }
                                                    else
                                                    {
                                                        sumaRamasa = 0;
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                receiptResult.Succeded = false;
                                                receiptResult.ResultInfo = e.Message;
                                                receiptResult.ErrorLine = paymentLine.LineNumber;
                                                receiptResult.ErrorLineSource = paymentLine.LineSource;
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Storno branch: the same subtotal, the non-cash payments with
                                    // clamping, then cash.
                                    sumaRamasa = await Subtotal(0, false, false, false);
                                    foreach (ReceiptPayment paymentLine in receipt.ReceiptPayments)
                                    {
                                        if (paymentLine.PaymentPoz != 1)
                                        {
                                            if (receiptResult.Succeded)
                                            {
                                                try
                                                {
                                                    string paymentCommand = "0";
                                                    if (paymentLine.PaymentPoz == 1)
                                                    {
                                                        paymentCommand = "0";
                                                    }
                                                    if (paymentLine.PaymentPoz == 2)
                                                    {
                                                        paymentCommand = "1";
                                                    }
                                                    if (paymentLine.PaymentPoz == 3)
                                                    {
                                                        paymentCommand = "6";
                                                    }
                                                    if (paymentLine.PaymentPoz == 4)
                                                    {
                                                        paymentCommand = "4";
                                                    }
                                                    if (paymentLine.PaymentPoz == 5)
                                                    {
                                                        paymentCommand = "3";
                                                    }
                                                    if (paymentLine.PaymentPoz == 6)
                                                    {
                                                        paymentCommand = "5";
                                                    }
                                                    if (paymentLine.PaymentPoz == 7)
                                                    {
                                                        paymentCommand = "7";
                                                    }
                                                    if (paymentLine.PaymentPoz == 8)
                                                    {
                                                        paymentCommand = "2";
                                                    }
                                                    if (paymentLine.PaymentPoz == 9)
                                                    {
                                                        paymentCommand = "8";
                                                    }
                                                    if (paymentLine.PaymentPoz == 10)
                                                    {
                                                        paymentCommand = "9";
                                                    }

                                                    paymentType = paymentCommand;
                                                    if (paymentLine.Amount == 0)
                                                    {
                                                        await CloseFiscalReceiptExactSum(paymentCommand);
                                                        sumaRamasa = 0;
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        decimal amount = paymentLine.Amount;
                                                        // The same tolerance rule applies here: an
                                                        // overpayment beyond DiferentaInchidereBon stops the
                                                        // storno payments with DiferentaBonInchidereFortata.
                                                        if (amount > sumaRamasa)
                                                        {
                                                            if ((amount - sumaRamasa) > AppSettings.DiferentaInchidereBon)
                                                            {
                                                                receiptResult.Succeded = false;
                                                                receiptResult.ErrorCode = CommonMelvavelErrors.DiferentaBonInchidereFortata.ErrorCode;
                                                                receiptResult.ResultInfo = CommonMelvavelErrors.DiferentaBonInchidereFortata.ErrorInfo;
                                                                receiptResult.MelvavelErrors.Add(CommonMelvavelErrors.DiferentaBonInchidereFortata);

                                                                break;
                                                            }
                                                            else
                                                            {
                                                                amount = sumaRamasa;
                                                            }

                                                        }
                                                        await this.SendCommand(true, "5" + paymentCommand + ";0;" + amount.ToString("0.00").Replace(",", ".") + ";1");                                                        
                                                        if (paymentLine.Amount <= sumaRamasa)
                                                        {
                                                            sumaRamasa = sumaRamasa - amount;
                                                        }
                                                        else
                                                        {
                                                            sumaRamasa = 0;
                                                        }
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    receiptResult.Succeded = false;
                                                    receiptResult.ResultInfo = e.Message;
                                                    receiptResult.ErrorLine = paymentLine.LineNumber;
                                                    receiptResult.ErrorLineSource = paymentLine.LineSource;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    //pentru cash
                                    foreach (ReceiptPayment paymentLine in receipt.ReceiptPayments)
                                    {
                                        // Cash in the storno branch is likewise sent in full,
                                        // without clamping.
                                        if (paymentLine.PaymentPoz == 1 && receiptResult.Succeded)
                                        {
                                            try
                                            {
                                                string paymentCommand = "0";
                                                if (paymentLine.PaymentPoz == 1)
                                                {
                                                    paymentCommand = "0";
                                                }
                                                if (paymentLine.PaymentPoz == 2)
                                                {
                                                    paymentCommand = "1";
                                                }
                                                if (paymentLine.PaymentPoz == 3)
                                                {
                                                    paymentCommand = "6";
                                                }
                                                if (paymentLine.PaymentPoz == 4)
                                                {
                                                    paymentCommand = "4";
                                                }
                                                if (paymentLine.PaymentPoz == 5)
                                                {
                                                    paymentCommand = "3";
                                                }
                                                if (paymentLine.PaymentPoz == 6)
                                                {
                                                    paymentCommand = "5";
                                                }
                                                if (paymentLine.PaymentPoz == 7)
                                                {
                                                    paymentCommand = "7";
                                                }
                                                if (paymentLine.PaymentPoz == 8)
                                                {
                                                    paymentCommand = "2";
                                                }
                                                if (paymentLine.PaymentPoz == 9)
                                                {
                                                    paymentCommand = "8";
                                                }
                                                if (paymentLine.PaymentPoz == 10)
                                                {
                                                    paymentCommand = "9";
                                                }

                                                paymentType = paymentCommand;
                                                if (paymentLine.Amount == 0)
                                                {
                                                    await CloseFiscalReceiptExactSum(paymentType);
                                                    sumaRamasa = 0;
                                                    continue;
                                                }
                                                else
                                                {
                                                    await this.SendCommand(true, "5" + paymentCommand + ";0;" + paymentLine.Amount.ToString("0.00").Replace(",", ".") + ";1");
                                                    if (paymentLine.Amount <= sumaRamasa)
                                                    {
                                                        sumaRamasa = sumaRamasa - paymentLine.Amount;
                                                    }
                                                    else
                                                    {
                                                        sumaRamasa = 0;
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                receiptResult.Succeded = false;
                                                receiptResult.ResultInfo = e.Message;
                                                receiptResult.ErrorLine = paymentLine.LineNumber;
                                                receiptResult.ErrorLineSource = paymentLine.LineSource;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }                        
                    }
                    catch (Exception e)
                    {
                        // Exceptions outside the per-line handlers, such as one from the subtotal
                        // query, land here without an error line.
                        receiptResult.Succeded = false;
                        receiptResult.ResultInfo = e.Message;
                    }

                    if (receiptResult.Succeded)
                    {
                        try
                        {
                            Console.WriteLine("Pasx");
                            bool inchideBon = true;
                            // Any amount still due after the payments is either rejected or paid
                            // as cash. Above DiferentaInchidereBon, the receipt is left open and
                            // fails. At or below it, the rest goes out with payment digit 0; for
                            // example, 0.03 due with a 0.05 tolerance sends 50;0;0.03;1.
                            if (sumaRamasa > 0)
                            {
                                if (sumaRamasa > AppSettings.DiferentaInchidereBon)
                                {
                                    inchideBon = false;
                                    receiptResult.Succeded = false;
                                    receiptResult.ErrorCode = CommonMelvavelErrors.DiferentaBonInchidereFortata.ErrorCode;
                                    receiptResult.ResultInfo = CommonMelvavelErrors.DiferentaBonInchidereFortata.ErrorInfo;
                                    receiptResult.MelvavelErrors.Add(CommonMelvavelErrors.DiferentaBonInchidereFortata);
                                    Console.WriteLine("Pasz");
                                }
                                else
                                {
                                    Console.WriteLine("Pasy");
                                    await this.SendCommand(true, "50;0;" + sumaRamasa.ToString("0.00").Replace(",", ".") + ";1");
                                }
                            }
                            // The close result is checked. After a 300 ms pause,
                            // ReadLastAndTotalReceiptNum waits another 2 s and sends q. Its reply
                            // string becomes ResultInfo and ErrorCode is cleared.
                            if (inchideBon)
                            {
                                Console.WriteLine("PasA");
                                OperationResult inchidere = await CloseFiscalReceipt();
                                if (!inchidere.Succeded)
                                {
                                    throw new Exception(inchidere.ResultInfo);
                                }
                                Console.WriteLine("PasB");
                                System.Threading.Thread.Sleep(300);
                                var last_receipt = await ReadLastAndTotalReceiptNum();
                                Console.WriteLine("PasC");
                                receiptResult.ResultInfo = last_receipt;
                                Console.WriteLine("PasD");
                                receiptResult.ErrorCode = "";

                                Console.WriteLine("Pas2");
                                // This success path returns before Receipt.OperationResult is set
                                // below.
                                return receiptResult;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("exc");
                            receiptResult.Succeded = false;
                            receiptResult.ResultInfo = e.Message;
                        }
                    }
                    else
                    {
                        // A failure before the closing step still sends command 8, and its result
                        // is not checked, so the reported failure stays the earlier one. When the
                        // remaining-amount check fails above, no close is sent.
                        await this.CloseFiscalReceipt();
                        Console.WriteLine("Pas3");
                    }
                }
                // Reached on every outcome except the successful close above. The result is stored
                // on the receipt for the caller.
                if(Receipt != null)
                {
                    Receipt.OperationResult = receiptResult;
                }
                
                Console.WriteLine("Pas4");
                return receiptResult;

            }
            catch (Exception ex)
            {
                // Any exception escaping the steps above, including one from CheckReceiptValue or
                // from the close after a failure, yields a failed result with this fixed text and
                // no error code.
                var receiptResult = new OperationResult(false, "Ceva Problema", "", null);
                return receiptResult;
            }
            
            
        }

        /// <summary>
        /// Returns the discount amount for the line after lineNumber: its value for DiscountVal, or
        /// that percentage of Price × Quantity for DiscountProc.
        /// </summary>
        public decimal DiscountValue(ReceiptLine x, int lineNumber)
        {
            decimal vDisc = 0;
            decimal pretTotal = x.Price * x.Quantity;

            // Markup types give 0 here; IncreasValue handles them.
            switch (this.GetNextPozDiscountType(lineNumber))
            {
                case "DiscountVal":
                    vDisc = this.GetNextPozDiscountValue(lineNumber);
                    break;
                case "DiscountProc":
                    // For example, a value of 10 (percent) on a 50.00 line total gives 5.00.
                    vDisc = pretTotal * this.GetNextPozDiscountValue(lineNumber) / 100;
                    break;
            }

            return vDisc;
        }

        /// <summary>
        /// Mirror of DiscountValue for markups. MajVal returns the next line's value, and MajProc
        /// returns that percentage of Price × Quantity; other types give 0. For example, MajProc 5
        /// on a 20.00 line total gives 1.00.
        /// </summary>
        public decimal IncreasValue(ReceiptLine x, int lineNumber)
        {
            decimal vInc = 0;
            decimal pretTotal = x.Price * x.Quantity;

            switch (this.GetNextPozDiscountType(lineNumber))
            {
                case "MajVal":
                    vInc = this.GetNextPozDiscountValue(lineNumber);
                    break;
                case "MajProc":
                    vInc = pretTotal * this.GetNextPozDiscountValue(lineNumber) / 100;
                    break;
            }

            return vInc;
        }

        /// <summary>
        /// Recomputes the receipt total from its lines and decides whether the payments cover it.
        /// It passes LineNumber - 1 as the position to the next-line helpers. LineNumber must
        /// therefore be the 1-based index of the line in ReceiptLines for the adjustment found here
        /// to match the one PrintBon sends. Enumerable.Sum throws on a null source, so ReceiptLines
        /// and ReceiptPayments must be set.
        /// </summary>
        public async Task<OperationResult> CheckReceiptValue(Receipt rec)
        {
            OperationResult resultOperation = new OperationResult(false, "", "", null);
            decimal totalValue = 0;
            // Each sale adds Price × Quantity minus its next-line discount plus its markup. The
            // sum is rounded to 2 decimals with halves away from zero. For example, 2 × 10.00
            // followed by DiscountProc 10 adds 18.00.
            totalValue = Math.Round(rec.ReceiptLines.Where(x => x.RType == "Sale").Sum(x => (x.Price * x.Quantity) - this.DiscountValue(x, x.LineNumber - 1) + this.IncreasValue(x, x.LineNumber - 1)), 2, MidpointRounding.AwayFromZero);            
            // Void and Return lines are subtracted as positive Price × Quantity, matching the
            // negated price PrintBon sends for them.
            decimal TotalValueVoid = rec.ReceiptLines.Where(x => x.RType == "Void").Sum(x => (x.Price * x.Quantity));
            decimal TotalValueReturn = rec.ReceiptLines.Where(x => x.RType == "Return").Sum(x => (x.Price * x.Quantity));
            totalValue = totalValue - TotalValueVoid - TotalValueReturn;
            // Subtotal adjustments are summed as a positive figure for discounts and a negative
            // one for markups, with percentages taken of the running total. For example, 90.00 of
            // sales with DiscountProc 10 after a Subtotal gives 9.00, so valoareBonFinal is 81.00.
            decimal subTotalValue = Math.Round(rec.ReceiptLines.Where(x => x.RType == "Subtotal").Sum(x =>
                (this.GetNextPozDiscountType(x.LineNumber - 1) == "DiscountVal" ? this.GetNextPozDiscountValue(x.LineNumber - 1) : 0) +
                (this.GetNextPozDiscountType(x.LineNumber - 1) == "DiscountProc" ? (totalValue * this.GetNextPozDiscountValue(x.LineNumber - 1) / 100) : 0) -
                (this.GetNextPozDiscountType(x.LineNumber - 1) == "MajVal" ? this.GetNextPozDiscountValue(x.LineNumber - 1) : 0) -
                (this.GetNextPozDiscountType(x.LineNumber - 1) == "MajProc" ? (totalValue * this.GetNextPozDiscountValue(x.LineNumber - 1) / 100) : 0)
                )
            , 2, MidpointRounding.AwayFromZero);
            var valoareBonFinal = totalValue - subTotalValue;
            var sumaIncasari = rec.ReceiptPayments.Sum(x => x.Amount);
            // When the only payment has PaymentType "2", it must match the total: the receipt fails
            // if that payment is larger, and also if it is short by no more than the tolerance.
            if((rec.ReceiptPayments.FirstOrDefault(x=>x.PaymentType == "2") != null) && (rec.ReceiptPayments.Count == 1))
            {
                // This failure and the next one carry no error code and an empty ResultInfo.
                if(sumaIncasari > valoareBonFinal)
                {
                    resultOperation.Succeded = false;
                    return resultOperation;
                }
                else
                {
                    if((valoareBonFinal-sumaIncasari) > 0 && (valoareBonFinal-sumaIncasari) <= AppSettings.DiferentaInchidereBon)
                    {
                        resultOperation.Succeded = false;
                        return resultOperation;
                    }
                }
            }
            // Otherwise the receipt passes when it is paid in full, or is short by at most
            // DiferentaInchidereBon. For example, with 81.00 due and a 0.05 tolerance, 80.98 paid
            // passes, while 80.00 fails with DiferentaBonInchidereFortata.
            if (sumaIncasari >= valoareBonFinal)
            {
                resultOperation.Succeded = true;
                return resultOperation;
            }
            if ((valoareBonFinal - sumaIncasari) <= AppSettings.DiferentaInchidereBon)
            {
                resultOperation.Succeded = true;
                return resultOperation;
            }

            if (sumaIncasari < valoareBonFinal)
            {
                resultOperation.Succeded = false;
                resultOperation.ErrorCode = CommonMelvavelErrors.DiferentaBonInchidereFortata.ErrorCode;
                resultOperation.ResultInfo = CommonMelvavelErrors.DiferentaBonInchidereFortata.ErrorInfo;
                resultOperation.MelvavelErrors.Add(CommonMelvavelErrors.DiferentaBonInchidereFortata);
                return resultOperation;
            }
            return resultOperation;
        }

        /// <summary>
        /// Prints the receipt's Text and BarCode lines as a non-fiscal receipt between
        /// OpenNonFiscal and CloseNonFiscal; other line types are ignored. The first failing text
        /// line stops the loop and records its position, and the close is then skipped.
        /// </summary>
        public async Task<OperationResult> PrintBonNefiscal()
        {
            var operationResult = new OperationResult(true, "", "", null);
            if (receipt != null)
            {
                int pozCurenta = 0;
                try
                {
                    int opNum = 1;
                    string opPass = "0";
                    OperationResult resultLine = await this.OpenNonFiscal(opNum, opPass);
                    if (!resultLine.Succeded)
                    {
                        operationResult = resultLine;
                        // Only the exact message "Eroare conectare" is mapped to the
                        // EroareConectareCasa error and pushed as a notification. Any other open
                        // failure is returned with its own message.
                        if (!operationResult.Succeded && operationResult.ResultInfo == "Eroare conectare")
                        {
                            MelvavelError error = CommonMelvavelErrors.EroareConectareCasa;
                            operationResult.Succeded = false;
                            operationResult.ResultInfo = error.ErrorInfo;
                            operationResult.ErrorCode = error.ErrorCode;
                            Message.PushNotificationWithLog("Deschidere Bon Fiscal", operationResult.ResultInfo, operationResult.ErrorCode);

                        }
                    }
                    if (resultLine.Succeded)
                    {
                        if (receipt.ReceiptLines != null && receipt.ReceiptLines.Count > 0)
                        {
                            foreach (ReceiptLine receiptLine in receipt.ReceiptLines)
                            {
                                if (receiptLine.RType == "Text")
                                {
                                    if (operationResult.Succeded)
                                    {
                                        string lineText = receiptLine.Article;
                                        // Text is cut to 42 characters and padded with spaces
                                        // taken from spatii. PrintText then pads or cuts it to
                                        // TextLineWidth, so with the default 38, a 50-character
                                        // line prints as its first 38 characters.
                                        if (lineText.Length > 42)
                                        {
                                            lineText = lineText.Substring(0, 42);
                                        }
                                        string spatii = "                                                                ";
                                        lineText = lineText + spatii.Substring(0, spatii.Length - lineText.Length);
                                        OperationResult resultLineText = await PrintText(lineText);
                                        if (!resultLineText.Succeded)
                                        {
                                            operationResult = resultLineText;
                                            operationResult.ErrorLine = receiptLine.LineNumber;
                                            operationResult.ErrorLineSource = receiptLine.LineSource;

                                            break;
                                        }
                                    }
                                }
                                if (receiptLine.RType == "BarCode")
                                {
                                    if (operationResult.Succeded)
                                    {
                                        // Barcode failures are not caught here. They fall to the
                                        // outer catch, which records the message but no line
                                        // number.
                                        string barcodeType = receiptLine.StrR1;
                                        string barcodeDataType = receiptLine.StrR2;
                                        string barcodeData = receiptLine.Article;
                                        await PrintBarcode(barcodeType, barcodeData.Length, barcodeData);
                                    }
                                }
                                pozCurenta++;
                            }
                        }
                        if (operationResult.Succeded)
                        {
                            // The result of CloseNonFiscal is not checked.
                            await CloseNonFiscal();
                        }
                    }
                }
                catch (Exception e)
                {
                    operationResult.Succeded = false;
                    operationResult.ResultInfo = e.Message;
                }
            }
            // Every outcome is stored on the receipt.
            if (Receipt != null)
            {
                Receipt.OperationResult = operationResult;
            }
            return operationResult;
        }

        /// <summary>
        /// Sends command 9 and turns any exception into a failed result carrying its message.
        /// </summary>
        public async Task<OperationResult> AnulareBon()
        {
            OperationResult result = new OperationResult(true, "", "", null);

            try
            {
                await SendCommand(true, "9");
            }
            catch (Exception e)
            {
                result = new OperationResult(false, e.Message, "", null);
            }
            return result;
        }

        /// <summary>
        /// Sends the fixed prefix ;1;0   ;0; followed by the amount with a dot separator. For
        /// example, 25.5 goes out as ;1;0   ;0;25.50. Any exception becomes a failed result.
        /// </summary>
        public async Task<OperationResult> CashIn(decimal amount)
        {
            OperationResult result = new OperationResult(true, "", "", null);

            try
            {
                await SendCommand(true, ";1;0   ;0;" + amount.ToString("0.00").Replace(",", "."));
            }
            catch (Exception e)
            {
                result = new OperationResult(false, e.Message, "", null);
            }

            return result;
        }

        /// <summary>
        /// Same command as CashIn, with a minus sign before the amount text: 25.5 goes out as ;1;0
        /// ;0;-25.50.
        /// </summary>
        public async Task<OperationResult> CashOut(decimal amount)
        {
            OperationResult result = new OperationResult(true, "", "", null);

            try
            {
                await SendCommand(true, ";1;0   ;0;-" + amount.ToString("0.00").Replace(",", "."));
            }
            catch (Exception e)
            {
                result = new OperationResult(false, e.Message, "", null);
            }

            return result;
        }

        /// <summary>
        /// Formats "{0}" with '*', so the frame carries the single character *. PrintBon sends the
        /// same command for DeschidereSertar lines.
        /// </summary>
        public async Task<OperationResult> DeschideSertar()
        {
            OperationResult result = new OperationResult(true, "", "", null);

            try
            {
                await SendCommand(true, "{0}", '*');
            }
            catch (Exception e)
            {
                result = new OperationResult(false, e.Message, "", null);
            }

            return result;
        }

        /// <summary>
        /// Sends command 8, the same one CloseFiscalReceipt sends, but without its 200 ms pause.
        /// </summary>
        public async Task<OperationResult> InchidereBon()
        {
            OperationResult result = new OperationResult(true, "", "", null);
            try
            {
                await SendCommand(true, "8");
            }
            catch (Exception e)
            {
                result = new OperationResult(false, e.Message, "", null);
            }
            return result;
        }

        /// <summary>
        /// Runs a report or export for a date range. Both dates are first turned into Z numbers
        /// with commands Z1 and Z2, and type then picks the command. Type 11 sends x, 12 sends y
        /// and 211 sends |J1;Z; type 13 reads a paged answer into Export/MF, and 221 reads raw
        /// bytes into Export/JE. Other types only do the Z lookups. The returned result is always
        /// success, and exceptions propagate to the caller.
        /// </summary>
        public async Task<OperationResult> Rapoarte(DateTime deLa, DateTime panaLa, int type)
        {
            OperationResult result = new OperationResult(true, "", "", null);

            string z1 = await ZNumber(deLa, 1);
            string z2 = await ZNumber(panaLa, 2);

            if (type == 11)
            {
                await SendCommandGetArray("x" + z1 + ";" + z2);
            }
            if (type == 12)
            {
                await SendCommandGetArray("y" + z1 + ";" + z2);
            }
            if (type == 13)
            {
                // Type 13 first sends a and I, then UF;4etene, whose answer CitestePagini reads.
                // The a reply must have at least two fields, or indexing it throws.
                string[] comanda1 = await SendCommandGetArray("a");
                string resp1 = comanda1[1];

                string output = await SendCommandGetString(@"I");
                string my2 = output.Substring(1);
                char[] delimitator = { ';' };
                await SendCommand(true, "UF;4etene");
                List<byte> dataByte = await CitestePagini();
                string fileNameFinal = "Raport_JE_Perioada " + deLa.ToString("dd.MM.yyyy") + " - " + panaLa.ToString("dd.MM.yyyy") + ".txt";
                if (!String.IsNullOrEmpty(fileNameFinal))
                {
                    // An empty transfer writes no file.
                    if (dataByte.Count > 0)
                    {
                        File.WriteAllBytes(Path.Combine(AppSettings.MainFolder + "/Export/MF", fileNameFinal), dataByte.ToArray());
                    }
                }
            }
            if (type == 211)
            {
                await SendCommandGetArray("|J1;Z;" + z1 + ";" + z2);
            }
            if (type == 221)
            {
                // An existing file for the same period is deleted first, so the text written below
                // replaces it.
                if (File.Exists(AppSettings.MainFolder + "/Export/JE/Raport_JE_Perioada " + deLa.ToString("dd.MM.yyyy") + " - " + panaLa.ToString("dd.MM.yyyy") + ".txt"))
                {
                    File.Delete(AppSettings.MainFolder + "/Export/JE/Raport_JE_Perioada " + deLa.ToString("dd.MM.yyyy") + " - " + panaLa.ToString("dd.MM.yyyy") + ".txt");
                }
                await SendCommandGetArray("|J0;Z;" + z1 + ";" + z2 + ";4");
                List<byte> list = new List<byte>();
                // This answer has no length header. Bytes are read until ReadByte throws, for
                // example on a read timeout, and that exception only ends the loop. Decoding as
                // ASCII turns any byte above 127 into '?'.
                while (true)
                {
                    try
                    {
                        int value = await melvavelConnection.ReadByte();
                        list.Add((byte)value);
                    }
                    catch (Exception e)
                    {
                        break;
                    }
                }
                string content = System.Text.Encoding.ASCII.GetString(list.ToArray());
                File.WriteAllText(AppSettings.MainFolder + "/Export/JE/Raport_JE_Perioada " + deLa.ToString("dd.MM.yyyy") + " - " + panaLa.ToString("dd.MM.yyyy") + ".txt", content);
            }

            return result;
        }

        /// <summary>
        /// Reads a paged answer: a header line "total;pages", then pages of a 2-byte little-endian
        /// length, the data and 2 CRC bytes; each header and good page is acknowledged with
        /// "OK\r\n". Waiting more than 30 s for a page ends with a timeout error.
        /// </summary>
        private async Task<List<byte>> CitestePagini()
        {
            List<byte> dataByte = new List<byte>();
            int line;
            List<byte> headerBytes = new List<byte>();
            while (true)
            {
                // Header bytes are collected until byte 10 and echoed to the console as numbers.
                if ((line = await melvavelConnection.ReadByte()) != ETX)
                {
                    headerBytes.Add((byte)line);
                    Console.Write(line);
                    Console.Write(' ');
                    continue;
                }
                break;
            }
            byte[] arr = Encoding.ASCII.GetBytes("OK\r\n");
            melvavelConnection.Write(arr);

            // The first field is the total byte count that ends the page loop; the second is
            // parsed as the page count. For example, a header 5000;3 reads pages until at least
            // 5000 bytes are held.
            string[] resPage = Encoding.ASCII.GetString(headerBytes.ToArray()).Split(new char[] { ';' });
            int nrTotal = int.Parse(resPage[0]);
            int countTotal = int.Parse(resPage[1].Trim());
            Crc16 crc16 = new Crc16();
            DateTime lastPageTime = DateTime.Now;
            while (true)
            {
                if (dataByte.Count >= nrTotal)
                {
                    break;
                }
                // Each page starts with a two-byte little-endian length. For example, bytes 0x10
                // then 0x02 give 0x0210, which is 528.
                int l = await melvavelConnection.ReadByte();
                int lengthLow = l;
                l = await melvavelConnection.ReadByte();
                int pageLength = (l << 8) + lengthLow;
                while ((DateTime.Now - lastPageTime).TotalMilliseconds < 30000)
                {
                    // The page is read only once its length plus the 2 CRC bytes are buffered.
                    // Until then the loop sleeps 50 ms per check.
                    if (melvavelConnection.Avaible() >= pageLength + 2)
                    {
                        byte[] page = new byte[pageLength];
                        melvavelConnection.Read(page, 0, page.Length);

                        l = await melvavelConnection.ReadByte();
                        int crcLow = l;
                        l = await melvavelConnection.ReadByte();
                        byte[] computedCrc = crc16.ComputeHash(page);
                        // The CRC bytes arrive low byte first and are compared with the first two
                        // bytes of Crc16.ComputeHash over the page. A mismatch sends no OK and
                        // does not reset the 30 s timer.
                        if (crcLow == computedCrc[0] && l == computedCrc[1])
                        {
                            dataByte.AddRange(page);
                            arr = Encoding.ASCII.GetBytes("OK\r\n");
                            melvavelConnection.Write(arr);
                            lastPageTime = DateTime.Now;
                            break;
                        }
                    }
                    else
                    {
                        Thread.Sleep(50);
                    }
                    if ((DateTime.Now - lastPageTime).TotalMilliseconds >= 30000)
                    {
                        throw new TremolException(FiscalStatusCode.Status102);
                    }
                }
            }
            return dataByte;
        }

        /// <summary>
        /// Shows two lines on the customer display with command '$'.
        /// </summary>
        public async Task<OperationResult> MesajDisplay(string rand1, string rand2)
        {
            OperationResult result = new OperationResult(true, "", "", null);
            try
            {
                // Each row is padded or cut to 20 characters: "Total" becomes "Total" followed by
                // 15 spaces. A null row throws from fix_len and comes back as a failed result.
                await SendCommand(true, "${0};{1}", fix_len(rand1, 20), fix_len(rand2, 20));
            }
            catch (Exception e)
            {
                result = new OperationResult(false, e.Message, "", null);
            }
            return result;
        }

        /// <summary>
        /// Exports the XML files of the period; the dates are turned into Z numbers as Rapoarte does.
        /// </summary>
        public async Task<OperationResult> ExportAnafFiles(DateTime deLa, DateTime panaLa, string exportPath)
        {
            try
            {
                // ZNumber returns the second reply field as text. A parse failure or a short reply
                // is caught and returned as a failed result. The file name uses the dates in
                // dd-MM-yyyy form.
                int z1 = int.Parse(await ZNumber(deLa, 1));
                int z2 = int.Parse(await ZNumber(panaLa, 2));
                return await ExportAnafFiles(z1, z2, exportPath, "XML_Perioada_" + deLa.ToString("dd-MM-yyyy") + "_" + panaLa.ToString("dd-MM-yyyy") + ".zip");
            }
            catch (Exception e)
            {
                return new OperationResult(false, e.Message, "", null);
            }
        }

        /// <summary>
        /// Names the archive after the Z range; for example, Z 10 to 12 gives XML_Z_10_12.zip.
        /// </summary>
        public async Task<OperationResult> ExportAnafFiles(int nrZDeLa, int nrZPanaLa, string exportPath)
        {
            return await ExportAnafFiles(nrZDeLa, nrZPanaLa, exportPath, "XML_Z_" + nrZDeLa + "_" + nrZPanaLa + ".zip");
        }

        /// <summary>
        /// Asks the device for the XML archive of the Z range and writes it into exportPath;
        /// ResultInfo is the full path of the written file.
        /// </summary>
        private async Task<OperationResult> ExportAnafFiles(int nrZDeLa, int nrZPanaLa, string exportPath, string numeFisier)
        {
            try
            {
                // Sends |J0;Z;from;to;X and reads the paged answer. CreateDirectory does nothing
                // when the folder already exists, and WriteAllBytes overwrites a file of the same
                // name.
                await SendCommand(true, "|J0;Z;{0};{1};X", nrZDeLa, nrZPanaLa);
                List<byte> dataByte = await CitestePagini();
                Directory.CreateDirectory(exportPath);
                string fisier = Path.Combine(exportPath, numeFisier);
                File.WriteAllBytes(fisier, dataByte.ToArray());
                return new OperationResult(true, fisier, "", null);
            }
            catch (Exception e)
            {
                return new OperationResult(false, e.Message, "", null);
            }
        }

        public OperationResult SaveSettings(Setting setting)
        {
            throw new NotImplementedException();
        }

        public Task<OperationResult> SetariEchipament()
        {
            throw new NotImplementedException();
        }

        public OperationResult ExecutaOperatiune(out object objReturn, string operatiune)
        {
            throw new NotImplementedException();
        }

        public Task<OperationResult> CreatePacket(int command, string arguments)
        {
            throw new NotImplementedException();
        }

        public Task<string> ReadPacket()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Queries the device for param InfoDevice or InfoFiscalCode; any other value returns
        /// success with an empty ResultInfo. Exceptions in either query are caught and leave result
        /// as it was when they were thrown, so a failure before the reply is read leaves the
        /// initial success with empty ResultInfo.
        /// </summary>
        public async Task<OperationResult> TestDriver(int param)
        {
            OperationResult result = new OperationResult(true, "", "", null);

            if (param == FiscalDevice.InfoDevice)
            {
                try
                {
                    // Only the first field of the reply is used. A reply that contains four NUL
                    // characters is reported as failed and is not stored as SerialEchipament.
                    string[] response = await SendCommandGetArray("{0}", '`');
                    if (response.Length < 1)
                    {
                        throw new TremolException(FiscalStatusCode.Status106);
                    }
                    result = new OperationResult(true, response[0], "", null);

                    if (response[0].Contains("\0\0\0\0"))
                    {
                        result = new OperationResult(false, response[0], "", null);
                    }
                    else
                    {
                        AppSettings.SerialEchipament = response[0];
                        AppSettings.SetSettings();
                    }
                }
                catch (Exception e)
                {

                }
            }
            if (param == FiscalDevice.InfoFiscalCode)
            {
                try
                {
                    // The fiscal-code query uses command a and applies the same NUL test, but
                    // stores nothing.
                    string[] response = await SendCommandGetArray("{0}", 'a');
                    if (response.Length < 1)
                    {
                        throw new TremolException(FiscalStatusCode.Status106);
                    }
                    result = new OperationResult(true, response[0], "", null);
                    if (response[0].Contains("\0\0\0\0"))
                    {
                        result = new OperationResult(false, response[0], "", null);
                    }
                }
                catch (Exception e)
                {

                }
            }

            return result;
        }

        /// <summary>
        /// Sends the daily report command |X through ReportDaily. Every failure is returned with
        /// the EroareConectareCasa code and text. Only a failure whose message is exactly "Eroare
        /// conectare" is also pushed as a notification.
        /// </summary>
        public async Task<OperationResult> XReport()
        {
            OperationResult resultOperation = new OperationResult(true, "", "", null);
            try
            {
                await ReportDaily(false, false);
            }
            catch (Exception e)
            {
                resultOperation = new OperationResult(false, e.Message, "", null);
            }
            if (!resultOperation.Succeded)
            {
                if (resultOperation.ResultInfo == "Eroare conectare")
                {
                    MelvavelError error = CommonMelvavelErrors.EroareConectareCasa;
                    resultOperation.Succeded = false;
                    resultOperation.ResultInfo = error.ErrorInfo;
                    resultOperation.ErrorCode = error.ErrorCode;
                    Message.PushNotificationWithLog("Raport X", resultOperation.ResultInfo, resultOperation.ErrorCode);
                    return resultOperation;
                }
                else
                {
                    if (resultOperation.ResultInfo != "Eroare conectare")
                    {
                        MelvavelError error = CommonMelvavelErrors.EroareConectareCasa;
                        resultOperation.Succeded = false;
                        resultOperation.ResultInfo = error.ErrorInfo;
                        resultOperation.ErrorCode = error.ErrorCode;
                        return resultOperation;
                    }
                    else
                    {
                        return resultOperation;
                    }
                }
            }
            return resultOperation;
        }
        /// <summary>
        /// Same handling as XReport, but ReportDaily sends |Z.
        /// </summary>
        public async Task<OperationResult> ZReport()
        {
            OperationResult resultOperation = new OperationResult(true, "", "", null);
            try
            {
                await ReportDaily(true, false);
            }
            catch (Exception e)
            {
                resultOperation = new OperationResult(false, e.Message, "", null);
            }
            if (!resultOperation.Succeded)
            {
                if (resultOperation.ResultInfo == "Eroare conectare")
                {
                    MelvavelError error = CommonMelvavelErrors.EroareConectareCasa;
                    resultOperation.Succeded = false;
                    resultOperation.ResultInfo = error.ErrorInfo;
                    resultOperation.ErrorCode = error.ErrorCode;
                    Message.PushNotificationWithLog("Raport X", resultOperation.ResultInfo, resultOperation.ErrorCode);
                    return resultOperation;
                }
                else
                {
                    if (resultOperation.ResultInfo != "Eroare conectare")
                    {
                        MelvavelError error = CommonMelvavelErrors.EroareConectareCasa;
                        resultOperation.Succeded = false;
                        resultOperation.ResultInfo = error.ErrorInfo;
                        resultOperation.ErrorCode = error.ErrorCode;
                        return resultOperation;
                    }
                    else
                    {
                        return resultOperation;
                    }
                }
            }
            return resultOperation;
        }
        /// <summary>
        /// Compares two hashes as uppercase hex strings built by BitConverter, and throws with both
        /// values in the message when they differ.
        /// </summary>
        private void checkSha(byte[] read_hash, byte[] calc_hash)
        {
            string calculatedHash = BitConverter.ToString(calc_hash).Replace("-", "");
            string receiptHash = BitConverter.ToString(read_hash).Replace("-", "");
            if (calculatedHash != receiptHash)
            {
                throw new Exception(string.Concat(new string[] { "Wrong hash on receipt", "!\n\n", "Calculated hash", ":\n", calculatedHash, "\n", "Receipt hash", ":\n", receiptHash }));
            }
        }
        /// <summary>
        /// Left-pads the decimal text of Value with zeros to four characters: 7 gives 0007 and 123
        /// gives 0123. Text of five or more characters, such as 12345, gives an empty string. A
        /// negative number is padded by its text length, so -5 gives 00-5.
        /// </summary>
        public string CuZero(int Value)
        {
            string Rezultat = "";

            switch (Value.ToString().Length)
            {
                case 1:
                    {
                        Rezultat = "000" + Value.ToString();
                        break;
                    }
                case 2:
                    {
                        Rezultat = "00" + Value.ToString();
                        break;
                    }
                case 3:
                    {
                        Rezultat = "0" + Value.ToString();
                        break;
                    }
                case 4:
                    {
                        Rezultat = Value.ToString();
                        break;
                    }
            }
            return Rezultat;
        }
        /// <summary>
        /// Parses value as an int and returns 0 when parsing fails, so "0042" gives 42 and "abc"
        /// gives 0.
        /// </summary>
        public int FaraZero(string value)
        {
            int result = 0;
            try
            {
                result = int.Parse(value);
            }
            catch (Exception e)
            {

            }

            return result;
        }

        /// <summary>
        /// Rounds with Math.Round's default banker's rounding and prints with the invariant
        /// culture, so the separator is always a dot. With 2 decimals, 2.345 gives 2.34 and 2.355
        /// gives 2.36.
        /// </summary>
        private static string FormatNumber(decimal value, int decimals)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}", new object[] { Math.Round(value, decimals) });
        }
        private static string FormatAmount(decimal value)
        {
            return FormatNumber(value, 2);
        }

        /// <summary>
        /// Operator numbers outside 1 to 99 fail with Status101 before anything is sent.
        /// </summary>
        private static void CheckOperatorNumber(int opNum)
        {
            if ((opNum < 1) || (opNum > 99))
            {
                throw new TremolException(FiscalStatusCode.Status101);
            }
        }
        /// <summary>
        /// Sends 0 followed by the operator, the password padded to 4 and three flag fields 0;0;0;
        /// for operator 1 and password 0 that is 01;0   ;0;0;0. CheckOperatorNumber runs outside
        /// the try, so its exception reaches the caller. Only TremolException is turned into a
        /// result; other exceptions propagate. On success, the device is polled until it is no
        /// longer busy.
        /// </summary>
        public async Task<OperationResult> OpenFiscalReceipt(int opNum, string password)
        {
            OperationResult resultOperation = new OperationResult(true, "", "", null);
            CheckOperatorNumber(opNum);
            try
            {
                await this.SendCommand(true, "0{0};{1};{2};{3};{4}", new object[] { opNum, fix_len(password, 4), '0', '0', '0' });

            }
            catch (TremolException e)
            {
                // The "24 hours without daily report" error fails with ERR102; any other device
                // error fails with its own message.
                if (e.Message.Contains("FP: 24 hours without daily report;"))
                {
                    resultOperation.MelvavelErrors.Add(CommonMelvavelErrors.Depasire24hZ);
                    resultOperation.ErrorCode = "ERR102";
                    resultOperation.Succeded = false;
                    resultOperation.ErrorLineSource = "Amef";
                    resultOperation.ResultInfo = e.Message;
                    return resultOperation;
                }
                return new OperationResult(false, e.Message, "", null);
            }
            await WaitSlowCommand();
            return resultOperation;
        }

        /// <summary>
        /// Same as OpenFiscalReceipt except that the fourth field is 1 (01;0   ;0;1;0), with the
        /// same error mapping and busy wait.
        /// </summary>
        public async Task<OperationResult> OpenStornoReceipt(int opNum, string password)
        {
            OperationResult resultOperation = new OperationResult(true, "", "", null);
            CheckOperatorNumber(opNum);
            try
            {
                await this.SendCommand(true, "0{0};{1};{2};{3};{4}", new object[] { opNum, fix_len(password, 4), '0', '1', '0' });
            }
            catch (TremolException e)
            {
                if (e.Message.Contains("FP: 24 hours without daily report;"))
                {
                    resultOperation.MelvavelErrors.Add(CommonMelvavelErrors.Depasire24hZ);
                    resultOperation.ErrorCode = "ERR102";
                    resultOperation.Succeded = false;
                    resultOperation.ErrorLineSource = "Amef";
                    resultOperation.ResultInfo = e.Message;
                    return resultOperation;
                }
                return new OperationResult(false, e.Message, "", null);
            }
            await WaitSlowCommand();
            return resultOperation;

        }
        /// <summary>
        /// Builds the whole command before checking the operator, so a null text argument throws
        /// from fix_len first. Fields are fixed width: password 4, CIF 15, Client 30, Param1 to
        /// Param4 20 each, and Adresa 30. PrintMode is inserted as given.
        /// </summary>
        public async Task<OperationResult> OpenSpecialFiscalReceipt(int Operator, string OpPass, string PrintMode, string CIF, string Client, string Param1, string Param2, string Param3, string Param4, string Adresa)
        {
            OperationResult resultOperation = new OperationResult(true, "", "", null);
            string command = "0" + Operator.ToString() + ";" + fix_len(OpPass, 4) + ";0;0;" + PrintMode + ";" + fix_len(CIF, 15) + ";" + fix_len(Client, 30) + ";" + fix_len(Param1, 20) + ";" + fix_len(Param2, 20) + ";" + fix_len(Param3, 20) + ";" + fix_len(Param4, 20) + ";" + fix_len(Adresa, 30);
            CheckOperatorNumber(Operator);
            try
            {
                await this.SendCommand(true, command);
            }
            catch (TremolException e)
            {
                if (e.Message.Contains("FP: 24 hours without daily report;"))
                {
                    resultOperation.MelvavelErrors.Add(CommonMelvavelErrors.Depasire24hZ);
                    resultOperation.ErrorCode = "ERR102";
                    resultOperation.Succeded = false;
                    resultOperation.ErrorLineSource = "Amef";
                    resultOperation.ResultInfo = e.Message;
                    return resultOperation;
                }
                return new OperationResult(false, e.Message, "", null);
            }
            await WaitSlowCommand();
            return resultOperation;

        }
        /// <summary>
        /// Sends 8 and pauses 200 ms. Any exception becomes a failed result with its message.
        /// </summary>
        public async Task<OperationResult> CloseFiscalReceipt()
        {
            try
            {
                await SendCommand(true, "8");
                await Task.Delay(200);
            }
            catch(Exception e)
            {
                return new OperationResult(false, e.Message, "", null);
            }
            return new OperationResult(true, "", "", null);
        }

        /// <summary>
        /// Sends the payment command for PaymentType with a double quote where the amount would be;
        /// type 0 gives 50;0;";1. It then waits while the device is busy.
        /// </summary>
        public async Task CloseFiscalReceiptExactSum(string PaymentType)
        {
            string PaymentCommand = "5" + PaymentType + ";0;\";1";
            await this.SendCommand(true, PaymentCommand);
            await WaitSlowCommand();
        }

        private static char Flag(bool value, char forTrue, char forFalse)
        {
            if (!value)
            {
                return forFalse;
            }
            return forTrue;
        }
        /// <summary>
        /// Gives '1' for true and '0' for false, the flag form Subtotal puts in its command.
        /// </summary>
        private static char OzFlag(bool value)
        {
            return Flag(value, '1', '0');
        }
        private static string fix_len(string text, int length)
        {
            return fix_len(text, length, ' ');
        }
        /// <summary>
        /// Pads on the right, then cuts to exactly length: fix_len("AB", 4) gives "AB  " and
        /// fix_len("ABCDEF", 4) gives "ABCD". A null text throws NullReferenceException.
        /// </summary>
        private static string fix_len(string text, int length, char padding)
        {
            return text.PadRight(length, padding).Substring(0, length);
        }
        /// <summary>
        /// Sends command 3 with print and display flags and an optional adjustment, and returns the
        /// amount the device reports. For example, print true, display false and a percentage of
        /// -10 build 31;0,-10%, and a value of -5 builds 31;0;-5. A zero adjustment adds no field.
        /// </summary>
        public async Task<decimal> Subtotal(decimal discount, bool inPercents, bool print, bool onDisplay)
        {
            string command = string.Format("3{0};{1}", OzFlag(print), OzFlag(onDisplay));
            if (discount != 0M)
            {
                if (!inPercents)
                {
                    // Value adjustments must lie in -999999999 to 9999999999 and percentages in
                    // -99.99 to 999.99; otherwise Status101 is raised before sending.
                    if ((discount < -999999999M) || (discount > 9999999999L))
                    {
                        throw new TremolException(FiscalStatusCode.Status101);
                    }
                    command = command + ";" + d2s(discount);
                }
                else
                {
                    if ((discount < -99.99M) || (discount > 999.99M))
                    {
                        throw new TremolException(FiscalStatusCode.Status101);
                    }
                    command = command + "," + d2s(discount) + "%";
                }
            }
            string response = await this.SendCommandGetString(command);
            try
            {
                // The reply is parsed with the invariant culture after spaces and ';' are trimmed.
                // A reply that cannot be parsed becomes error Status106.
                return s2d(response);
            }
            catch
            {
                throw new TremolException(FiscalStatusCode.Status106);
            }
        }
        /// <summary>
        /// Trims spaces and ';' from both ends and parses with the invariant culture, so "12.50;"
        /// gives 12.50.
        /// </summary>
        private static decimal s2d(string str)
        {
            char[] trimChars = new char[] { ' ', ';' };
            return decimal.Parse(str.Trim(trimChars), CultureInfo.InvariantCulture);
        }
        private static string d2s(decimal value)
        {
            return d2s(value, 2);
        }
        /// <summary>
        /// Same formatting as FormatNumber: banker's rounding to the given decimals and a dot
        /// separator.
        /// </summary>
        private static string d2s(decimal value, int decimals)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}", new object[] { Math.Round(value, decimals) });
        }

        /// <summary>
        /// Formats the command with the invariant culture, so numbers in args use a dot, then
        /// encodes it with TextEncoding and sends it through the byte overload. Characters
        /// Windows-1252 cannot hold are replaced by the encoding's replacement fallback.
        /// </summary>
        public async Task<byte[]> SendCommand(bool get_reply, string format, params object[] args)
        {
            byte[] data_cmd = TextEncoding.GetBytes(string.Format(CultureInfo.InvariantCulture, format, args));
            byte[] temp = new byte[100];
            string txt = "";
            try
            {
                temp = await SendCommand(get_reply, data_cmd);
            }
            catch (TremolException ex)
            {
                throw ex;
            }
            return temp;
        }

        /// <summary>
        /// Frames data_cmd, waits for the device to report ready, writes the frame and, when
        /// get_reply is set, returns the data from GetResponse. The frame is byte 2, length + 32,
        /// cmd_id, the data, two checksum bytes and byte 10.
        /// </summary>
        public async Task<byte[]> SendCommand(bool get_reply, byte[] data_cmd)
        {
            this.LastFullRespRaw.Clear();
            // frameLength counts the length byte, the id and the data, so a one-byte command gives
            // 3, sent as 35. Frames above 250 are refused unless the data starts with byte 77.
            int frameLength = data_cmd.Length + 2;
            if (frameLength > 250 && data_cmd[0] != 77)
            {
                throw new TremolException(FiscalStatusCode.Status101);
            }
            byte[] buffer = new byte[data_cmd.Length + 6];
            byte nextId = (byte)(Tremol.next_cmd_id + 1);
            Tremol.next_cmd_id = nextId;
            // cmd_id is next_cmd_id mod 127 plus 32, so ids run from 32 to 158 and then start
            // again. For example, counter 126 gives 158, 127 gives 32 and 128 gives 33.
            this.cmd_id = (byte)(nextId % 127 + 32);
            buffer[0] = Tremol.STX;
            buffer[1] = (byte)(frameLength + 32);
            buffer[2] = this.cmd_id;
            Array.Copy(data_cmd, 0, buffer, 3, data_cmd.Length);
            // The checksum covers the length byte, the id and the data, and is written right after
            // them. For example, command 8 with id 33 XORs 0x23, 0x21 and 0x38 to 0x3A, which is
            // sent as 0x33 0x3A.
            this.MakeCRC(buffer, 1, frameLength);
            buffer[buffer.Length - 1] = ETX;
            this.last_response_raw = null;
            // Pings with BUSY and throw set, so a device that is not ready raises here and nothing
            // is written.
            await this.Ping(BUSY, FiscalStatusCode.Status10A, 10, true);
            try
            {
                // Pending input is dropped so that stale bytes are not read as part of this reply.
                this.melvavelConnection.DiscardInBuffer();
                if (TEST)
                {
                    return null;
                }
                this.melvavelConnection.Write(buffer);
            }
            catch (Exception ex)
            {
                // A timeout while writing maps to Status102. Any other transport failure maps to
                // Status100. GetResponse uses the same split.
                if (ex.GetType() != typeof(TimeoutException))
                {
                    throw new TremolException(FiscalStatusCode.Status100, ex);
                }
                throw new TremolException(FiscalStatusCode.Status102, ex);
            }
            // LastError is reset only after a successful write.
            TremolException.LastError = FiscalStatusCode.None;
            // With get_reply false, the frame is written and no reply is read.
            if (!get_reply)
            {
                return null;
            }
            try
            {
                this.last_response_raw = await GetResponse(buffer);
            }
            catch (TremolException ex)
            {
                throw ex;
            }

            return this.last_response_raw;
        }

        /// <summary>
        /// Splits the reply text on ';' and trims spaces and ';' from each field; "12;ABC ;7" gives
        /// 12, ABC and 7.
        /// </summary>
        public async Task<string[]> SendCommandGetArray(string format, params object[] args)
        {
            string input = await this.SendCommandGetString(format, args);
            if (input != null)
            {
                List<string> list = new List<string>();
                foreach (string item in input.Split(new char[] { ';' }))
                {
                    char[] charsToTrim = { ' ', ';' };
                    list.Add(item.Trim(charsToTrim));
                }
                return list.ToArray();
            }
            return new string[0];
        }

        /// <summary>
        /// Returns the reply data as text, with its first character removed and ';' trimmed at both
        /// ends: data A;5;7 gives 5;7. A reply with no data (null from an ACK) gives an empty
        /// string, and data of one character or less raises Status106.
        /// </summary>
        public async Task<string> SendCommandGetString(string format, params object[] args)
        {
            byte[] temp = new byte[100];

            try
            {
                // An exception from SendCommand is dropped here, and temp keeps its 100 zero
                // bytes. The caller then gets a string of NUL characters, which TestDriver checks
                // for.
                temp = await this.SendCommand(true, format, args);
            }
            catch (Exception e)
            {

            }

            if (temp != null)
            {
                string txt = TextEncoding.GetString(temp, 0, temp.Length);
                if (txt.Length <= 1)
                {
                    throw new TremolException(FiscalStatusCode.Status106);
                }
                return txt.Substring(1).Trim(';');
            }
            return "";
        }

        /// <summary>
        /// XORs length bytes starting at start and writes the result after them as two characters,
        /// each nibble ORed with 0x30: 0x5A gives 0x35 and 0x3A. GetResponse calls it in place to
        /// recompute a reply's checksum.
        /// </summary>
        private void MakeCRC(byte[] data, int start, int length)
        {
            byte crc = 0;
            for (int i = 0; i < length; i++)
            {
                crc = (byte)(crc ^ data[start + i]);
            }
            data[start + length] = (byte)((crc >> 4) | 0x30);
            data[(start + length) + 1] = (byte)((crc & 15) | 0x30);
        }

        /// <summary> Reads the response.
        /// </summary>      
        /// <returns>If response successfully read but no data found in it - null,
        /// else - data without the leading service bytes and the trailing checksum.
        /// </returns>
        public async Task<byte[]> GetResponse(byte[] request)
        {
            this.LastFullRespRaw.Clear();
            ArrayList frameBytes = new ArrayList();
            int received = 0;
            // A RETRY byte from the device lets the request be resent this many times.
            int retriesLeft = this.cmd_retries;
            while (true)
            {
                try
                {
                    // A read timeout becomes Status102, and any other read failure Status100.
                    received = await this.melvavelConnection.ReadByte();
                    this.LastFullRespRaw.Add((byte)received);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() != typeof(TimeoutException))
                    {
                        throw new TremolException(FiscalStatusCode.Status100, ex);
                    }
                    throw new TremolException(FiscalStatusCode.Status102, ex);
                }
                if (frameBytes.Count != 0)
                {
                    // The byte after STX is the length byte. (value - 32) & 127 gives the count of
                    // length byte, id and data, and the id and data are then read in one block.
                    // For example, 0x25 gives 5, so 4 bytes are fetched. The checksum and byte 10
                    // then arrive one at a time.
                    if (frameBytes.Count == 1 && (byte)frameBytes[0] == STX)
                    {
                        int blockLength = (received - 32) & 127;
                        if (blockLength > 1)
                        {
                            byte[] block = new byte[blockLength - 1];
                            int bytesRead = 0;
                            try
                            {
                                bytesRead = this.melvavelConnection.Read(block, 0, block.Length).Length;
                            }
                            catch (Exception)
                            {
                            }
                            frameBytes.Add((byte)received);
                            for (int i = 0; i < bytesRead; i++)
                            {
                                frameBytes.Add(block[i]);
                            }
                            continue;
                        }
                    }
                    if (received == ETX)
                    {
                        // Fewer than 5 collected bytes cannot hold a frame, so they are reported
                        // as Status106.
                        if (frameBytes.Count < 5)
                        {
                            throw new TremolException(FiscalStatusCode.Status106);
                        }
                        // Bytes before the first STX or ACK are discarded.
                        while ((byte)frameBytes[0] != STX && (byte)frameBytes[0] != ACK)
                        {
                            frameBytes.RemoveAt(0);
                        }
                        byte[] frame = (byte[])frameBytes.ToArray(typeof(byte));
                        byte crcHigh = frame[frame.Length - 2];
                        byte crcLow = frame[frame.Length - 1];
                        // The checksum is recomputed in place over everything between the start
                        // byte and the two received checksum bytes. It is then compared with the
                        // copies saved in crcHigh and crcLow.
                        this.MakeCRC(frame, 1, frame.Length - 3);
                        if (frame[frame.Length - 2] != crcHigh || frame[frame.Length - 1] != crcLow)
                        {
                            throw new TremolException(FiscalStatusCode.Status104);
                        }
                        int statusHigh;
                        // A data frame must carry the id of the command just sent and a matching
                        // length byte: frame[1] - 32 must equal the frame length minus STX and the
                        // two checksum bytes. The returned array starts after the id and stops
                        // before the checksum.
                        if (frame[0] != ACK)
                        {
                            if (frame[2] != this.cmd_id)
                            {
                                throw new TremolException(FiscalStatusCode.Status10B);
                            }
                            if (frame[1] - 32 != frame.Length - 3)
                            {
                                throw new TremolException(FiscalStatusCode.Status106);
                            }
                            frame = new byte[frameBytes.Count - 5];
                            frameBytes.CopyTo(3, frame, 0, frame.Length);
                            return frame;
                        }
                        // An ACK frame carries its status as two characters before the checksum.
                        // Digit characters keep their code, since only their low four bits survive
                        // the shift and the byte cast. ':' to '?' and letters from 'A' map to 10
                        // and up. For example, '3','A' gives 0x3A and '0','0' gives 0.
                        byte statusHighChar = frame[frame.Length - 4];
                        byte statusLowChar = frame[frame.Length - 3];
                        if (statusHighChar <= 57)
                        {
                            statusHigh = statusHighChar;
                        }
                        else if (statusHighChar <= 63)
                        {
                            statusHigh = statusHighChar - 48;
                        }
                        else
                        {
                            statusHigh = statusHighChar - 55;
                        }
                        int statusHighNibble = statusHigh << 4;
                        byte statusLow;
                        if (statusLowChar <= 57)
                        {
                            statusLow = statusLowChar;
                        }
                        else if (statusLowChar <= 63)
                        {
                            statusLow = (byte)(statusLowChar - 48);
                        }
                        else
                        {
                            statusLow = (byte)(statusLowChar - 55);
                        }
                        byte status = (byte)(statusHighNibble | (statusLow & 15));
                        // Any non-zero status becomes a TremolException that carries that code. A zero
                        // status means success with no data, and null is returned.
                        if (status != 0)
                        {
                            throw new TremolException(status);
                        }
                        return null;
                    }
                }
                else
                {
                    // These control bytes count only when they are the first byte of a reply.
                    if (received == ANTIECHO)
                    {
                        throw new TremolException(FiscalStatusCode.Status10E);
                    }
                    if (received == NACK)
                    {
                        throw new TremolException(FiscalStatusCode.Status103);
                    }
                    if (received == RETRY)
                    {
                        // Once the retries are used up, or when there is no request to resend,
                        // RETRY becomes Status107.
                        if (retriesLeft <= 0 || request == null)
                        {
                            throw new TremolException(FiscalStatusCode.Status107);
                        }
                        // The collected bytes are discarded, and the same request is written again
                        // after 50 ms.
                        retriesLeft--;
                        frameBytes.Clear();
                        this.LastFullRespRaw.Clear();
                        Thread.Sleep(50);
                        this.melvavelConnection.Write(request);
                        continue;
                    }
                }
                frameBytes.Add((byte)received);
                // An ACK reply may hold at most 6 bytes before its byte 10; a longer one is
                // Status105.
                if (frameBytes.Count > 6 && (byte)frameBytes[0] == ACK)
                {
                    throw new TremolException(FiscalStatusCode.Status105);
                }
                // After 256 bytes with no terminating 10, reading stops and the reply is reported
                // as malformed (Status106).
                if (frameBytes.Count > 255)
                {
                    break;
                }
            }
            throw new TremolException(FiscalStatusCode.Status106);
        }

        /// <summary>
        /// Sends a ping and interprets the single status byte that comes back. It returns None
        /// when the device is ready, and otherwise res_default or a specific error.
        /// </summary>
        internal async Task<FiscalStatusCode> Ping(byte ping_code, FiscalStatusCode res_default, int retries, bool throw_exception)
        {
            if (TEST)
            {
                return FiscalStatusCode.None;
            }
            TremolException.LastError = FiscalStatusCode.None;
            // Without a connection, the result is Status10F, thrown or returned according to
            // throw_exception.
            if (this.melvavelConnection == null)
            {
                if (throw_exception)
                {
                    throw new TremolException(FiscalStatusCode.Status10F);
                }
                return FiscalStatusCode.Status10F;
            }
            byte sentPing = ANTIECHO;
            byte[] buffer;
            // The bytes sent depend on new_ping. While it is unknown, Ping sends PING_NEW then
            // ping_code; in the old style, ANTIECHO then ping_code; in the new style, PING_NEW
            // alone. sentPing is the byte an echo would repeat: PING_NEW in the new style,
            // ANTIECHO otherwise.
            if (!this.new_ping.HasValue || !this.new_ping.GetValueOrDefault())
            {
                buffer = new byte[]
                {
                    ANTIECHO,
                    ping_code
                };
                if (!this.new_ping.HasValue)
                {
                    buffer[0] = PING_NEW;
                }
            }
            else
            {
                buffer = new byte[]
                {
                    PING_NEW
                };
                sentPing = PING_NEW;
            }
            this.melvavelConnection.DiscardInBuffer();
            int attempts = retries;
            // Each attempt clears the input, writes the ping and reads one byte. Any byte other
            // than -1 raises the limit to 200 attempts, so a device that answers but is not ready
            // is polled far longer than a silent one.
            for (int i = 0; i < attempts; i++)
            {
                int answer = 0;
                this.melvavelConnection.DiscardInBuffer();
                this.melvavelConnection.Write(buffer);
                try
                {
                    answer = await this.melvavelConnection.ReadByte();
                    if (answer != -1)
                    {
                        attempts = 200;
                    }
                    // The first answer fixes the ping style for this instance: PING or BUSY means
                    // the old style, and anything else means the new style.
                    if (this.new_ping == null)
                    {
                        if (answer == PING || answer == BUSY)
                        {
                            this.new_ping = new bool?(false);
                        }
                        else
                        {
                            this.new_ping = new bool?(true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A read failure is rethrown as a plain Exception with the same message, not
                    // as TremolException.
                    throw new Exception(ex.Message);
                }
                if (answer != ping_code)
                {
                    byte faultClass = (byte)(answer & 240);
                    // The high nibble selects a fault class. 0x60 maps to Status111, 0x50 to
                    // Status113 and 0x70 to Status112.
                    if (faultClass == 0x60)
                    {
                        throw new TremolException(FiscalStatusCode.Status111);
                    }
                    if (faultClass == 0x50)
                    {
                        throw new TremolException(FiscalStatusCode.Status113);
                    }
                    if (faultClass == 0x70)
                    {
                        throw new TremolException(FiscalStatusCode.Status112);
                    }
                    // With the newer ping, a 01xxxxxx byte is a status mask. Bit 1 raises
                    // Status110. Bit 0 on a BUSY probe means still busy. Otherwise the device is
                    // ready.
                    if (this.new_ping == true && (answer & 192) == 64)
                    {
                        if ((answer & 2) != 0)
                        {
                            res_default = FiscalStatusCode.Status110;
                            throw new TremolException(FiscalStatusCode.Status110);
                        }
                        if ((answer & 1) != 0 && ping_code == BUSY)
                        {
                            res_default = FiscalStatusCode.Status10A;
                        }
                        else
                        {
                            if ((answer & 2) == 0)
                            {
                                return FiscalStatusCode.None;
                            }
                            res_default = FiscalStatusCode.Status110;
                        }
                    }
                    // OUTOFPAPER makes Status110 the result if no later attempt succeeds.
                    if (answer == OUTOFPAPER)
                    {
                        res_default = FiscalStatusCode.Status110;
                    }
                    // If the byte equals the ping byte that was sent, it is treated as the line
                    // echoing the request back, and the result is Status10E.
                    if (answer == sentPing)
                    {
                        if (throw_exception)
                        {
                            throw new TremolException(FiscalStatusCode.Status10E);
                        }
                        return FiscalStatusCode.Status10E;
                    }
                }
                else
                {
                    return FiscalStatusCode.None;
                }
            }
            // After all attempts, the last res_default is recorded in LastError and then thrown or
            // returned. IsPrinterBusy relies on Status10A coming back from here when BUSY probes
            // keep failing.
            if (res_default != FiscalStatusCode.None)
            {
                TremolException.LastError = res_default;
            }
            if (throw_exception)
            {
                throw new TremolException(res_default);
            }
            return res_default;
        }

        /// <summary> Waits while the printer is busy. Some printer commands are slow and after
        /// returning response printer is still busy for some time.
        /// </summary>        
        private async Task WaitSlowCommand()
        {
            if (this.WaitAfterSlowCommands)
            {
                try
                {
                    // Waits up to 20 s. The timeout and any ping error are swallowed, so callers
                    // go on even if the device is still busy.
                    await this.WaitIfBusy(20000, true);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Polls IsPrinterBusy every 100 ms on the calling thread. It returns false as soon as the
        /// device is not busy; once timeout ms pass, it throws Status10D or returns true. A
        /// negative timeout polls with no limit.
        /// </summary>
        public async Task<bool> WaitIfBusy(int timeout, bool throw_exception)
        {

            DateTime dateTime = DateTime.Now.AddMilliseconds(timeout);
            do
            {
                if (!await IsPrinterBusy())
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            while ((timeout < 0) ? true : (DateTime.Now.CompareTo(dateTime) < 0));
            if (throw_exception)
            {
                throw new TremolException(FiscalStatusCode.Status10D);
            }
            return true;
        }

        public async Task<bool> IsPrinterBusy()
        {
            // Uses BUSY (5) as the ping code, so only the Status10A result means busy. Every other
            // outcome counts as not busy.
            return (await this.Ping(BUSY, FiscalStatusCode.Status10A, this.ping_retries, false) == FiscalStatusCode.Status10A);
        }
        public async Task ReportDaily(bool zero, bool extended)
        {
            // Sends two characters: '|', or the DEL character 0x7F when extended, followed by Z or
            // X. For example, zero true and extended false sends |Z.
            await this.SendCommand(true, "{0}{1}", new object[] { extended ? '\u007F' : '|', zero ? 'Z' : 'X' });
        }

        /// <summary>
        /// Turns reply bytes into a string, with each byte below 0x80 becoming the same character.
        /// Higher bytes are appended unchanged unless codePage equals 0x4e3. In that case the pair
        /// table is searched for the byte in an odd slot, and the value in the even slot before it
        /// is appended; a byte that is not found adds nothing.
        /// </summary>
        private string ToUnicode(byte[] data)
        {
            StringBuilder builder = new StringBuilder(data.Length);
            int[] cyrillicMap = new int[] { 0x402, 0x80, 0x403, 0x81, 0x201a, 130, 0x453, 0x83, 0x201e, 0x84, 0x2026, 0x85, 0x2020, 0x86, 0x2021, 0x87, 0x20ac,
                136, 0x2030, 0x89, 0x409, 0x8a, 0x2039, 0x8b, 0x40a, 140, 0x40c, 0x8d, 0x40b, 0x8e, 0x40f, 0x8f, 0x452, 0x90, 0x2018, 0x91, 0x2019, 0x92, 0x201c,
                0x93, 0x201d, 0x94, 0x2022, 0x95, 0x2013, 150, 0x2014, 0x97, 0x2122, 0x99, 0x459, 0x9a, 0x203a, 0x9b, 0x45a, 0x9c, 0x45c, 0x9d, 0x45b, 0x9e, 0x45f,
                0x9f, 160, 160, 0x40e, 0xa1, 0x45e, 0xa2, 0x408, 0xa3, 0xa4, 0xa4, 0x490, 0xa5, 0xa6, 0xa6, 0xa7, 0xa7, 0x401, 0xa8, 0xa9, 0xa9, 0x404, 0xaa,
                0xab, 0xab, 0xac, 0xac, 0xad, 0xad, 0xae, 0xae, 0x407, 0xaf, 0xb0, 0xb0, 0xb1, 0xb1, 0x406, 0xb2, 0x456, 0xb3, 0x491, 180, 0xb5, 0xb5, 0xb6, 0xb6,
                0xb7, 0xb7, 0x451, 0xb8, 0x2116, 0xb9, 0x454, 0xba, 0xbb, 0xbb, 0x458, 0xbc, 0x405, 0xbd, 0x455, 190, 0x457, 0xbf, 0x410, 0xc0, 0x411, 0xc1, 0x412,
                0xc2, 0x413, 0xc3, 0x414, 0xc4, 0x415, 0xc5, 0x416, 0xc6, 0x417, 0xc7, 0x418, 200, 0x419, 0xc9, 0x41a, 0xca, 0x41b, 0xcb, 0x41c, 0xcc, 0x41d, 0xcd,
                0x41e, 0xce, 0x41f, 0xcf, 0x420, 0xd0, 0x421, 0xd1, 0x422, 210, 0x423, 0xd3, 0x424, 0xd4, 0x425, 0xd5, 0x426, 0xd6, 0x427, 0xd7, 0x428, 0xd8, 0x429,
                0xd9, 0x42a, 0xda, 0x42b, 0xdb, 0x42c, 220, 0x42d, 0xdd, 0x42e, 0xde, 0x42f, 0xdf, 0x430, 0xe0, 0x431, 0xe1, 0x432, 0xe2, 0x433, 0xe3, 0x434, 0xe4,
                0x435, 0xe5, 0x436, 230, 0x437, 0xe7, 0x438, 0xe8, 0x439, 0xe9, 0x43a, 0xea, 0x43b, 0xeb, 0x43c, 0xec, 0x43d, 0xed, 0x43e, 0xee, 0x43f, 0xef, 0x440, 0xf0, 0x441, 0xf1, 0x442,
                0xf2, 0x443, 0xf3, 0x444, 0xf4, 0x445, 0xf5, 0x446, 0xf6, 0x447, 0xf7, 0x448, 0xf8, 0x449, 0xf9, 0x44a, 250, 0x44b, 0xfb, 0x44c, 0xfc, 0x44d,
                0xfd, 0x44e, 0xfe, 0x44f, 0xff
            };
            int codePage = 0x4e2;
            for (int i = 0; i < data.Length; i++)
            {
                char ch = (char)(data[i] & 0xff);
                if (ch < '\x0080')
                {
                    builder.Append(ch);
                    continue;
                }
                if (codePage != 0x4e3)
                {
                    builder.Append(ch);
                    continue;
                }
                for (int j = 0; j < cyrillicMap.Length; j += 2)
                {
                    if (cyrillicMap[j + 1] != ch)
                    {
                        continue;
                    }
                    builder.Append((char)cyrillicMap[j]);
                    break;
                }
            }
            return builder.ToString();
        }
        /// <summary>
        /// Reverse direction of ToUnicode: one byte per character, and null in gives null. Casting
        /// keeps only the low 8 bits of each character, so above 0x7F the result is that low byte
        /// unless codePage equals 0x4e3. In that case the character is matched against the even
        /// slots and the odd slot after it is used, and an unmatched character keeps its low byte.
        /// </summary>
        private byte[] ToAnsi(string str)
        {
            int[] cyrillicMap = new int[] { 0x402, 0x80, 0x403, 0x81, 0x201a, 130, 0x453, 0x83, 0x201e, 0x84, 0x2026, 0x85, 0x2020, 0x86, 0x2021, 0x87, 0x20ac,
                136, 0x2030, 0x89, 0x409, 0x8a, 0x2039, 0x8b, 0x40a, 140, 0x40c, 0x8d, 0x40b, 0x8e, 0x40f, 0x8f, 0x452, 0x90, 0x2018, 0x91, 0x2019, 0x92, 0x201c,
                0x93, 0x201d, 0x94, 0x2022, 0x95, 0x2013, 150, 0x2014, 0x97, 0x2122, 0x99, 0x459, 0x9a, 0x203a, 0x9b, 0x45a, 0x9c, 0x45c, 0x9d, 0x45b, 0x9e, 0x45f,
                0x9f, 160, 160, 0x40e, 0xa1, 0x45e, 0xa2, 0x408, 0xa3, 0xa4, 0xa4, 0x490, 0xa5, 0xa6, 0xa6, 0xa7, 0xa7, 0x401, 0xa8, 0xa9, 0xa9, 0x404, 0xaa,
                0xab, 0xab, 0xac, 0xac, 0xad, 0xad, 0xae, 0xae, 0x407, 0xaf, 0xb0, 0xb0, 0xb1, 0xb1, 0x406, 0xb2, 0x456, 0xb3, 0x491, 180, 0xb5, 0xb5, 0xb6, 0xb6,
                0xb7, 0xb7, 0x451, 0xb8, 0x2116, 0xb9, 0x454, 0xba, 0xbb, 0xbb, 0x458, 0xbc, 0x405, 0xbd, 0x455, 190, 0x457, 0xbf, 0x410, 0xc0, 0x411, 0xc1, 0x412,
                0xc2, 0x413, 0xc3, 0x414, 0xc4, 0x415, 0xc5, 0x416, 0xc6, 0x417, 0xc7, 0x418, 200, 0x419, 0xc9, 0x41a, 0xca, 0x41b, 0xcb, 0x41c, 0xcc, 0x41d, 0xcd,
                0x41e, 0xce, 0x41f, 0xcf, 0x420, 0xd0, 0x421, 0xd1, 0x422, 210, 0x423, 0xd3, 0x424, 0xd4, 0x425, 0xd5, 0x426, 0xd6, 0x427, 0xd7, 0x428, 0xd8, 0x429,
                0xd9, 0x42a, 0xda, 0x42b, 0xdb, 0x42c, 220, 0x42d, 0xdd, 0x42e, 0xde, 0x42f, 0xdf, 0x430, 0xe0, 0x431, 0xe1, 0x432, 0xe2, 0x433, 0xe3, 0x434, 0xe4,
                0x435, 0xe5, 0x436, 230, 0x437, 0xe7, 0x438, 0xe8, 0x439, 0xe9, 0x43a, 0xea, 0x43b, 0xeb, 0x43c, 0xec, 0x43d, 0xed, 0x43e, 0xee, 0x43f, 0xef, 0x440, 0xf0, 0x441, 0xf1, 0x442,
                0xf2, 0x443, 0xf3, 0x444, 0xf4, 0x445, 0xf5, 0x446, 0xf6, 0x447, 0xf7, 0x448, 0xf8, 0x449, 0xf9, 0x44a, 250, 0x44b, 0xfb, 0x44c, 0xfc, 0x44d,
                0xfd, 0x44e, 0xfe, 0x44f, 0xff
            };
            int codePage = 0x4e2;
            if (str == null)
            {
                return null;
            }
            byte[] buffer = new byte[str.Length];
            for (int i = 0; i < str.Length; i++)
            {
                char ch = str[i];
                buffer[i] = (byte)ch;
                if (ch >= '\x0080')
                {
                    if (codePage != 0x4e3)
                    {
                        buffer[i] = (byte)ch;
                    }
                    else
                    {
                        for (int j = 0; j < cyrillicMap.Length; j += 2)
                        {
                            if (cyrillicMap[j] != ch)
                            {
                                continue;
                            }
                            buffer[i] = (byte)cyrillicMap[j + 1];
                            break;
                        }
                    }
                }
            }
            return buffer;
        }

        /// <summary>
        /// XORs the first _packetLength bytes and writes the result as two bytes built from its hex
        /// digits, each prefixed with 3. For example, 0x5A gives "35" and "3A", that is 0x35 and
        /// 0x3A, the same two bytes MakeCRC produces.
        /// </summary>
        private static byte[] CalCheckSum(byte[] _packetData, int _packetLength)
        {
            byte crc = 0;
            for (int i = 0; i < _packetLength; i++)
            {
                crc = (byte)(crc ^ _packetData[i]);
            }
            byte[] x = new byte[1];
            x[0] = crc;
            byte[] y = new byte[2];
            string hex = BitConverter.ToString(x);
            y[0] = Convert.ToByte("3" + hex.ToCharArray()[0].ToString(), 16);
            y[1] = Convert.ToByte("3" + hex.ToCharArray()[1].ToString(), 16);
            return y;
        }

        /// <summary>
        /// Returns the RType of the line after pozCurenta when it is one of the four discount or
        /// markup types, else an empty string. The last line has no next line, so it also gets an
        /// empty string.
        /// </summary>
        private string GetNextPozDiscountType(int pozCurenta)
        {
            string typeDiscount = "";
            int nextPoz = pozCurenta + 1;
            if (nextPoz <= receipt.ReceiptLines.Count - 1)
            {
                switch (receipt.ReceiptLines[nextPoz].RType)
                {
                    case "MajProc":
                        typeDiscount = "MajProc";
                        break;
                    case "DiscountProc":
                        typeDiscount = "DiscountProc";
                        break;
                    case "MajVal":
                        typeDiscount = "MajVal";
                        break;
                    case "DiscountVal":
                        typeDiscount = "DiscountVal";
                        break;
                }
            }
            return typeDiscount;
        }

        /// <summary>
        /// Returns the Price of the next line when that line is a discount or markup, else 0. A
        /// percentage of exactly 100 becomes 99.99, which keeps a full discount inside the -99.99
        /// floor Subtotal checks; DiscountProc 100 is sent as -99.99%.
        /// </summary>
        private decimal GetNextPozDiscountValue(int pozCurenta)
        {
            decimal valueDiscount = 0;
            int nextPoz = pozCurenta + 1;
            if (nextPoz <= receipt.ReceiptLines.Count - 1)
            {
                ReceiptLine nextReceiptLine = receipt.ReceiptLines[nextPoz];
                if (nextReceiptLine.RType == "MajProc" || nextReceiptLine.RType == "DiscountProc" ||
                    nextReceiptLine.RType == "MajVal" || nextReceiptLine.RType == "DiscountVal")
                {
                    valueDiscount = nextReceiptLine.Price;
                }
                if (nextReceiptLine.RType == "MajProc" || nextReceiptLine.RType == "DiscountProc")
                {
                    if (valueDiscount == 100)
                    {
                        valueDiscount = 99.99M;
                    }
                }
            }
            return valueDiscount;
        }

        /// <summary>
        /// Waits 2 s, then sends q and returns the reply text. Any failure gives an empty string.
        /// </summary>
        public async Task<string> ReadLastAndTotalReceiptNum()
        {
            string result = "";
            try
            {
                await Task.Delay(2000);
                result = await this.SendCommandGetString("q");
            }
            catch(Exception e)
            {

            }

            return result;
        }

        private async Task PrintBarcode(string CodeType, int Lenght, string Data)
        {
            string PrintType = "D";
            switch (CodeType)
            {
                case "1":
                    PrintType = "3";
                    break;
                case "2":
                    PrintType = "2";
                    break;
                case "3":
                    PrintType = "I";
                    break;
                case "4":
                    PrintType = "5";
                    break;
            }
            string paddedData = Data;
            for (int j = 0; j <= 99 - Data.Length; j++)
            {
                paddedData += " ";
            }
            if (paddedData.Length > 255)
            {
                throw new TremolException(FiscalStatusCode.Status106);
            }
            object[] arg = new object[] { 'Q', PrintType, Lenght, paddedData };
            await this.SendCommand(true, "{0}P;{1};{2};{3}", arg);
        }

        /// <summary>
        /// Aligns text in TextLineWidth columns before printing. Center pads on the left by half
        /// the free space, so with width 38 a 5-character text gets 16 spaces. Right pads to 38.
        /// Text longer than the width is left unpadded and later cut to 38. An unknown alignment
        /// prints an empty line. Being async void, it cannot be awaited and its result is not seen
        /// by the caller.
        /// </summary>
        public async void PrintText(string text, TextLineAlignment align)
        {
            string alignedText = string.Empty;
            if (align == TextLineAlignment.Center)
            {
                int length = text.Length + (TextLineWidth - text.Length) / 2;
                alignedText = text.PadLeft(length, ' ');
            }
            else if (align == TextLineAlignment.Right)
            {
                alignedText = text.PadLeft(TextLineWidth, ' ');
            }
            else if (align == TextLineAlignment.Left)
            {
                alignedText = text;
            }
            await this.PrintText(alignedText);
        }

        /// <summary>
        /// Sends 7 with the text padded or cut to TextLineWidth, then waits while the device is
        /// busy. Failures come back as a result instead of an exception.
        /// </summary>
        private async Task<OperationResult> PrintText(string Text)
        {
            OperationResult resultOperation = new OperationResult(true, "", "", null);
            try
            {
                object[] arg = new object[] { fix_len(Text, TextLineWidth) };
                await this.SendCommand(true, "7{0}", arg);
                await WaitSlowCommand();
            }
            catch (Exception e)
            {
                resultOperation = new OperationResult(false, e.Message, "", null);
            }
            return resultOperation;
        }

        /// <summary>
        /// Sends one sale as 1, the name padded to 36, the VAT letter and the price. It appends
        /// *quantity when the quantity is not 1, and :value or ,percent% when an adjustment is
        /// given. For example, Paine`BUC, VAT A, price 3.50, quantity 2 and a -10 percent discount
        /// give 1Paine`BUC (padded);A;3.50*2,-10%. Price must lie within ±99999999, quantity within
        /// ±999999.999 and a percentage within ±999; otherwise Status101 is raised.
        /// </summary>
        private async Task SellPLUwithSpecifiedVATfromDep(string NamePLU, string OptionVATClass, decimal Price, decimal Quantity, decimal DiscAddP, bool discount_in_percent, string DiscNamed, string Category, int DeptP, string Val1, string Val2)
        {
            try
            {
                if ((!((Price >= -99999999) && (Price <= 99999999)) || !((Quantity <= 999999.999M) && (Quantity >= -999999.999M))) || (discount_in_percent && !(
                    (DiscAddP >= -999M) &&
                    (DiscAddP <= 999)
                    )))
                {
                    throw new TremolException(FiscalStatusCode.Status101);
                }
                string command = string.Format("1{0};{1};{2}", fix_len(NamePLU, 36), OptionVATClass, FormatAmount(Price));
                if (Quantity != 1)
                {
                    command = command + "*" + FormatNumber(Quantity, 3);
                }
                if (DiscAddP != 0)
                {
                    if (!discount_in_percent)
                    {
                        command = command + ":" + FormatAmount(DiscAddP);
                    }
                    else
                    {
                        command = command + "," + FormatAmount(DiscAddP) + "%";
                    }
                }
                await this.SendCommand(true, command);
                await WaitSlowCommand();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends Z1 (flag 1) or Z2 (flag 2) with the date as ddMMyy and returns the second field of
        /// the reply; any other flag gives null. A reply with fewer than two fields throws
        /// IndexOutOfRangeException.
        /// </summary>
        private async Task<string> ZNumber(DateTime date, int flag)
        {
            if (flag == 1)
            {
                string dt = date.ToString("ddMMyy");
                var reply = await this.SendCommandGetArray("Z1;" + dt);
                return reply[1];
            }
            else if (flag == 2)
            {
                string dt = date.ToString("ddMMyy");
                var reply = await this.SendCommandGetArray("Z2;" + dt);
                return reply[1];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Sends . followed by the operator, the password padded to 4 and the fields 0 and 1, as in
        /// .1;0   ;0;1, then waits while the device is busy. The operator check is inside the try
        /// here, so its error comes back as a failed result.
        /// </summary>
        private async Task<OperationResult> OpenNonFiscal(int opNum, string password)
        {
            var result = new OperationResult(true, "", "", null);
            try
            {
                CheckOperatorNumber(opNum);
                await this.SendCommand(true, ".{0};{1};{2};{3}", opNum, fix_len(password, 4), "0", "1");
                await WaitSlowCommand();
            }
            catch (Exception e)
            {
                result = new OperationResult(false, e.Message, "", null);
            }
            return result;
        }

        /// <summary>
        /// Sends / and splits the reply. Any exception becomes a failed result.
        /// </summary>
        private async Task<OperationResult> CloseNonFiscal()
        {
            var result = new OperationResult(true, "", "", null);
            try
            {
                await this.SendCommandGetArray("{0}", '/');
            }
            catch (Exception e)
            {
                result = new OperationResult(false, e.Message, "", null);
            }
            return result;
        }
    }
}
