// Merges PDF files as a calling program does: dotnet run --project examples/PDF -- OUT.pdf IN1.pdf IN2.pdf ...
using System;
using IXRORIO.Profits.PDF;

Merge merge = new Merge();
merge.Begin();
for (int i = 1; i < args.Length; i++)
    merge.Add(args[i]);
int rc = merge.Merge2(args[0]);
Console.WriteLine(rc);
if (rc != 0)
    Console.WriteLine(merge.errorMsg());
