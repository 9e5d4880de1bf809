/*
 * Tests the content library data provider end to end against the in-memory host stores. xUnit
 * creates a new instance for each test, so the constructor resets the stores and adds the admin
 * user and the people CSV before every test. Tests that need more add further items or replace the
 * user. The Clause and group helpers build DataFilter trees from short strings, and each result is
 * read back as comma-joined column or Name values.
 */
using ContentLibraryDataConnector;
using Intelledox.Controller;
using Intelledox.Datasource;
using Intelledox.Library;
using Intelledox.Model;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Data;
using System.Linq;
using System.Text;
using Xunit;

namespace ContentLibraryDataConnector.Tests
{
    /// <summary>
    /// One class, so its tests run one at a time: they all refill the stand-in host's shared stores.
    /// </summary>
    public class ContentLibraryReadDataProviderTests
    {
        /// <summary>
        /// Ann's City is quoted because it holds a comma, and the tests expect it back as Perth,
        /// WA. Joined mixes date-times with Bob's bare date, which the date filters depend on.
        /// O'Neil's apostrophe is looked up by an ExactMatch case.
        /// </summary>
        private const string m_People = "Name,City,Joined\nAnn,\"Perth, WA\",2020-01-05 13:00:00\nBob,Sydney,2021-03-04\nO'Neil,Perth,2022-07-19 16:30:00\n";
        private readonly Guid m_BusinessUnit = Guid.NewGuid();
        private readonly ContentLibraryReadDataProvider m_Provider = new ContentLibraryReadDataProvider();

        /// <summary>
        /// Items and files are cleared so entries added by an earlier test do not leak into this
        /// one; the user store is cleared inside AddUser.
        /// </summary>
        public ContentLibraryReadDataProviderTests()
        {
            ContentItemController.Items.Clear();
            LibraryService.Files.Clear();
            AddUser(4);
            AddFile("people", ".csv", m_People);
        }

        /// <summary>
        /// AddUser replaces the single user. Any format other than 1 to 3 is hashed with format 4
        /// but stored under its own number, so format 5 holds a valid format-4 hash that the
        /// credential theory still expects to be refused.
        /// </summary>
        private void AddUser(int passwordFormat)
        {
            var salt = Guid.NewGuid().ToString();
            var password = passwordFormat switch
            {
                1 => UserController.HashPasswordFormat1("secret"),
                2 => UserController.HashPasswordFormat2("secret", salt),
                3 => UserController.HashPasswordFormat3("secret", salt),
                _ => UserController.HashPasswordFormat4("secret", salt)
            };
            UserController.Users.Clear();
            UserController.Users.Add(new User { Username = "admin", PasswordSalt = salt, PasswordFormat = passwordFormat, Password = password, BusinessUnitGuid = m_BusinessUnit });
        }

        /// <summary>
        /// The same name may be added more than once; the extension theory relies on this to see
        /// which item wins.
        /// </summary>
        private void AddFile(string name, string extension, string text)
        {
            var contentDataGuid = Guid.NewGuid();
            LibraryService.Files[contentDataGuid] = Encoding.UTF8.GetBytes(text);
            ContentItemController.Items.Add(new ContentItem { Name = name, BusinessUnitGuid = m_BusinessUnit, Extension = extension, ProviderName = "Files", ContentDataGuid = contentDataGuid });
        }

        /// <summary>
        /// A spec reads Field|Comparison|Value, split on '|', and the comparison name must match
        /// exactly in case. A null spec gives a Name clause with the default ExactMatch and no
        /// value; the And group theory expects such a clause to leave Bob in.
        /// </summary>
        private static DataFilter Clause(string spec)
        {
            if (spec == null)
                return new DataFilter { DataFilterType = ClauseType.StandardClause, FieldName = "Name" };
            var parts = spec.Split('|');
            return new DataFilter { DataFilterType = ClauseType.StandardClause, FieldName = parts[0], CompareType = Enum.Parse<ComparisonType>(parts[1]), FieldValue = parts[2] };
        }

