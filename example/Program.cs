// The library's example: dotnet run --project example -- <uri> <clientKey>
// Obtains the token, registers a user, links a card, applies a payment, reverses part of it,
// and prints each result, then the card's balance and today's moves.
using System;
using System.Data;
using System.Globalization;
using BackEndRennoLio;

string clientKey = args[1];
const string binCard = "4111111111111111";
CLS_BackEndEvlevia backEnd = new() { Uri = args[0] };

await backEnd.KeyTransaction(clientKey);
object? idUser = await backEnd.InRegisterPlatform(clientKey, "ana", "secret", "ana@mail.test", "", "company");
Console.WriteLine($"idUser: {idUser}");
Console.WriteLine($"card: {await backEnd.InCardPlatform(clientKey, (string?)idUser, "ana", binCard, "12/29", "company")}");
Console.WriteLine($"payment Auth_Code: {await backEnd.ApplyPay(clientKey, binCard, "25.00", "coffee beans")}");
Console.WriteLine($"reversal Auth_Code: {await backEnd.ReversePay(clientKey, binCard, "5.00", "part of the beans returned")}");
Console.WriteLine($"balance: {await backEnd.InCardBalance(clientKey, binCard)}");
string today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
if (await backEnd.CardMove(clientKey, binCard, today, today) is DataTable moves) {
    foreach (DataRow move in moves.Rows) Console.WriteLine($"move: {string.Join(", ", move.ItemArray)}");
}
