/*
 * Checks AppMethods.GetBonFromTxt on caret-separated lines: numeric fields are scaled (prices and
 * amounts in hundredths, quantities in thousandths), each line prefix gives its RType, a bad value
 * stops parsing with a message that is also recorded, and a line with too few fields gives a
 * syntax error. Each test parses its own lines and reads only the returned Receipt and the message
 * recorder.
 */
using System.Collections.Generic;
using System.Linq;
using FiscalNetMd.Models;
using Xunit;

namespace FiscalNetMd.Tests.Core
{
    /// <summary>
    /// AppMethods.GetBonFromTxt, the receipt API's parser.
    /// </summary>
    public class ParserTests
    {
        public ParserTests()
        {
            // Runs for each test, since xUnit creates a new instance each time.
            CoreSetup.Init();
        }

        static Receipt Parse(params string[] lines) => AppMethods.GetBonFromTxt(lines.ToList());

        [Fact]
        public void SaleAndPayment_AreInHundredthsAndThousandths()
        {
            var receipt = Parse("S^ Paine ^1250^1500^kg^2^3", "P^2^2500");
            var sale = receipt.ReceiptLines.Single();
            var payment = receipt.ReceiptPayments.Single();
            Assert.Equal(("Sale", "Paine", 12.50m, 1.5m, "kg", 2, 3, 1), (sale.RType, sale.Article, sale.Price, sale.Quantity, sale.UM, sale.VatPoz, sale.DepPoz, sale.LineNumber));
            Assert.Equal((25m, 2, 2), (payment.Amount, payment.PaymentPoz, payment.LineNumber));
            Assert.Null(receipt.OperationResult);
        }

        [Theory]
        [InlineData("VS^Paine^1250^1000^buc^1^1", "Void")]
        [InlineData("DV^100", "DiscountVal")]
        [InlineData("DP^1000", "DiscountProc")]
        [InlineData("MV^100", "MajVal")]
        [InlineData("MP^1000", "MajProc")]
        [InlineData("ST^", "Subtotal")]
        [InlineData("TL^Multumim^B^C", "Text")]
        [InlineData("CB^1^123456789012", "BarCode")]
        [InlineData("X^", "XReport")]
        [InlineData("Z^", "ZReport")]
        [InlineData("VB^", "AnulareBon")]
        [InlineData("DS^", "DeschidereSertar")]
        [InlineData("MD^Buna^Ziua", "MesajDisplay")]
        [InlineData("STATUS^1", "Status")]
        [InlineData("I^5000", "CashIn")]
        [InlineData("O^1000", "CashOut")]
        public void EachLineKind_GivesItsType(string line, string rType)
        {
            // Each line is parsed alone, so ReceiptLines holds exactly that one line.
            Assert.Equal(rType, Parse(line).ReceiptLines.Single().RType);
        }

        [Fact]
        public void CashInAndDisplay_KeepTheirValues()
        {
            var lines = Parse("I^5000", "MD^Buna^Ziua").ReceiptLines;
            Assert.Equal(50m, lines[0].Price);
            Assert.Equal(("Buna", "Ziua"), (lines[1].StrR1, lines[1].StrR2));
        }

        [Theory]
        [InlineData("S^Paine^12x50^1000^buc^1^1", "Pret in format incorect")]
        [InlineData("S^Paine^1250^-1000^buc^1^1", "Cantitatea nu poate fi negativa")]
        [InlineData("VS^Paine^0^1000^buc^1^1", "Pretul trebuie sa fie pozitiv")]
        [InlineData("S^Paine^1250^1000^buc^x^1", "Tva in format incorect")]
        public void InvalidValue_StopsWithItsMessage(string line, string message)
        {
            // The valid sale comes first and the bad line second, so the asserts show that parsing
            // stops there: one line is kept and the payment after it is never read.
            var receipt = Parse("S^Apa^500^1000^buc^1^1", line, "P^1^500");
            Assert.False(receipt.OperationResult.Succeded);
            Assert.Equal(message, receipt.OperationResult.ResultInfo);
            Assert.Single(receipt.ReceiptLines);
            Assert.Empty(receipt.ReceiptPayments);
            Assert.Contains(message, RecordingMessage.Mesaje);
        }

        [Fact]
        public void MissingField_IsSyntaxError()
        {
            // Too few fields leaves ReceiptLines null rather than empty, with the syntax error's
            // code in OperationResult.
            var receipt = Parse("S^Paine");
            Assert.Equal(CommonMelvavelErrors.EroareSintaxa.ErrorCode, receipt.OperationResult.ErrorCode);
            Assert.Null(receipt.ReceiptLines);
        }
    }
}
