// Authorizes a card as a calling program does: dotnet run --project examples/ANet -- LOGIN KEY CARD EXP AMOUNT
using System;
using System.Globalization;
using IXRORIO.Profits.ANet;

ANet anet = new ANet();
anet.setKeys(args[0], args[1]);
anet.setTestMode();

AuthData auth = new AuthData();
auth.Card(args[2], args[3]);
auth.amt(decimal.Parse(args[4], CultureInfo.InvariantCulture));
auth.InvNo("INV-1");
auth.Desc("Example order");
auth.HolderName("Jane Doe");
auth.Addr("1 Main St", "Springfield", "IL", "62701");
auth.modeAuthOnly();

int rc = anet.Authorize(auth);
Console.WriteLine(rc);
if (rc == 1) {
    Console.WriteLine(anet.lastErrorMsg());
    return;
}
Console.WriteLine(auth.TransResponse() + " " + auth.TransMsg() + " " + auth.TransactionID());

ITrans trans;
rc = anet.getTransState(auth.TransactionID(), out trans);
Console.WriteLine(rc == 1 ? anet.lastErrorMsg() : trans.status());
