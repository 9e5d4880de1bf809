/*
 * Serves CSV or text files stored in a content library as read-only tabular data. Reading an item
 * first checks the given username and password against the stored hash, then finds the named items
 * in that user's business unit and decodes the matching file as UTF-8. GetSchema takes the first
 * record of that text as column names, and ListToTable makes them into uniquely named string
 * columns. GetData then parses the same text with a comma-delimited, quote-aware TextFieldParser
 * and fills that table. ApplyCriteria turns a DataFilter tree into a DataView row filter and
 * replaces the table with the filtered copy.
 */
using Intelledox.Datasource;
using Intelledox.Model;
using System;
using System.Collections.Generic;
using Intelledox.Controller;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic.FileIO;
using Intelledox.Library;

namespace ContentLibraryDataConnector
{
    public class ContentLibraryReadDataProvider : DatasourceProvider
    {
        private const string m_QuoteSign = "'";
        /// <summary>
        /// A FieldValue that contains this character is used as a LIKE pattern as it stands. It
        /// also brackets values in the starts-with, contains and ends-with patterns.
        /// </summary>
        private const string m_WildcardSign = "%";

        /// <summary>
        /// Whether the data source supports INSERT operations
        /// </summary>
        public override bool CanInsert
        {
            get { return false; }
        }

        /// <summary>
        /// Whether the data source supports UPDATE operations
        /// </summary>
        public override bool CanUpdate
        {
            get { return false; }
        }

        /// <summary>
        /// Authenticates the caller and returns the whole text of the named library item. Any
        /// caller that needs file content goes through this method, so every schema or data read
        /// repeats the password check.
        /// </summary>
        private string GetCsvFromContentLibrary(string contentLibraryName, string username, string password)
        {
            string result = string.Empty;
            
            // Only a blank username is rejected here. An empty password still goes on to the hash
            // comparison below.
            if(string.IsNullOrWhiteSpace(username))
                throw new IntelledoxDatasourceException("You must provide a valid username and password in the data source.");

            Guid businessUnitGuid = Guid.Empty;
            var user = UserController.FindUserByUsername(username);
            if (user != null)
            {
                businessUnitGuid = user.BusinessUnitGuid;
                bool validPassword = false;
                // The user's stored PasswordFormat picks the hash routine. Formats 2 to 4 also
                // take the stored salt. The result must equal the stored hash exactly, and an
                // unknown format is always rejected.
                if (user.PasswordFormat == 1)
                {
                    if (UserController.HashPasswordFormat1(password) == user.Password)
                        validPassword = true;
                    else
                        validPassword = false;
                }
                else if (user.PasswordFormat == 2)
                {
                    if (UserController.HashPasswordFormat2(password, user.PasswordSalt) == user.Password)
                        validPassword = true;
                    else
                        validPassword = false;
                }
                else if (user.PasswordFormat == 3)
                {
                    if (UserController.HashPasswordFormat3(password, user.PasswordSalt) == user.Password)
                        validPassword = true;
                    else
                        validPassword = false;
                }
                else if (user.PasswordFormat == 4)
                {
                    if (UserController.HashPasswordFormat4(password, user.PasswordSalt) == user.Password)
                        validPassword = true;
                    else
                        validPassword = false;
                }
                else
                {
                    validPassword = false;
                }

                if (!validPassword)
                    throw new IntelledoxDatasourceException("You must provide a valid username and password in the data source.");
            }
            else
            {
                // The username is checked and the user looked up before the try block below. Both
                // failures therefore reach the caller unwrapped.
                throw new IntelledoxDatasourceException($"User with username '{username}' not found.");
            }
            

            try
            {
                // The lookup is scoped to the authenticated user's business unit, so the same name
                // can resolve to different items for different users.
                ContentItemCollection contentItemCollection = ContentItemController.GetContentItems(businessUnitGuid, contentLibraryName);
                if (contentItemCollection == null || contentItemCollection.Count == 0)
                {
                    throw new IntelledoxDatasourceException($"Data source '{contentLibraryName}' not found in content library.");
                }

                bool supportedContentType = false;
                // Every item is checked. If several items have a .csv or .txt extension, each
                // later one overwrites result, so the last match in collection order is returned.
                foreach (ContentItem item in contentItemCollection)
                {
                    // Case is ignored and leading dots are trimmed, so ".CSV", "csv" and ".txt"
                    // all match.
                    if (item.Extension.ToLower().TrimStart('.') == "csv" || item.Extension.ToLower().TrimStart('.') == "txt")
                    {
                        byte[] data = LibraryService.GetData(item.ProviderName, item.ContentDataGuid);
                        result = Encoding.UTF8.GetString(data);
                        supportedContentType = true;
                    }
                }

                if (!supportedContentType)
                    throw new IntelledoxDatasourceException($"Data source '{contentLibraryName}' is not a supported file type. It must be a .csv or .txt file.");
            }
            catch (Exception ex)
            {
                // This also catches the not-found and unsupported-type exceptions thrown just
                // above. Every failure after authentication therefore reaches the caller with this
                // message, and the original is kept as the inner exception.
                throw new IntelledoxDatasourceException($"Error retrieving data '{contentLibraryName}' from Content Library", ex);
            }

            return result;
        }

