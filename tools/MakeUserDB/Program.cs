// Builds the template database: MakeUserDB <schema and seed .sql> <database file>.
// IXLANO.csproj runs it at build; the file it writes is embedded as Resources.UserDB.
using Microsoft.Data.Sqlite;
using System.IO;

string sqlPath = args[0];
string dbPath = Path.GetFullPath(args[1]);
string tempPath = dbPath + ".tmp";

SQLitePCL.Batteries.Init();
Directory.CreateDirectory(Path.GetDirectoryName(dbPath));
File.Delete(tempPath);
using (SqliteConnection conn = new SqliteConnection($"Data Source={tempPath};Pooling=False"))
{
    conn.Open();
    using (SqliteCommand command = new SqliteCommand(File.ReadAllText(sqlPath), conn))
    {
        command.ExecuteNonQuery();
    }
}
File.Move(tempPath, dbPath, true);
