// Stand-in for the host platform's SDK (model part): filters, users and content items as the
// plug-in reads them.
using System;
using System.Collections.Generic;

namespace Intelledox.Model
{
    public enum ClauseType
    {
        StandardClause,
        And,
        Or
    }

    public enum ComparisonType
    {
        ExactMatch,
        StartsWith,
        Contains,
        DoesNotContains,
        EndsWith,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        NotEqual,
        Like,
        NotLike
    }

    public class DataFilter
    {
        public ClauseType DataFilterType { get; set; }

        public List<DataFilter> SubFilters { get; set; } = new List<DataFilter>();

        public string FieldName { get; set; }

        public string FieldValue { get; set; }

        public ComparisonType CompareType { get; set; }
    }

    public class User
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string PasswordSalt { get; set; }

        public int PasswordFormat { get; set; }

        public Guid BusinessUnitGuid { get; set; }
    }

    public class ContentItem
    {
        public string Name { get; set; }

        public Guid BusinessUnitGuid { get; set; }

        public string Extension { get; set; }

        public string ProviderName { get; set; }

        public Guid ContentDataGuid { get; set; }
    }

    public class ContentItemCollection : List<ContentItem>
    {
    }
}