        private DataTable GetData(string connectionString, DataFilter criteria = null)
        {
            return m_Provider.GetData(connectionString, "", Guid.Empty, criteria, "admin", "secret", false);
        }

        private static string Columns(DataTable table)
        {
            return string.Join(",", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        private static string Names(DataTable table)
        {
            return string.Join(",", table.Rows.Cast<DataRow>().Select(r => r["Name"]));
        }

        [Fact]
        public void GetDataReturnsHeaderColumnsAndEveryRowInOrder()
        {
            // The spaces around the name still find the people item.
            var table = GetData(" people ");

            Assert.Equal("Name,City,Joined", Columns(table));
            Assert.Equal("Ann,Bob,O'Neil", Names(table));
            Assert.Equal("Perth, WA", table.Rows[0]["City"]);
        }

        [Fact]
        public void GetDataReaderReadsTheSameRows()
        {
            // Ordinals 0 and 1 are the Name and City columns of the header.
            using var reader = m_Provider.GetDataReader("people", "", Guid.Empty, null, "admin", "secret", false);
            var names = new StringBuilder();
            while (reader.Read())
                names.Append(reader.GetString(0)).Append(reader.GetString(1)).Append(';');

            Assert.Equal("AnnPerth, WA;BobSydney;O'NeilPerth;", names.ToString());
        }

        [Fact]
        public void GetSchemaSuffixesRepeatedColumnNames()
        {
            AddFile("repeats", ".csv", "A,A,B,B\n1,2,3,4\n");

            // The expected names show that each repeat gets a number while first occurrences keep
            // theirs: the second A becomes A1 and the second B becomes B2.
            Assert.Equal("A,A1,B,B2", Columns(m_Provider.GetSchema("repeats", "", Guid.Empty, null, "admin", "secret", false)));
        }

        [Fact]
        public void GetAvailableKeyFieldsReturnsTheColumns()
        {
            Assert.Equal("Name,City,Joined", Columns(m_Provider.GetAvailableKeyFields("people", "", Guid.Empty, null, "admin", "secret", false)));
        }

        [Fact]
        public void TestConnectionChecksTheLibraryFileAndAnyLocalCsvFile()
        {
            // An item with this name exists, so the library lookup succeeds. The expected message
            // is the missing-file text itself, which shows that the csv= form makes the provider
            // open a local path.
            AddFile("csv=/no/such/file.csv", ".csv", "A\n1\n");

            Assert.True(m_Provider.TestConnection("people", "admin", "secret", false));
            var ex = Assert.Throws<IntelledoxDatasourceException>(() => m_Provider.TestConnection("csv=/no/such/file.csv", "admin", "secret", false));
            Assert.Equal("Could not find file '/no/such/file.csv'", ex.Message);
        }

        [Fact]
        public void SchemaMatchesComparesTheFieldCount()
        {
            // The header names differ from Name,City,Joined, yet three fields match and two do
            // not.
            Assert.True(m_Provider.SchemaMatches("people", "a,b,c\n1,2,3\n", "", "admin", "secret"));
            Assert.False(m_Provider.SchemaMatches("people", "a,b\n1,2\n", "", "admin", "secret"));
        }

        [Fact]
        public void QueryDataFiltersTheSuppliedRowsUnderTheLibraryFileColumns()
        {
            // The supplied text has no header line: both lines are rows under the library file's
            // columns, and the City filter keeps Cy and drops Dee.
            var table = m_Provider.QueryData("people", "Cy,Perth,2020-01-01\nDee,Sydney,2020-02-02\n", "", Guid.Empty, Clause("City|ExactMatch|Perth"), "admin", "secret");

            Assert.Equal("Name,City,Joined", Columns(table));
            Assert.Equal("Cy", Names(table));
        }

        [Fact]
        public void InsertAndUpdateAreRefused()
        {
            Assert.False(m_Provider.CanInsert);
            Assert.False(m_Provider.CanUpdate);
            // Update throws NotSupportedException directly, not wrapped in the data source
            // exception.
            Assert.Throws<NotSupportedException>(() => m_Provider.Update("people", "", Guid.Empty, null, new DataTable(), "admin", "secret", false));
        }

        [Fact]
        public void ObjectTypesIsTheOneFileType()
        {
            var type = Assert.Single(m_Provider.ObjectTypes());

            Assert.Equal(new Guid("BDE56208-AE96-495B-8D91-7F882FAF4679"), type.Id);
            Assert.Equal("File", type.Name);
        }

        /// <summary>
        /// Formats 1 to 4 are all accepted. An empty username, a wrong password and an unknown
        /// format all give the same generic message; only a username with no match gets its own
        /// message.
        /// </summary>
        [Theory]
        [InlineData("admin", "secret", 1, null)]
        [InlineData("admin", "secret", 2, null)]
        [InlineData("admin", "secret", 3, null)]
        [InlineData("admin", "secret", 4, null)]
        [InlineData("", "secret", 4, "You must provide a valid username and password in the data source.")]
        [InlineData("nobody", "secret", 4, "User with username 'nobody' not found.")]
        [InlineData("admin", "wrong", 4, "You must provide a valid username and password in the data source.")]
        [InlineData("admin", "secret", 5, "You must provide a valid username and password in the data source.")]
        public void CredentialsAreCheckedAgainstTheUserStore(string username, string password, int passwordFormat, string error)
        {
            AddUser(passwordFormat);

            if (error == null)
                Assert.True(m_Provider.TestConnection("people", username, password, false));
            else
                Assert.Equal(error, Assert.Throws<IntelledoxDatasourceException>(() => m_Provider.TestConnection("people", username, password, false)).Message);
        }

        [Theory]
        [InlineData("missing", "Data source 'missing' not found in content library.")]
        [InlineData("report", "Data source 'report' is not a supported file type. It must be a .csv or .txt file.")]
        public void UnreadableLibraryItemsFailWithTheCauseInside(string name, string cause)
        {
            // The .pdf item makes report resolve and then fail the type check, while missing
            // resolves to nothing; both give the same outer message, with the cause held in
            // InnerException.
            AddFile("report", ".pdf", "A\n1\n");

            var ex = Assert.Throws<IntelledoxDatasourceException>(() => m_Provider.TestConnection(name, "admin", "secret", false));
            Assert.Equal($"Error retrieving data '{name}' from Content Library", ex.Message);
            Assert.Equal(cause, ex.InnerException.Message);
        }

        /// <summary>
        /// The last .csv or .txt item of the name wins. Extension case does not matter, and a dot
        /// is not needed: CSV is accepted, and .pdf items are skipped in both positions.
        /// </summary>
        [Theory]
        [InlineData(".csv", ".txt", "Second")]
        [InlineData("CSV", ".pdf", "First")]
        [InlineData(".pdf", ".Txt", "Second")]
        public void TheLastCsvOrTxtItemOfTheNameSuppliesTheData(string firstExtension, string secondExtension, string column)
        {
            AddFile("data", firstExtension, "First\n1\n");
            AddFile("data", secondExtension, "Second\n2\n");

            Assert.Equal(column, Columns(GetData("data")));
        }

        /// <summary>
        /// Name bounds compare as text. Joined compares by day only: Ann's 2020-01-05 13:00:00
        /// equals 2020-01-05 and is not greater than it, and 2021-03-03 counts as before Bob's
        /// 2021-03-04. Like keeps Ann and O'Neil, whose cities both lie within the given text. The
        /// % in an ExactMatch value acts as a wildcard, so %WA finds Perth, WA.
        /// </summary>
        [Theory]
        [InlineData("City|StartsWith|Per", "Ann,O'Neil")]
        [InlineData("City|Contains|th, ", "Ann")]
        [InlineData("City|DoesNotContains|Perth", "Bob")]
        [InlineData("City|EndsWith|WA", "Ann")]
        [InlineData("Name|GreaterThan|Ann", "Bob,O'Neil")]
        [InlineData("Name|GreaterThanOrEqual|Bob", "Bob,O'Neil")]
        [InlineData("Name|LessThan|Bob", "Ann")]
        [InlineData("Name|LessThanOrEqual|Bob", "Ann,Bob")]
        [InlineData("City|NotEqual|Perth", "Ann,Bob")]
        [InlineData("City|Like|Perth, WA and more", "Ann,O'Neil")]
        [InlineData("City|NotLike|Perth, WA and more", "Bob")]
        [InlineData("City|ExactMatch|%WA", "Ann")]
        [InlineData("Name|ExactMatch|O'Neil", "O'Neil")]
        [InlineData("Joined|GreaterThan|2020-01-05", "Bob,O'Neil")]
        [InlineData("Joined|LessThanOrEqual|2021-03-04", "Ann,Bob")]
        [InlineData("Joined|ExactMatch|2020-01-05", "Ann")]
        [InlineData("Joined|NotEqual|2020-01-05", "Bob,O'Neil")]
        [InlineData("Joined|GreaterThan|2021-03-03", "Bob,O'Neil")]
        [InlineData("Joined|LessThanOrEqual|2021-03-03", "Ann")]
        [InlineData("Joined|ExactMatch|2021-03-04", "Bob")]
        [InlineData("Joined|NotEqual|2021-03-04", "Ann,O'Neil")]
        public void AClauseFiltersTheRows(string clause, string names)
        {
            Assert.Equal(names, Names(GetData("people", Clause(clause))));
        }

        [Fact]
        public void CriteriaTheRowFilterRejectsFailGetData()
        {
            // The message shows that Contains becomes a DataTable row-filter like expression, and
            // that expression syntax allows wildcards only at the start and end of a pattern, so a
            // % in the middle is refused.
            var ex = Assert.Throws<IntelledoxDatasourceException>(() => GetData("people", Clause("City|Contains|Per%th")));

            Assert.Equal("Invalid criteria '[City] like 'Per%th''", ex.InnerException.Message);
        }

        /// <summary>
        /// Or keeps a row that either clause keeps. An And with the null-spec clause is decided by
        /// the other clause alone. The date cases combine a text clause with the day-only date
        /// comparison.
        /// </summary>
        [Theory]
        [InlineData(ClauseType.Or, "City|ExactMatch|Sydney", "Name|ExactMatch|Ann", "Ann,Bob")]
        [InlineData(ClauseType.And, null, "Name|ExactMatch|Bob", "Bob")]
        [InlineData(ClauseType.And, "City|Contains|Perth", "Joined|ExactMatch|2020-01-05", "Ann")]
        [InlineData(ClauseType.And, "City|Contains|Perth", "Joined|NotEqual|2020-01-05", "O'Neil")]
        public void AGroupJoinsItsClauses(ClauseType type, string first, string second, string names)
        {
            var group = new DataFilter { DataFilterType = type };
            group.SubFilters.Add(Clause(first));
            group.SubFilters.Add(Clause(second));

            Assert.Equal(names, Names(GetData("people", group)));
        }

        /// <summary>
        /// An unclosed quote makes the VisualBasic TextFieldParser throw MalformedLineException. A
        /// row with more fields than the header gives IndexOutOfRangeException. Both reach the
        /// caller wrapped, as InnerException.
        /// </summary>
        [Theory]
        [InlineData("A,B\n1,\"2\n", typeof(MalformedLineException))]
        [InlineData("A,B\n1,2,3\n", typeof(IndexOutOfRangeException))]
        public void MalformedLinesFailGetData(string text, Type cause)
        {
            AddFile("bad", ".csv", text);

            var ex = Assert.Throws<IntelledoxDatasourceException>(() => GetData("bad"));
            Assert.IsType(cause, ex.InnerException);
        }
    }
}