        /// <summary>
        /// Parses CSV text that the caller passes in, instead of the library item. The columns
        /// still come from the library item's header through GetSchema, so the caller must still
        /// supply valid credentials and a library name in connectionString.
        /// </summary>
        public DataTable QueryData(string connectionString, string data, string query, Guid objectType, DataFilter criteria, string username, string password)
        {
            DataTable ImportData = null;
            bool hasHeaderRow = false;
            int skipHeaderRows = 0;
            int skipFooterRows = 0;
            try
            {
                var dataReader = new TextFieldParser(new MemoryStream(Encoding.UTF8.GetBytes(data)));
                // The schema is read from the library, not from the data argument. A line with
                // more fields than the header has columns makes the row assignment in
                // FillDataTable throw.
                ImportData = GetSchema(connectionString, query, new Guid("BDE56208-AE96-495B-8D91-7F882FAF4679"), criteria, username, password, false);
                SetParserOptions(dataReader, connectionString, ref hasHeaderRow, ref skipHeaderRows, ref skipFooterRows);

                FillDataTable(dataReader, ImportData, hasHeaderRow, skipHeaderRows, skipFooterRows);
                ApplyCriteria(ref ImportData, criteria);

            }
            catch (Exception ex)
            {
                throw new IntelledoxDatasourceException("Error querying CSV", ex);
            }

            return ImportData;
        }

        /// <summary>
        /// connectionString, trimmed, is the content library item name. The query, objectType and
        /// windowsAuthentication arguments do not change what is read.
        /// </summary>
        public override DataTable GetData(string connectionString, string query, Guid objectType, DataFilter criteria, string username, string password, bool windowsAuthentication)
        {
            TextFieldParser dataReader = null;
            DataTable ImportData = null;
            bool hasHeaderRow = true;
            int skipHeaderRows = 0;
            int skipFooterRows = 0;
            string contentLibraryName = string.Empty;

            if (!string.IsNullOrEmpty(connectionString)) contentLibraryName = connectionString.Trim();

            try
            {
                // GetSchema below fetches and authenticates a second time, so each call reads the
                // library item twice.
                string data = GetCsvFromContentLibrary(contentLibraryName, username, password);
                using (TextReader sr = new StringReader(data))
                {
                    dataReader = new TextFieldParser(sr);
                    // The table starts empty, with one string column for each header field.
                    ImportData = GetSchema(connectionString, query, new Guid("BDE56208-AE96-495B-8D91-7F882FAF4679"), criteria, username, password, false);
                    SetParserOptions(dataReader, connectionString, ref hasHeaderRow, ref skipHeaderRows, ref skipFooterRows);

                    FillDataTable(dataReader, ImportData, hasHeaderRow, skipHeaderRows, skipFooterRows);
                    ApplyCriteria(ref ImportData, criteria);
                }
            }
            catch (Exception ex)
            {
                DatasourceProvider.LogEvent(ex.ToString(), 1);
                throw new IntelledoxDatasourceException("Error querying CSV", ex);
            }
            finally
            {
                // The parser is released on both success and failure. An exception from
                // GetCsvFromContentLibrary leaves dataReader null, so this step is skipped.
                if (dataReader != null)
                {
                    dataReader.Close();
                    dataReader.Dispose();
                }
            }

            return ImportData;
        }

