/*
 * Checks the query composer and the queries it feeds. Most tests write rows whose names carry a
 * fresh random suffix, build a QueryExpresion from sort and filter tokens, then either ask
 * GetNextSorterOps or GetNextFilterOps which tokens may follow a partial query, or run it through
 * QueryDatabase, QueryEntityCount, GetPageItems and NextPageBlock and compare the first names of
 * the rows with that suffix. Lower-level tests call LexicContext.GetNextToken,
 * TextToken.InsertBlock and OperatorBase.GetInstance directly. The Lucene tests write small
 * indexes under TestHost.AppPath with Lucene.Net 4.8 and search them through the searchers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;
using Xunit;

namespace GarreLix.RDB.View.Tests
{
    /// <summary>
    /// The query composer (GetNextSorterOps / GetNextFilterOps over FilterExpr, the predicates
    /// and the date, time and millisecond parsers), the sorted and paged queries it drives and
    /// the Lucene searchers.
    /// </summary>
    public class QueryLanguageTests
    {
        // reads skip the services' short-lived cache, so each query sees the rows its test wrote
        static readonly CallContext cntx = new CallContext { DirectDataAccess = true };

        /// <summary>
        /// Users (ann, bob, cid, ...) whose names end in a fresh suffix, returned; bob was created on
        /// 2020-01-02 at 15:04:05.000 UTC, cid at 03:04:05.500 and the others at 03:04:05.000. Rows are
        /// written through a new store object over the same tables (as the controllers do), which
        /// has no change-push handler.
        /// </summary>
        static string AddUsers(params string[] names)
        {
            TestHost.Start();
            var db = MembershipPlusServiceImpl.RepoFamily.CreateNewRepo();
            // Eight hex characters of a GUID; Rows keeps only usernames ending in them, so rows
            // from other tests or earlier runs in the same tables stay out of the results.
            var k = Guid.NewGuid().ToString("N").Substring(0, 8);
            // IsApproved is false only for cid, which the grouping and negation test relies on.
            foreach (var n in names)
                db.CreateUserRepo().RepoAddOrUpdate(cntx, new User { Username = n + k, FirstName = n, IsApproved = n != "cid",
                    CreateOn = new DateTime(2020, 1, 2, n == "bob" ? 15 : 3, 4, 5, n == "cid" ? 500 : 0, DateTimeKind.Utc) });
            return k;
        }

        static QueryExpresion Query(string sorter, params string[] filter)
        {
            // The sorter string is split on spaces, one token per word ("FirstName desc" gives
            // two), while each filter argument stays one token, so "ends with" or "is null" are
            // kept whole.
            return new QueryExpresion { OrderTks = sorter.Split(' ').Select(s => new QToken { TkName = s }).ToList(), FilterTks = filter.Select(s => new QToken { TkName = s }).ToList() };
        }

        /// <summary>The users of this test (suffix k) the query selects, by first name, in query order.</summary>
        static string Rows(UserService2 svc, QueryExpresion q, string k)
        {
            // Rows without this test's suffix are dropped; when none are left the result is "".
            return string.Join(",", svc.QueryDatabase(cntx, new UserSet(), q).Where(u => u.Username.EndsWith(k)).Select(u => u.FirstName));
        }

        /// <summary>
        /// The token names offered, in the order the composer gives them.
        /// </summary>
        static List<string> Names(TokenOptions o) { return o.Options.Select(t => t.TkName).ToList(); }

        [Fact]
        public void FilterTypedTokenByTokenOffersNextTokensAndSelectsRows()
        {
            var k = AddUsers("ann", "bob", "cid");
            var svc = new UserService2();
            var q = Query("Username");
            // next reads q as it stands and type appends to q.FilterTks, so each next call sees
            // every token typed so far; typed is the unfinished text of the token being written.
            Func<string, TokenOptions> next = typed => svc.GetNextFilterOps(cntx, q, typed);
            Action<string> type = tk => q.FilterTks.Add(new QToken { TkName = tk });

            // With no filter tokens the expression is already complete, so it can be closed, and a
            // field or "(" may start it.
            var first = next("");
            Assert.True(first.CanBeClosed);
            Assert.Contains("CreateOn", Names(first));
            Assert.Contains("(", Names(first));
            Assert.Equal(new[] { "CreateOn" }, Names(next("Cr")));
            type("CreateOn");
            // A date field gets the six comparison operators in this order; typing ">" keeps only
            // the two that start with it.
            Assert.Equal(new[] { ">", ">=", "<", "<=", "==", "!=" }, Names(next("")));
            Assert.Equal(new[] { ">", ">=" }, Names(next(">")));
            type(">=");
            Assert.Contains("2020", Names(next("202")));
            // the date and time parts follow each other: year - month - day hour : minute : second . millisecond zone
            foreach (var tk in new[] { "2020", "-", "01", "-", "02" }) type(tk);
            // 26 options after a full date: the 24 hours 00 to 23 plus Ltc and Utc, since a date
            // may end without a time.
            var hours = Names(next(""));
            Assert.Equal(26, hours.Count);
            Assert.Contains("23", hours);
            Assert.Contains("Utc", hours);
            foreach (var tk in new[] { "03", ":", "04", ":", "05" }) type(tk);
            // After the seconds the value may end with a zone or go on to milliseconds.
            Assert.Equal(new[] { ".", "Ltc", "Utc" }, Names(next("")));
            type(".");
            // Milliseconds are typed freely, with no list, and the value cannot end right after
            // the dot.
            var ms = next("");
            Assert.Empty(ms.Options);
            Assert.False(ms.CanBeClosed);
            type("500");
            Assert.Equal(new[] { "Ltc", "Utc" }, Names(next("")));
            type("Utc");
            var closed = next("");
            Assert.True(closed.CanBeClosed);
            Assert.Equal(new[] { "&&", "||" }, Names(closed));
            // The filter is CreateOn >= 2020-01-02 03:04:05.500 Utc: ann at 05.000 is earlier, cid
            // at exactly 05.500 passes by the equals part, and bob at 15:04 passes.
            Assert.Equal("bob,cid", Rows(svc, q, k));

            type("&&");
            Assert.Equal(new[] { "FirstName" }, Names(next("Fi")));
            type("FirstName");
            type("!=");
            // QuoteVal says a string value follows and must be written in double quotes, as the
            // next token is.
            Assert.True(next("").QuoteVal);
            type("\"bob\"");
            Assert.True(next("").CanBeClosed);
            // FirstName != "bob" removes bob from the previous result, leaving cid.
            Assert.Equal("cid", Rows(svc, q, k));
        }

        [Fact]
        public void GroupsNegationAndNestedLogicSelectTheRightRows()
        {
            var k = AddUsers("ann", "bob", "cid");
            var svc = new UserService2();
            var q = Query("Username", "(", "IsApproved", "==", "true");
            // Inside an open "(", a finished predicate may be followed by && or ||, or closed with
            // ")".
            Assert.Equal(new[] { "&&", "||", ")" }, Names(svc.GetNextFilterOps(cntx, q, "")));
            // A boolean field is offered true and false as its values.
            Assert.Equal(new[] { "true", "false" }, Names(svc.GetNextFilterOps(cntx, Query("Username", "IsApproved", "=="), "")));
            // ! negates the whole group, and only cid is not approved.
            Assert.Equal("cid", Rows(svc, Query("Username", "!", "(", "IsApproved", "==", "true", ")"), k));
            // The && covers the whole group: cid matches a name but is not approved.
            Assert.Equal("bob", Rows(svc, Query("Username", "IsApproved", "==", "true", "&&", "(", "FirstName", "==", "\"bob\"", "||", "FirstName", "==", "\"cid\"", ")"), k));
            // Every user here has a first name, so is null selects none of them.
            Assert.Equal("", Rows(svc, Query("Username", "FirstName", "is null", "&&", "Username", "ends with", "\"" + k + "\""), k));
        }

        [Fact]
        public void NextTokenIsTheWordInFrontOfASeparator()
        {
            int offset = 0;
            // offset comes back relative to start: 0+4 lands on the '-', which is left for the
            // next call.
            Assert.Equal("2020", LexicContext.GetNextToken(0, "2020-01-02 Utc", ref offset));
            Assert.Equal(4, offset);
            // The 4 passed in is not added on; 2+10 lands on the ')' right after the word.
            Assert.Equal("IsApproved", LexicContext.GetNextToken(2, "( IsApproved)", ref offset));
            Assert.Equal(10, offset);
            // For ")" the offset is 2, so 12+2 skips the space and lands on the '&'.
            Assert.Equal(")", LexicContext.GetNextToken(12, "( IsApproved) && x", ref offset));
            Assert.Equal(2, offset);
        }

        [Fact]
        public void InsertBlockAtTheLastCharacterGoesInFrontOfIt()
        {
            var tk = new TextToken { Token_ = "Usernae" };
            // Position 6 is the final 'e' of "Usernae" (length 7), so "m" goes in front of it.
            tk.InsertBlock(6, "m");
            Assert.Equal("Username", tk.Token_);
            // Position 8 equals the length of "Username", so the block is appended.
            tk.InsertBlock(8, "s");
            Assert.Equal("Usernames", tk.Token_);
        }

        [Fact]
        public void OperatorFactoryBuildsThePlainMatchesAndInOperators()
        {
            // "matches" gives UniMatchesOp; MatchesOp is built only for the name "native-matches".
            Assert.IsType<UniMatchesOp>(OperatorBase.GetInstance("matches"));
            Assert.IsType<InOp>(OperatorBase.GetInstance("in"));
            Assert.IsType<MatchesOp>(OperatorBase.GetInstance("native-matches"));
        }

        [Fact]
        public void DateValuesWithAndWithoutTimeAndMillisecondsFilterRows()
        {
            var k = AddUsers("ann", "bob", "cid");
            var svc = new UserService2();
            Func<string, string, string> rows = (op, value) => Rows(svc, Query("Username", "CreateOn", op, value), k);
            // Strictly after midnight: ann at 03:04:05.000 is already later.
            Assert.Equal("ann,bob,cid", rows(">", "2020-01-02 Utc"));           // a date alone is midnight
            // Strictly greater: ann, exactly at 03:04:05, drops out.
            Assert.Equal("bob,cid", rows(">", "2020-01-02 03:04:05 Utc"));    // cid is 500 ms later than ann
            // 05.001 is after ann's 05.000 but before cid's 05.500.
            Assert.Equal("ann", rows("<", "2020-01-02 03:04:05.001 Utc"));
            Assert.Equal("cid", rows("==", "2020-01-02 03:04:05.500 Utc"));
            // Ltc: the value is local time, compared with the stored UTC value
            var local = new DateTime(2020, 1, 2, 15, 4, 5, DateTimeKind.Utc).ToLocalTime();
            // bob's UTC time turned into the machine's local time and tagged Ltc must find bob
            // again, whatever zone the test runs in.
            Assert.Equal("bob", rows("==", local.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + " Ltc"));

            // days offered follow the month and the leap year rule
            Func<string, string, int> days = (y, m) => svc.GetNextFilterOps(cntx, Query("Username", "CreateOn", ">", y, "-", m, "-"), "").Options.Count;
            // The options after "year - month -" are the days: 1900 is divisible by 100 but not by
            // 400, so its February has 28 days, while 2000, divisible by 400, has 29.
            Assert.Equal(28, days("2019", "02"));
            Assert.Equal(29, days("2000", "02"));
            Assert.Equal(28, days("1900", "02"));
            Assert.Equal(30, days("2020", "09"));
            Assert.Equal(31, days("2020", "10"));
            Assert.Equal(31, days("2020", "07"));

            // a millisecond value out of 0..999, or a minute without seconds, is a syntax error
            Assert.Throws<System.ServiceModel.FaultException>(() => svc.GetNextFilterOps(cntx, Query("Username", "CreateOn", ">", "2020-01-02 03:04:05.1000"), ""));
            // Here the value is a single token: 1000 ms is above 999 and 03:04 stops at the
            // minute, so both calls must end in a FaultException.
            Assert.Throws<System.ServiceModel.FaultException>(() => svc.GetNextFilterOps(cntx, Query("Username", "CreateOn", ">", "2020-01-02 03:04 Utc"), ""));
        }

        [Fact]
        public void SorterOpsOfferFieldsThenDirectionsThenTieBreakers()
        {
            TestHost.Start();
            var svc = new UserService2();
            // An empty sorter becomes an empty list, since splitting "" would give one empty
            // token.
            Func<string, TokenOptions> next = s => svc.GetNextSorterOps(cntx, s == "" ? new List<QToken>() : s.Split(' ').Select(t => new QToken { TkName = t }).ToList());
            var top = Names(next(""));
            Assert.Contains("Username", top);
            Assert.Contains("CreateOn", top);
            // A field alone does not finish a sort: a direction must follow.
            var dir = next("Username");
            Assert.Equal(new[] { "asc", "desc" }, Names(dir));
            Assert.False(dir.CanBeClosed);
            // After a direction the sort can end, and the field already used is no longer offered
            // as a tie-breaker.
            var then = next("Username desc");
            Assert.True(then.CanBeClosed);
            Assert.DoesNotContain("Username", Names(then));
            Assert.Contains("CreateOn", Names(then));
            Assert.Equal(new[] { "asc", "desc" }, Names(next("Username desc CreateOn")));
            // A name that is no field of User makes the composer fail.
            Assert.Throws<System.ServiceModel.FaultException>(() => next("NoSuchField"));
        }

        [Fact]
        public void RepositoryQueryIsSortedAndPaged()
        {
            // Written out of order, so a sorted result cannot come from the order of insertion.
            var k = AddUsers("p3", "p1", "p4", "p0", "p2");
            var svc = new UserService2();
            var q = Query("FirstName desc", "Username", "ends with", "\"" + k + "\"");
            // Two rows per page: five rows give pages of 2, 2 and 1.
            var set = new UserSet { PageSize_ = 2 };
            // The count covers all five matching rows, not one page.
            Assert.Equal(5, svc.QueryEntityCount(cntx, set, q));
            Assert.Equal("p4,p3,p2,p1,p0", Rows(svc, q, k));
            Assert.Equal("p0,p1,p2,p3,p4", Rows(svc, Query("FirstName asc", "Username", "ends with", "\"" + k + "\""), k));
            var pages = new List<string>();
            User last = null;
            // Each page is asked for with the last row of the page before as its anchor, null for
            // the first; four passes reach the empty page that ends the loop.
            for (int i = 0; i < 4; i++)
            {
                var items = svc.GetPageItems(cntx, set, q, last).ToList();
                pages.Add(string.Join(",", items.Select(u => u.FirstName)));
                if (items.Count == 0) break;
                last = items.Last();
            }
            // After p0 the next call returns nothing, which is what breaks the loop.
            Assert.Equal(new[] { "p4,p3", "p2,p1", "p0", "" }, pages);
            // From no anchor, the block holds all three pages of the five rows, from p4 through
            // p0.
            var block = svc.NextPageBlock(cntx, set, q, null);
            Assert.Equal(3, block.Pages.Length);
            Assert.Equal("p4", block.Pages[0].FirstItem.FirstName);
            Assert.Equal("p0", block.Pages[2].LastItem.FirstName);
        }

        [Fact]
        public void SortAndPagingThroughAReferenceFollowTheChosenDirection()
        {
            TestHost.Start();
            // Each Communication names an application, a communication type and a user, so those
            // rows are written first.
            var db = MembershipPlusServiceImpl.RepoFamily.CreateNewRepo();
            var k = Guid.NewGuid().ToString("N").Substring(0, 8);
            var app = new Application_ { ID = "app" + k, Name = "app" + k, DisplayName = "App" };
            db.CreateApplication_Repo().RepoAddOrUpdate(cntx, app);
            // A random type ID below int.MaxValue/2 keeps this type apart from the types of other
            // runs.
            int tid = new Random().Next(1000000, int.MaxValue / 2);
            db.CreateCommunicationTypeRepo().RepoAddOrUpdate(cntx, new CommunicationType { ID = tid, TypeName = "mail" + k });
            // Written as bob, ann, cid, so neither sort direction matches the order of insertion.
            foreach (var n in new[] { "bob", "ann", "cid" })
            {
                var u = new User { Username = n + k, FirstName = n, CreateOn = DateTime.UtcNow };
                db.CreateUserRepo().RepoAddOrUpdate(cntx, u);
                // The first three characters of AddressInfo are the user's first name, which the
                // queries below read back.
                db.CreateCommunicationRepo().RepoAddOrUpdate(cntx, new Communication { AddressInfo = n + "@" + k, ApplicationID = app.ID, TypeID = tid, UserID = u.ID });
            }
            var svc = new CommunicationService2();
            // the composer offers the referenced user's fields, then a direction for the one chosen
            Assert.Contains("FirstName", Names(svc.GetNextSorterOps(cntx, new List<QToken> { new QToken { TkName = "UserRef" } })));
            // After UserRef and one of its fields, a direction is required.
            Assert.Equal(new[] { "asc", "desc" }, Names(svc.GetNextSorterOps(cntx, new List<QToken> { new QToken { TkName = "UserRef" }, new QToken { TkName = "FirstName" } })));
            // The filter reaches the user through the "UserRef." token and keeps only this test's
            // users.
            Func<string, string> rows = order => string.Join(",", svc.QueryDatabase(cntx, new CommunicationSet(), Query(order, "UserRef.", "Username", "ends with", "\"" + k + "\"")).Select(c => c.AddressInfo.Substring(0, 3)));
            Assert.Equal("ann,bob,cid", rows("UserRef FirstName asc"));
            Assert.Equal("cid,bob,ann", rows("UserRef FirstName desc"));
            // a reference alone, with no field of the referenced entity after it, is a closed sort too
            Assert.Equal(3, svc.QueryDatabase(cntx, new CommunicationSet(), Query("UserRef", "AddressInfo", "ends with", "\"@" + k + "\"")).Count());
            // Paging under the reference sort: page 1 holds cid and bob, and page 2, anchored on
            // bob, holds ann.
            var q = Query("UserRef FirstName desc", "AddressInfo", "ends with", "\"@" + k + "\"");
            var set = new CommunicationSet { PageSize_ = 2 };
            var page1 = svc.GetPageItems(cntx, set, q, null).ToList();
            var page2 = svc.GetPageItems(cntx, set, q, page1.Last()).ToList();
            Assert.Equal("cid,bob|ann", string.Join(",", page1.Select(c => c.AddressInfo.Substring(0, 3))) + "|" + string.Join(",", page2.Select(c => c.AddressInfo.Substring(0, 3))));
        }

        [Fact]
        public void InvitationsSortByUpperCaseDirectionsAndByAReferenceAlone()
        {
            TestHost.Start();
            var db = MembershipPlusServiceImpl.RepoFamily.CreateNewRepo();
            var k = Guid.NewGuid().ToString("N").Substring(0, 8);
            var ids = new List<string>();
            foreach (var n in new[] { "ann", "bob", "cid" })
            {
                var u = new User { Username = n + k, FirstName = n, CreateOn = DateTime.UtcNow };
                db.CreateUserRepo().RepoAddOrUpdate(cntx, u);
                ids.Add(u.ID);
            }
            // ann invites bob on 2020-01-01 and cid a day later, so CreateDate ascending puts bob
            // first.
            db.CreateUserAssocInvitationRepo().RepoAddOrUpdate(cntx, new UserAssocInvitation { FromUserID = ids[0], ToUserID = ids[1], CreateDate = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc), CurrentStatus = "sent" });
            db.CreateUserAssocInvitationRepo().RepoAddOrUpdate(cntx, new UserAssocInvitation { FromUserID = ids[0], ToUserID = ids[2], CreateDate = new DateTime(2020, 1, 2, 0, 0, 0, DateTimeKind.Utc), CurrentStatus = "sent" });
            var svc = new UserAssocInvitationService2();
            // Only ann's invitations are kept, each named by its recipient.
            Func<string, string> rows = order => string.Join(",", svc.QueryDatabase(cntx, new UserAssocInvitationSet(), Query(order)).Where(i => i.FromUserID == ids[0]).Select(i => i.ToUserID == ids[1] ? "bob" : "cid"));
            // ASC and DESC in capitals work like asc and desc.
            Assert.Equal("bob,cid", rows("CreateDate ASC"));
            Assert.Equal("cid,bob", rows("CreateDate DESC"));
            // the composer lets the sort end on the reference itself
            Assert.True(svc.GetNextSorterOps(cntx, new List<QToken> { new QToken { TkName = "User_FromUserID" } }).CanBeClosed);
            // Both rows have the same sender, the only sort key, so their order is not fixed; the
            // names are sorted before comparing.
            Assert.Equal("bob,cid", string.Join(",", rows("User_FromUserID").Split(',').OrderBy(n => n)));
            // With page size 1 and no filter, the first page holds exactly one invitation.
            Assert.Single(svc.GetPageItems(cntx, new UserAssocInvitationSet { PageSize_ = 1 }, Query("User_FromUserID"), null));
        }

        [Fact]
        public void UppercaseDirectionsAndFiltersWithNoSortTokensQueryAsTyped()
        {
            var k = AddUsers("ann", "bob", "cid");
            var db = MembershipPlusServiceImpl.RepoFamily.CreateNewRepo();
            // id++ hands out the value before adding one, so b, a and c get id, id+1 and id+2.
            int id = new Random().Next(1000000, int.MaxValue / 2);
            foreach (var n in new[] { "b", "a", "c" })
                db.CreateUserAssociationTypeRepo().RepoAddOrUpdate(cntx, new UserAssociationType { ID = id++, TypeName = n + k });
            var svc = new UserAssociationTypeService2();
            Func<QueryExpresion, string> rows = q => string.Join(",", svc.QueryDatabase(cntx, new UserAssociationTypeSet(), q).Where(t => t.TypeName.EndsWith(k)).Select(t => t.TypeName.Substring(0, 1)));
            Assert.Equal("a,b,c", rows(Query("TypeName ASC")));
            Assert.Equal("c,b,a", rows(Query("TypeName DESC")));
            // filter tokens with an empty sort token list are ordered by ID
            var unsorted = new QueryExpresion { OrderTks = new List<QToken>(), FilterTks = new[] { "TypeName", "ends with", "\"" + k + "\"" }.Select(s => new QToken { TkName = s }).ToList() };
            // With no sort tokens the rows come back by ID, so b,a,c as written, not in name
            // order.
            Assert.Equal("b,a,c", rows(unsorted));
            unsorted.FilterTks = new[] { "Username", "ends with", "\"" + k + "\"" }.Select(s => new QToken { TkName = s }).ToList();
            // The users are only counted: all three of this test's users come back.
            Assert.Equal(3, Rows(new UserService2(), unsorted, k).Split(',').Length);
        }

        /// <summary>
        /// Writes the documents into the subdir folder under App_Data/MembershipPlus/Indices and
        /// returns the Indices folder; disposing the IndexWriter at the end of the using commits
        /// them, so a searcher opened afterwards sees them.
        /// </summary>
        static string WriteIndex(string subdir, params Document[] docs)
        {
            var dir = Path.Combine(TestHost.AppPath, "App_Data", "MembershipPlus", "Indices");
            using (var fs = FSDirectory.Open(new DirectoryInfo(Path.Combine(dir, subdir))))
            using (var w = new IndexWriter(fs, new IndexWriterConfig(LuceneVersion.LUCENE_48, new StandardAnalyzer(LuceneVersion.LUCENE_48))))
                foreach (var d in docs) w.AddDocument(d);
            return dir;
        }

        /// <summary>
        /// ID is stored and not tokenised, the value the searchers return; the rest are name and
        /// value pairs indexed as analysed text but not stored, so they must come in pairs.
        /// </summary>
        static Document Doc(string id, params string[] fields)
        {
            var d = new Document { new StringField("ID", id, Field.Store.YES) };
            for (int i = 0; i < fields.Length; i += 2) d.Add(new TextField(fields[i], fields[i + 1], Field.Store.NO));
            return d;
        }

        [Fact]
        public void LuceneSearchersFindDocumentsInTheIndexUnderAppData()
        {
            TestHost.Start();
            WriteIndex("Communications", Doc("c1", "AddressInfo", "ann@example.org", "Comment", "office line"),
                Doc("c2", "AddressInfo", "bob@example.org", "Comment", "holiday phone"), Doc("c3", "AddressInfo", "cid@example.org", "Comment", "holiday mail"));
            var cs = new CommunicationLuceneSearcher();   // default folder App_Data/MembershipPlus/Indices
            // A field-qualified query searches only Comment, where only c2 has phone.
            Assert.Equal(new[] { "c2" }, cs.SearchAll(cntx, "Comment:phone"));
            Assert.Equal(new[] { "c1" }, cs.SearchAll(cntx, "office"));        // unqualified terms search both fields
            // Both holiday documents match.
            Assert.Equal(2, cs.SearchAll(cntx, "holiday").Count);
            // SearchFirst with 1 returns a single id.
            Assert.Single(cs.SearchFirst(cntx, "holiday", 1));
            // With two hits, skipping one of SearchAll's ids leaves one, which SearchBlock with 1
            // and 1 must return.
            Assert.Equal(cs.SearchAll(cntx, "holiday").Skip(1), cs.SearchBlock(cntx, "holiday", 1, 1));

            WriteIndex("UserDetails", Doc("u1", "Description", "plays the guitar"), Doc("u2", "Description", "reads books"));
            var us = new UserDetailLuceneSearcher();
            // This searcher reads the UserDetails sub-folder of the same Indices folder.
            Assert.Equal(new[] { "u1" }, us.SearchAll(cntx, "guitar"));

            var empty = new UserDetailLuceneSearcher { CurrIndexDir = Path.Combine(TestHost.AppPath, "no-index") };
            // Assert.Throws needs the exact type, so a folder with no index must raise
            // System.Exception itself, not a subclass.
            Assert.Throws<Exception>(() => empty.SearchAll(cntx, "guitar"));
        }

        [Fact]
        public void UserDetailSearcherOpensTheIndexOnceItIsBuiltAfterAFailedOpen()
        {
            TestHost.Start();
            var root = Path.Combine(TestHost.AppPath, "late-index");
            // The UserDetails folder exists but holds no index yet.
            System.IO.Directory.CreateDirectory(Path.Combine(root, "UserDetails"));   // folder made, index not yet written
            var us = new UserDetailLuceneSearcher { CurrIndexDir = root };
            // ThrowsAny accepts any exception type for the failed open.
            Assert.ThrowsAny<Exception>(() => us.SearchAll(cntx, "guitar"));
            using (var fs = FSDirectory.Open(new DirectoryInfo(Path.Combine(root, "UserDetails"))))
            using (var w = new IndexWriter(fs, new IndexWriterConfig(LuceneVersion.LUCENE_48, new StandardAnalyzer(LuceneVersion.LUCENE_48))))
                w.AddDocument(Doc("u1", "Description", "plays the guitar"));
            // The same searcher, after failing once, finds the document just written.
            Assert.Equal(new[] { "u1" }, us.SearchAll(cntx, "guitar"));
        }
    }
}
