// The start: opens the back end on the database of the given connection string, upgrading it when
// needed, and keeps it running (its scheduled tasks run each minute) until Enter or end of input.
using System;
using Expand.Data;
using Expand.Data.Db;

string connectionString = args.Length > 0 ? args[0] : "XpoProvider=SQLite;Data Source=bms.db";
using (var db = new DbLayer(connectionString, AutoUpgrade: true))
{
    db.LogInfo += Console.WriteLine;
    var result = db.Initialize();
    Console.WriteLine(result);
    if (result != eXpandDbInitializeResultEnum.OK)
        Console.WriteLine(db.LastError);
    Console.ReadLine();
}