        /// <summary>
        /// The whole result is built and filtered in memory first. The returned reader only walks
        /// that finished table.
        /// </summary>
        public override IDataReader GetDataReader(string connectionString, string query, Guid objectType, DataFilter criteria, string username, string password, bool windowsAuthentication)
        {
            return GetData(connectionString, query, objectType, criteria, username, password, windowsAuthentication).CreateDataReader();
        }

        /// <summary>
        /// Only the connectionString and the credentials are used. The result is an empty table
        /// whose string columns are named after the first record of the library file.
        /// </summary>
        public override DataTable GetSchema(string connectionString, string query, Guid objectType, DataFilter criteria, string username, string password, bool windowsAuthentication)
        {
            var availableFields = new List<string>();

            try
            {
                GetCsvSchema(connectionString, availableFields, username, password);                
            }
            catch (Exception ex)
            {
                DatasourceProvider.LogEvent(ex.ToString(), 1);
                throw new IntelledoxDatasourceException("Unable to retrieve CSV fields", ex);
            }

            return ListToTable(availableFields);
        }

        /// <summary>
        /// Uses the same logic as GetSchema, so every header column is offered as a key field.
        /// </summary>
        public override DataTable GetAvailableKeyFields(string connectionString, string query, Guid objectType, DataFilter criteria, string username, string password, bool windowsAuthentication)
        {
            var availableFields = new List<string>();

            try
            {
                GetCsvSchema(connectionString, availableFields, username, password);
            }
            catch (Exception ex)
            {
                DatasourceProvider.LogEvent(ex.ToString(), 1);
                throw new IntelledoxDatasourceException("Unable to retrieve CSV parameters", ex);
            }

            return ListToTable(availableFields);
        }

        public override bool Update(string connectionString, string query, Guid objectType, DataFilter criteria, DataTable data, string username, string password, bool windowsAuthentication)
        {
            // Always throws, which matches CanUpdate returning false.
            throw new NotSupportedException("Update is not supported on CSV");
        }


