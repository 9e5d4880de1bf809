// Plays the host's part: fills the stand-in host with one business unit, its user and a library
// folder's files, then calls the plug-in as the host would.
using ContentLibraryDataConnector;
using Intelledox.Controller;
using Intelledox.Library;
using Intelledox.Model;
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Either four arguments, or seven when the last three give one filter clause (field,
            // comparison name and value); any other count prints the usage and exits with 2, while
            // 1 below means the provider threw and 0 means every row was printed.
            if (args.Length != 4 && args.Length != 7)
            {
                Console.Error.WriteLine("usage: LIBRARY_FOLDER CONNECTION_STRING USERNAME PASSWORD [FIELD COMPARISON VALUE]");
                return 2;
            }

            var businessUnitGuid = Guid.NewGuid();
            // Only top-level files are read: people.csv becomes an item named people with
            // extension .csv, and its bytes are stored under a fresh guid that the item carries as
            // ContentDataGuid.
            foreach (var file in Directory.GetFiles(args[0]))
            {
                var contentDataGuid = Guid.NewGuid();
                LibraryService.Files[contentDataGuid] = File.ReadAllBytes(file);
                ContentItemController.Items.Add(new ContentItem { Name = Path.GetFileNameWithoutExtension(file), BusinessUnitGuid = businessUnitGuid, Extension = Path.GetExtension(file), ProviderName = "Files", ContentDataGuid = contentDataGuid });
            }
            // The only user is admin with password secret, hashed in format 4 with a random salt,
            // so the USERNAME and PASSWORD arguments must be admin and secret to pass the
            // credential check.
            var salt = Guid.NewGuid().ToString();
            UserController.Users.Add(new User { Username = "admin", PasswordSalt = salt, PasswordFormat = 4, Password = UserController.HashPasswordFormat4("secret", salt), BusinessUnitGuid = businessUnitGuid });

            DataFilter criteria = null;
            // The comparison name is parsed ignoring case, so exactmatch works as well as
            // ExactMatch.
            if (args.Length == 7)
                criteria = new DataFilter { DataFilterType = ClauseType.StandardClause, FieldName = args[4], CompareType = Enum.Parse<ComparisonType>(args[5], true), FieldValue = args[6] };

            try
            {
                var provider = new ContentLibraryReadDataProvider();
                Console.WriteLine("connection: " + provider.TestConnection(args[1], args[2], args[3], false));
                var schema = provider.GetSchema(args[1], "", Guid.Empty, null, args[2], args[3], false);
                Console.WriteLine("columns: " + string.Join(", ", schema.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                var rows = 0;
                using (var reader = provider.GetDataReader(args[1], "", Guid.Empty, criteria, args[2], args[3], false))
                {
                    while (reader.Read())
                    {
                        Console.WriteLine(string.Join(" | ", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
                        rows++;
                    }
                }
                Console.WriteLine("rows: " + rows);
                return 0;
            }
            catch (Exception ex)
            {
                // The provider wraps causes in an outer exception, as the tests show, so each
                // message down the InnerException chain is printed.
                for (var e = ex; e != null; e = e.InnerException)
                    Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
