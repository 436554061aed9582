using System;
using GarreLix.RDB.Data.MembershipPlus;
using Xunit;

namespace GarreLix.RDB.View.Tests
{
    public class QueryLanguageTests
    {
        [Fact]
        public void DateParserWritesKindSuffix()
        {
            var p = new DateParser();
            Assert.Equal("2012-05-07 10:20:30.000 Ltc", p.Serialize(new DateTime(2012, 5, 7, 10, 20, 30, DateTimeKind.Local)));
            Assert.Equal("2012-05-07 10:20:30.000 Utc", p.Serialize(new DateTime(2012, 5, 7, 10, 20, 30, DateTimeKind.Utc)));
        }
    }
}