        private void GetCsvSchema(string connectionString, List<string> availableFields, string username, string password)
        {
            TextFieldParser sourceFile = null;
            int HeaderRows = 0;
            int FooterRows = 0;
            try
            {
                string contentLibraryName = string.Empty;
                if (!string.IsNullOrEmpty(connectionString)) contentLibraryName = connectionString.Trim();
                string data = GetCsvFromContentLibrary(contentLibraryName, username, password);

                using (TextReader sr = new StringReader(data))
                { 
                    var hasHeaderRow = true;

                    sourceFile = new TextFieldParser(sr);
                    SetParserOptions(sourceFile, connectionString, ref hasHeaderRow, ref HeaderRows, ref FooterRows);
                    for (int i = 0; i <= HeaderRows - 1; i++)
                        sourceFile.ReadLine();
                    availableFields.AddRange(sourceFile.ReadFields());

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closing also closes the StringReader under it, which the using block disposes
                // again.
                if (sourceFile != null) sourceFile.Close();
            }
        }

        /// <summary>
        /// Reports whether the first record of the supplied text has as many fields as the library
        /// file's header. Only the counts are compared, never the names. For example, a header
        /// "A,B,C" and a first line "x,y,z" match. Empty text returns false.
        /// </summary>
        public bool SchemaMatches(string connectionString, string data, string dataObject, string username, string password)
        {
            var availableFields = new List<string>();
            bool hasHeaderRow = false;
            int HeaderRows = 0;
            int FooterRows = 0;
            try
            {
                var memStream = new MemoryStream(Encoding.UTF8.GetBytes(data));
                var sourceFile = new TextFieldParser(memStream);

                // Authenticates and reads the library header before the supplied text is parsed,
                // so bad credentials throw here, wrapped by the catch below.
                GetCsvSchema(connectionString, availableFields, username, password);
                SetParserOptions(sourceFile, connectionString, ref hasHeaderRow, ref HeaderRows, ref FooterRows);
                if (!sourceFile.EndOfData)
                {
                    string[] TextLineFields;

                    for (int i = 0; i <= HeaderRows - 1; i++)
                        sourceFile.ReadLine();
                    TextLineFields = sourceFile.ReadFields();
                    if (TextLineFields.Length == availableFields.Count)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            catch (Exception ex)
            {
                throw new IntelledoxDatasourceException("Error querying CSV", ex);
            }
        }

        /// <summary>
        /// Builds an empty table with one string column for each field, keeping the order. A
        /// repeated name gets a numeric suffix from a counter shared by the whole list. For
        /// example, "A", "A", "B", "A" becomes A, A1, B, A2.
        /// </summary>
        private DataTable ListToTable(List<string> fields)
        {
            var dt = new DataTable();
            var index = 0;
            foreach (var field in fields)
            {
                string columnName;
                if (dt.Columns.Contains(field))
                {
                    string newField;
                    // The loop keeps counting until the name is free, so a header that already
                    // holds "A1" pushes the next duplicate of "A" on to "A2".
                    do
                    {
                        index++;
                        newField = field + index;
                    } while (dt.Columns.Contains(newField));
                    columnName = newField;
                }
                else
                {
                    columnName = field;
                }

                dt.Columns.Add(new DataColumn(columnName, typeof(string)));
            }
            return dt;
        }

        /// <summary>
        /// Loads each parsed line as a row, from position skipHeaderRows on. The line at that
        /// position is loaded only when hasHeaderRow is false. Lines with fewer fields leave the
        /// trailing columns null.
        /// </summary>
        private void FillDataTable(TextFieldParser csvData, DataTable data, Boolean hasHeaderRow, int skipHeaderRows, int skipFooterRows)
        {
            var rowCount = 0;
            var errors = new List<MalformedLineException>();

            // Turns off notifications, index upkeep and constraint checks while the rows are
            // added. EndLoadData turns them back on once all rows are in.
            data.BeginLoadData();
            while (!csvData.EndOfData)
            {
                string[] currentRow = null;
                try
                {
                    //Read current line fields, pointer moves to the next line.
                    currentRow = csvData.ReadFields();
                    if ((rowCount == skipHeaderRows && !hasHeaderRow) ||
                        rowCount > skipHeaderRows)
                    {
                            var newRow = data.NewRow();
                            for (var i = 0; i < currentRow.Length; i++)
                            {
                                newRow[i] = currentRow[i];
                            }

                            data.Rows.Add(newRow);

                    }
                }
                catch (MalformedLineException ex)
                {
                    // Malformed lines inside the skipped header area are ignored. Malformed lines
                    // after it are collected, and the rest of the file is still read.
                    if (rowCount >= skipHeaderRows)
                    {
                        errors.Add(ex);
                    }
                }

                // The counter also advances on malformed lines, so positions keep matching the
                // physical records.
                rowCount++;
            }

            data.EndLoadData();

            // Runs only for a positive skipFooterRows, which SetParserOptions currently sets to 0.
            // Each removed footer row also clears a parse error recorded on the matching line
            // number, counted back from rowCount.
            for (int i = 0; i <= skipFooterRows - 1; i++)
            {
                data.Rows.RemoveAt(data.Rows.Count - 1);
                var error = errors.Where(x => x.LineNumber == rowCount - i).FirstOrDefault();
                if (error != null)
                    errors.Remove(error);
            }

            // Only the first remaining parse error is thrown, after the rest of the file has been
            // loaded.
            if (errors.Count > 0)
                throw errors.First();
        }

        public override ObjectType[] ObjectTypes()
        {
            ObjectType[] results = new ObjectType[1];
            // Offers a single object type. It uses the same GUID that GetData and QueryData pass
            // to GetSchema.
            results[0] = new ObjectType(new Guid("BDE56208-AE96-495B-8D91-7F882FAF4679"), "File", false, true);
            return results;
        }

        /// <summary>
        /// Tests connection to CSV source file
        /// </summary>
        public override bool TestConnection(string connectionString, string userName, string password, bool windowsAuthentication)
        {
            var availableFields = new List<string>();
            var result = false;
            try
            {
                // Authenticates and reads the header. The connection counts as working only when
                // the header has at least one field.
                GetCsvSchema(connectionString, availableFields, userName, password);

                result = availableFields.Count > 0;

                // A "csv=" setting is parsed as a connection-string key. Its value is checked as a
                // path on the local file system, and a missing file throws rather than returning
                // false.
                if (result && connectionString.IndexOf("csv=", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    // Have a file specified, check it exists
                    var connStr = new DbConnectionStringBuilder();
                    string filePath = null;
                    connStr.ConnectionString = connectionString;
                    filePath = connStr["csv"].ToString();
                    if (!String.IsNullOrEmpty(filePath))
                    {
                        result = File.Exists(filePath);
                        if (!result)
                        {
                            throw new IntelledoxDatasourceException("Could not find file '" + filePath + "'");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DatasourceProvider.LogEvent(ex.ToString(), 1);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// No object listing is offered, so this always returns an empty array.
        /// </summary>
        public override string[] ObjectList(string connectionString, Guid objectType, string username, string password, bool windowsAuthentication, string prefixText)
        {
            string[] result = new string[0];

            return result;
        }


        /// <summary>
        /// Replaces the caller's table with a filtered copy, which is why the table is passed by
        /// ref. A null criteria leaves the table untouched. An empty expression from
        /// ApplyCriteriaRecursive leaves RowFilter empty, so every row is copied.
        /// </summary>
        public void ApplyCriteria(ref DataTable data, DataFilter criteria)
        {
            string stringCrit = "";
            try
            {
                if (criteria != null)
                {
                    DataView dv = new DataView(data);
                    stringCrit = ApplyCriteriaRecursive(criteria);
                    dv.RowFilter = stringCrit;
                    data = dv.ToTable();
                }
            }
            catch (Exception ex)
            {
                // The built expression is included in the message, so a rejected filter can be
                // read from the exception text.
                throw new IntelledoxDatasourceException("Invalid criteria '" + stringCrit + "'", ex);
            }
        }

        /// <summary>
        /// Builds a DataColumn expression string from the filter tree. And and Or nodes join their
        /// children's non-empty results in parentheses. A standard clause becomes a single
        /// comparison, and other clause types give an empty string.
        /// </summary>
        private string ApplyCriteriaRecursive(DataFilter criteria)
        {
            string result = "";

            try
            {
                // A group whose children all return empty strings gives an empty string too, so
                // the parent drops it.
                if (criteria.DataFilterType == ClauseType.And || criteria.DataFilterType == ClauseType.Or)
                {
                    string clause = "";
                    string retVal = null;
                    foreach (DataFilter da in criteria.SubFilters)
                    {
                        retVal = ApplyCriteriaRecursive(da);
                        if (!String.IsNullOrEmpty(retVal))
                        {
                            if (criteria.DataFilterType == ClauseType.And)
                            {
                                clause = clause + retVal + " AND ";
                            }
                            else
                            {
                                // Two spaces keep " OR " the same length as " AND ", so removing
                                // the last 5 characters below strips either trailing separator.
                                // For example, "(x AND y AND " becomes "(x AND y".
                                clause = clause + retVal + "  OR ";
                            }
                        }
                    }
                    if (clause.Length > 0)
                    {
                        result = "(" + clause.Substring(0, clause.Length - 5) + ")";
                    }
                }
                else if (criteria.DataFilterType == ClauseType.StandardClause)
                {
                    // A clause with a null value gives an empty string, so it has no effect on the
                    // filter.
                    if (criteria.FieldValue != null)
                    {
                        // A value that contains "%" always becomes a LIKE pattern, whatever
                        // CompareType says. For example, "ab%" on field Name gives "[Name] like
                        // 'ab%'".
                        if (criteria.FieldValue.ToString().IndexOf(m_WildcardSign) > -1)
                        {
                            result = "[" + criteria.FieldName + "] like '" + EscapeText(criteria.FieldValue) + "'";
                        }
                        else
                        {
                            bool fieldBeforeClause;
                            var typeSign = GetComparisonTypeSignVal(criteria, out fieldBeforeClause);
                            // Ordinary comparisons put the field first. For example, GreaterThan
                            // with value "10" on field Qty gives "([Qty] > '10')".
                            if (fieldBeforeClause)
                            {
                                result = "([" + criteria.FieldName + "]" + typeSign + ")";
                            }
                            else
                            {
                                // For Like and NotLike the value is the left operand and the
                                // field, wrapped in wildcards, is the pattern. This tests whether
                                // the field's text occurs inside the value.
                                result = typeSign + "'%'+[" + criteria.FieldName + "]+'%'";
                            }

                        }

                    }

                }

            }
            catch
            {
            }

            // Any exception in the branches above is swallowed, so a broken clause returns an
            // empty string and is dropped instead of failing the whole filter.
            return result;
        }

        /// <summary>
        /// Returns the operator and the quoted literal for a standard clause. Date branches add a
        /// second comparison on the same field. Every column is a string column, so these
        /// comparisons compare text, and date order follows the characters of the yyyy-MM-dd form.
        /// </summary>
        private string GetComparisonTypeSignVal(DataFilter criteria, out bool fieldBeforeClause)
        {
            // Only Like and NotLike set this to false, which tells the caller to place the literal
            // before the field.
            fieldBeforeClause = true;
            switch (criteria.CompareType)
            {
                case ComparisonType.StartsWith:
                    return " like '" + EscapeText(criteria.FieldValue) + m_WildcardSign + "'";
                case ComparisonType.Contains:
                    return " like '" + m_WildcardSign + EscapeText(criteria.FieldValue) + m_WildcardSign + "'";
                case ComparisonType.DoesNotContains:
                    return " not like '" + m_WildcardSign + EscapeText(criteria.FieldValue) + m_WildcardSign + "'";
                case ComparisonType.EndsWith:
                    return " like '" + m_WildcardSign + EscapeText(criteria.FieldValue) + "'";
                case ComparisonType.GreaterThan:
                    if (Microsoft.VisualBasic.Information.IsDate(criteria.FieldValue))
                    {
                        // A date value D becomes "on or after day D+1", so day D itself is
                        // excluded, with or without a time.
                        return " >= '" + EscapeText(Convert.ToDateTime(criteria.FieldValue).Date.AddDays(1).ToString("yyyy-MM-dd", System.Threading.Thread.CurrentThread.CurrentCulture)) + "'";
                    }
                    else
                    {
                        return " > '" + EscapeText(criteria.FieldValue) + "'";
                    }
                case ComparisonType.GreaterThanOrEqual:
                    return " >= '" + EscapeText(criteria.FieldValue) + "'";
                case ComparisonType.LessThan:
                    return " < '" + EscapeText(criteria.FieldValue) + "'";
                case ComparisonType.LessThanOrEqual:
                    if (Microsoft.VisualBasic.Information.IsDate(criteria.FieldValue))
                    {
                        // A date value D becomes "before day D+1", so the whole of day D is
                        // included, with or without a time.
                        return " < '" + EscapeText(Convert.ToDateTime(criteria.FieldValue).Date.AddDays(1).ToString("yyyy-MM-dd", System.Threading.Thread.CurrentThread.CurrentCulture)) + "'";
                    }
                    else
                    {
                        return " <= '" + EscapeText(criteria.FieldValue) + "'";
                    }
                case ComparisonType.NotEqual:
                    if (Microsoft.VisualBasic.Information.IsDate(criteria.FieldValue))
                    {
                        // Excludes day D, with or without a time.
                        return " < '" + EscapeText(Convert.ToDateTime(criteria.FieldValue).Date.ToString("yyyy-MM-dd", System.Threading.Thread.CurrentThread.CurrentCulture)) + "' or [" + criteria.FieldName + "] >= '" + EscapeText(Convert.ToDateTime(criteria.FieldValue).Date.AddDays(1).ToString("yyyy-MM-dd", System.Threading.Thread.CurrentThread.CurrentCulture)) + "'";
                    }
                    else
                    {
                        return " <> '" + EscapeText(criteria.FieldValue) + "'";
                    }
                case ComparisonType.Like:
                    fieldBeforeClause = false;
                    // The trailing "like" is completed by the caller, which appends the
                    // wildcard-wrapped field reference.
                    return "'" + EscapeText(criteria.FieldValue) + "' like ";
                case ComparisonType.NotLike:
                    fieldBeforeClause = false;
                    return "'" + EscapeText(criteria.FieldValue) + "' not like ";
                default:
                    // Exact Match
                    if (Microsoft.VisualBasic.Information.IsDate(criteria.FieldValue))
                    {
                        // Without a comparison type, a date matches from day D up to but not
                        // including day D+1, which covers all of day D, with or without a time.
                        return " >= '" + EscapeText(Convert.ToDateTime(criteria.FieldValue).Date.ToString("yyyy-MM-dd", System.Threading.Thread.CurrentThread.CurrentCulture)) + "' and [" + criteria.FieldName + "] < '" + EscapeText(Convert.ToDateTime(criteria.FieldValue).Date.AddDays(1).ToString("yyyy-MM-dd", System.Threading.Thread.CurrentThread.CurrentCulture)) + "'";
                    }
                    else
                    {
                        return " = '" + EscapeText(criteria.FieldValue) + "'";
                    }
            }

        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted literal. For example,
        /// O'Brien becomes O''Brien. The caller must not pass null, which the FieldValue check in
        /// ApplyCriteriaRecursive ensures for standard clauses.
        /// </summary>
        private string EscapeText(string value)
        {
            return value.Replace("'", "''");
        }


        /// <summary>
        /// Every source is parsed as comma-delimited text with quoted fields, so a comma inside
        /// quotes stays part of its field. The skip counts are reset to 0, and hasHeaderRow keeps
        /// the value its caller gave it.
        /// </summary>
        void SetParserOptions(TextFieldParser sourceFile, string connectionString, ref bool hasHeaderRow, ref int skipHeaderRows, ref int skipFooterRows)
        {
            sourceFile.TextFieldType = FieldType.Delimited;
            sourceFile.SetDelimiters(",");
            sourceFile.HasFieldsEnclosedInQuotes = true;

            skipHeaderRows = 0;
            skipFooterRows = 0;
        }

        /// <summary>
        /// Matches the extensions accepted in GetCsvFromContentLibrary.
        /// </summary>
        public string SupportedFileTypes()
        {
            return ".csv, .txt";
        }
    }
}
