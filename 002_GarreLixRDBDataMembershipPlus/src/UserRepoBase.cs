//
// This is a generated class and is not intended for modification!!
//

using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Windows;
using System.Transactions;
using System.Collections.Generic;
using System.Collections;
using System.Linq.Expressions;
using System.Runtime.Serialization.Formatters.Binary;

using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
    #region UserRepoBase
    public abstract partial class UserRepoBase : IJointSet
    {
        #region Fields
        protected MembershipPlusRepoBase _RDBContext;
        #endregion

        #region Constructors
        #endregion

        #region Methods

        #region GetRepoQuery

        public SortToken GetRepoQuery(QueryExpresion qexpr, UserSet set)
        {
            SortToken sorter;
            List<SortToken> sortopts;

            if (qexpr == null)
            {
                sortopts = UserRepoBase.GetSortOptions();
                // With no query text, sorting falls back to the ID head. Because only one "ID"
                // token is a head, SingleOrDefault finds exactly one.
                sorter = sortopts.Where(d => d.Name == "ID").SingleOrDefault();
            }
            else
                BuildSorter(qexpr.OrderTks, out sorter);

            if (sorter == null)
                sorter = UserRepoBase.GetSortOptions().Where(d => d.Name == "ID").SingleOrDefault();

            UserFilter l_filter = new UserFilter();

            string filterexpr = "";

            if (qexpr != null && qexpr.FilterTks != null && qexpr.FilterTks.Count > 0)
            {
                foreach (QToken expr in qexpr.FilterTks)
                    filterexpr = filterexpr + (filterexpr == "" ? "" : " ") + expr.TkName;
            }

            // A filter fixed by the set is always combined with AND, and both sides are put in
            // parentheses. For example, user "A || B" with set "C" becomes "( A || B ) && ( C )",
            // so the OR cannot slip past the set's condition.
            if (!string.IsNullOrEmpty(set.SetFilter))
            {
                if (string.IsNullOrEmpty(filterexpr))
                    filterexpr = set.SetFilter;
                else
                    filterexpr = "( " + filterexpr + " ) && ( " + set.SetFilter + " )";
            }

            IExpressionNode last_node;

            // When there is no filter text, InitQuery is not called, and the provider keeps
            // whatever filter state it already had.
            if (filterexpr != "")
            {
                // sorter is non-null here. A qexpr whose OrderTks list is empty also falls back
                // to the ID head.
                last_node = sorter.Provider.ParseBlock(l_filter, filterexpr);

                // A complete parse returns the root node. Any other node means the text stopped
                // inside a group or a clause.
                if (last_node != l_filter)
                    throw new Exception("filter expression error");

                (sorter.Provider as UserRepoBase.QueryProvider).InitQuery(l_filter);
            }

            return sorter;
        }
        #endregion

        #region GetSortOptions

        /// <summary>
        /// The list is rebuilt on every call, so callers can set CurrDir and IsNodeSelected on the
        /// tokens they get back without affecting each other.
        /// </summary>
        public static List<SortToken> GetSortOptions(Boolean BackTracking = false)
        {
            List<SortToken> heads = new List<SortToken>();
            List<SortToken> allNodes = new List<SortToken>();
            // The first ID token, with index 0, goes only into allNodes and is never returned as a
            // head. A second ID token, with index 1, is both a head and a key for the back-track
            // provider.
            SortToken node = new SortToken(new QueryFromID(new string[] { }), new UserRepoBase.IDSort(), 0);
            allNodes.Add(node);
            node = new SortToken(new QueryFromID(new string[] { }), new UserRepoBase.IDSort(), 1);
            heads.Add(node);
            allNodes.Add(node);
            // Every field after ID is built with "ID" as its argument and is added to heads only.
            // That keeps allNodes, the back-track key set, limited to the two ID tokens.
            node = new SortToken(new QueryFromPassword(new string[] {"ID"}), new UserRepoBase.PasswordSort(), 2);
            heads.Add(node);
            node = new SortToken(new QueryFromPasswordFormat(new string[] {"ID"}), new UserRepoBase.PasswordFormatSort(), 3);
            heads.Add(node);
            node = new SortToken(new QueryFromPasswordQuestion(new string[] {"ID"}), new UserRepoBase.PasswordQuestionSort(true, false, false), 4);
            heads.Add(node);
            node = new SortToken(new QueryFromPasswordAnswer(new string[] {"ID"}), new UserRepoBase.PasswordAnswerSort(true, false, false), 5);
            heads.Add(node);
            node = new SortToken(new QueryFromPasswordSalt(new string[] {"ID"}), new UserRepoBase.PasswordSaltSort(), 6);
            heads.Add(node);
            node = new SortToken(new QueryFromFirstName(new string[] {"ID"}), new UserRepoBase.FirstNameSort(true, false, false), 7);
            heads.Add(node);
            node = new SortToken(new QueryFromLastName(new string[] {"ID"}), new UserRepoBase.LastNameSort(true, false, false), 8);
            heads.Add(node);
            node = new SortToken(new QueryFromCreateOn(new string[] {"ID"}), new UserRepoBase.CreateOnSort(), 9);
            heads.Add(node);
            node = new SortToken(new QueryFromUsername(new string[] {"ID"}), new UserRepoBase.UsernameSort(), 10);
            heads.Add(node);
            node = new SortToken(new QueryFromIsAnonymous(new string[] {"ID"}), new UserRepoBase.IsAnonymousSort(), 11, true);
            heads.Add(node);
            node = new SortToken(new QueryFromIsApproved(new string[] {"ID"}), new UserRepoBase.IsApprovedSort(), 12, true);
            heads.Add(node);
            node = new SortToken(new QueryFromStatus(new string[] {"ID"}), new UserRepoBase.StatusSort(), 13);
            heads.Add(node);
            node = new SortToken(new QueryFromTimeZone(new string[] {"ID"}), new UserRepoBase.TimeZoneSort(true, true, false), 14);
            heads.Add(node);
            node = new SortToken(new QueryFromFailedPasswordAnswerAttemptCount(new string[] {"ID"}), new UserRepoBase.FailedPasswordAnswerAttemptCountSort(true, true, false), 15);
            heads.Add(node);
            node = new SortToken(new QueryFromFailedPasswordAnswerAttemptWindowStart(new string[] {"ID"}), new UserRepoBase.FailedPasswordAnswerAttemptWindowStartSort(true, true, false), 16);
            heads.Add(node);
            node = new SortToken(new QueryFromFailedPasswordAttemptCount(new string[] {"ID"}), new UserRepoBase.FailedPasswordAttemptCountSort(true, true, false), 17);
            heads.Add(node);
            node = new SortToken(new QueryFromFailedPasswordAttemptWindowStart(new string[] {"ID"}), new UserRepoBase.FailedPasswordAttemptWindowStartSort(true, true, false), 18);
            heads.Add(node);
            node = new SortToken(new QueryFromLastLoginDate(new string[] {"ID"}), new UserRepoBase.LastLoginDateSort(true, true, false), 19);
            heads.Add(node);
            node = new SortToken(new QueryFromLastPasswordChangedDate(new string[] {"ID"}), new UserRepoBase.LastPasswordChangedDateSort(true, true, false), 20);
            heads.Add(node);
            // The back-track head, index 21, is added only on request. That is why the lookups in
            // GetRepoQuery and _buildSorter, which call without it, can never pick it.
            if (BackTracking)
                heads.Add(new SortToken(new CurrentTableQueryProvider(allNodes.ToArray()), new UserRepoBase.CurrTableSort(), 21));
            return heads;
        }

        #endregion

        #region BuildSorter
        static void trimOrderExpr(List<QToken> l)
        {
            int size = l.Count;

            // Index k moves forward only when a token is kept. Removing an item shifts the next
            // one into slot k, so the loop runs exactly Count times and checks every original
            // token once.
            for (int i = 0, k = 0; i < size; i++)
            {
                // Only commas are dropped, so a query like "LastName , asc" turns into "LastName
                // asc". The token list is changed in place, and the caller sees the shorter list
                // afterwards.
                if (l[k].TkName.Trim() == ",")
                    l.RemoveAt(k);
                else k++;
            }
        }

        public static SortToken BuildSorter(List<QToken> sorters, out SortToken lead)
        {
            Boolean IsDir;

            return _buildSorter(sorters, out IsDir, out lead);
        }

        /// <summary>
        /// Walks the comma-free token list and returns the last sort token reached. lead is the
        /// first one, so the caller can start from the head of the chain. IsDir is true only when
        /// the final token was asc or desc. An empty list returns null for both tokens.
        /// </summary>
        public static SortToken _buildSorter(List<QToken> sorters, out Boolean IsDir, out SortToken lead)
        {
            SortToken result = null;
            List<SortToken> ltk;

            lead = null;
            result = null;
            trimOrderExpr(sorters);
            IsDir = false;

            for (int i = 0; i < sorters.Count; i++)
            {
                if (i == 0)
                {
                    ltk = UserRepoBase.GetSortOptions();
                    result = ltk.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();

                    if (result == null)
                        throw new Exception("sort syntax error");

                    lead = result;
                }
                else
                {
                    // A direction word placed first is not handled here. At index 0 it is looked
                    // up as a field name in the sort options and fails, unless some field happens
                    // to have that name.
                    if (sorters[i].TkName.ToLower() == "asc" || sorters[i].TkName.ToLower() == "desc")
                    {
                        // Directions[0] is used for "asc" and Directions[1] for "desc". The word
                        // is matched without regard to case, and it sets the direction on
                        // whichever sort token is current at that point.
                        result.CurrDir = sorters[i].TkName.ToLower() == "asc" ? result.Directions[0] : result.Directions[1];
                        IsDir = true;
                    }
                    else
                    {
                        // Each later field has to be one of the ThenBys of the token chosen before
                        // it. A name outside that set, or one that appears twice in it, makes
                        // SingleOrDefault yield null, which is reported as a sort syntax error.
                        result = result.ThenBys.Where(d => d.Name == sorters[i].TkName).SingleOrDefault();

                        if (result == null)
                            throw new Exception("sort syntax error");
                        IsDir = false;
                    }
                }
            }

            // Only the end of the chain is marked as selected, and the result of a whole
            // successful parse always carries that mark.
            if (result != null)
                result.IsNodeSelected = true;
            return result;
        }
        #endregion

        #region NextSorters

        public static TokenOptions NextSorters(List<QToken> sorters)
        {
            SortToken cheaded;
            SortToken lead;
            Boolean dirs;

            // When the sorter text is not valid, this call throws instead of offering suggestions,
            // so callers have to pass a prefix that parses.
            cheaded = UserRepoBase._buildSorter(sorters, out dirs, out lead);

            Boolean entity = false;
            IEnumerable<SortToken> jx;

            if (cheaded == null)
                jx = UserRepoBase.GetSortOptions();
            else
            {
                jx = cheaded.ThenBys;
                entity = cheaded.IsEntityAccess;
            }

            List<QToken> mset = new List<QToken>();

            TokenOptions fs = new TokenOptions();

            fs.Hint = "";
            fs.CanBeClosed = false;
            fs.Options = new List<QToken>();

            QToken m;

            // After a field name, the next choices are either further fields or a direction.
            // Further fields are listed when nothing has been chosen yet, when a direction has
            // just been given, or when the current token leads into linked records. A plain field
            // that has no direction yet gets only asc and desc.
            if (cheaded == null || dirs || cheaded.IsEntityAccess) // only an access directions is not enough for done
            {
                foreach (SortToken ch in jx)
                {
                    // From inside linked records, the back-track option that returns to the
                    // current table is left out.
                    if (entity && ch.Node is CurrTableSortBase) continue; //skip back track

                    m = new QToken();
                    m.TkName = ch.Name;
                    if (ch.Node is CurrTableSortBase)
                        m.DisplayAs = "this";
                    else
                        m.DisplayAs = ch.DisplayLabel;
                    m.IsEntityAccess = ch.IsEntityAccess;
                    fs.Options.Add(m);
                }

                // lead is non-null only when at least one field has been parsed, so an empty
                // query can never be closed.
                if (lead != null)
                {
                    fs.CurrentExpr = lead.SortExprCode;
                    fs.CanBeClosed = true;
                }
            }
            else
            {
                m = new QToken();
                m.TkName = "asc";
                m.DisplayAs = GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.Ascending;

                m.IsExternal = true;
                fs.Options.Add(m);

                m = new QToken();
                m.TkName = "desc";
                m.DisplayAs = GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.Descending;
                m.IsExternal = true;
                fs.Options.Add(m);
            }

            return fs;
        }
        #endregion

        #region NextFilters
        public static TokenOptions NextFilters(QueryExpresion qexpr, string tkstr)
        {
            SortToken sorter;
            // Unlike GetRepoQuery, qexpr and its OrderTks must be present. No fallback to ID
            // sorting happens here.
            UserRepoBase.BuildSorter(qexpr.OrderTks, out sorter);

            UserFilter l_filter = new UserFilter();

            string filterexpr = "";
            QToken last = null;

            foreach (QToken ctkn in qexpr.FilterTks)
            {
                QToken tkn = ctkn;
                filterexpr = filterexpr + (filterexpr == "" ? "" : " ") + tkn.TkName;
                last = tkn;
            }

            IExpressionNode last_node = sorter.Provider.ParseBlock(l_filter, filterexpr);
            List<TextToken> tkslist;
            string hintexpr;

            // Passing an empty char array to TrimStart removes leading white space. A null or
            // partly built tree, or a next word that cannot follow it, throws.
            if (last_node == null || !last_node.MatchOps(0, tkstr.TrimStart(new char[] { }), out tkslist, out hintexpr))
                throw new Exception("syntax error");

            TokenOptions result = new TokenOptions();

            result.Hint = hintexpr;
            // Closing is offered only when the whole text has been parsed back to the root filter
            // and that filter reports itself as complete.
            result.CanBeClosed = last_node == l_filter && last_node is FilterExpr && (last_node as FilterExpr).IsCompleted;

            // A preview expression is built only when there are real filter tokens. An empty
            // filter can still close, but it has no preview code.
            if (result.CanBeClosed && qexpr.FilterTks.Count > 0)
            {
                UserRepoBase.QueryProvider provider = sorter.Provider as UserRepoBase.QueryProvider;

                provider.InitQuery(last_node, true);
                result.CurrentExpr = provider.FilterExprCode;
            }

            result.Options = new List<QToken>();

            foreach (TextToken k in tkslist)
            {
                QToken ct;
                ct = new QToken();
                { ct.TkType = k.TokenType.ToString(); ct.TkName = k.Token_; ct.DisplayAs = k.Token_; };
                result.Options.Add(ct);
            }

            // With no fixed next words, the hint is compared to the text-value hint so the caller
            // knows whether to put quotes around the value that is typed next.
            if (result.Options.Count == 0)
                result.QuoteVal = hintexpr == GarreLix.RDB.Data.MembershipPlus.Resources.StringResources.StrValHint;
            else if (last_node is FilterExpr && last != null && last.TkName != "(")
            {
                // The parents are searched for the nearest open group so that ")" is offered. This
                // is skipped right after "(", because an empty group is not allowed.
                for (IExpressionNode node = last_node; node != null; node = node.Parent_)
                {
                    if (node is FilterExpr && (node as FilterExpr).IsGroup)
                    {
                        result.Options.Add(new QToken { TkType = TextToken.Kind.EndGroup.ToString(), TkName = ")", DisplayAs = ")" });
                        break;
                    }
                }
            }
            return result;
        }
        #endregion

        #region SetRDBContext

        public MembershipPlusRepoBase RDBContext
        {
            get { return _RDBContext; }
            set { _RDBContext = value; }
        }
        #endregion

        #region NextJoin
        public abstract string NextJoin(string membname, string psetid);
        #endregion

        #region RepoDoesExist

        public abstract Boolean RepoDoesExist(CallContext cntx);
        #endregion

        #region RepoAddOrUpdate
        /// <summary>
        /// This method adds or updates a User record
        /// in UserSetDS database/entityset.
        /// </summary>
        /// <remarks>
        /// If the argument entity already exists in the database
        /// it is saved as an update. Otherwise it will be added.
        /// </remarks>
        public abstract UserUpdateResult RepoAddOrUpdate(CallContext cntx, User entity);
        #endregion

        #region RepoRemove
        /// <summary>
        /// This method deletes User record from
        /// User Database.
        /// </summary>
        public abstract void RepoRemove(CallContext cntx, User entity);
        #endregion

        #region RepoLookupByKey
        /// <summary>
        /// This method executes a Select query in UserSetDS datadabase/entityset.
        /// Without a where clause.
        /// </summary>
        /// <param name="_ID">Identifier for record in User Database.</param>
        public abstract User RepoLookupByKey(CallContext cntx, string _ID);
        #endregion

        #region RepoLoadEntityGraphRecurs
        /// <summary>
        /// This method retrieves an User record and recursively loads the
        /// child records and parent records to a specfied depth.
        /// </summary>
        /// <remarks>
        /// This method retrieves a User record from
        /// User database/entityset.
        /// 
        /// This method executes a select query against the
        /// User database. The records are retrieved without a Where clause.
        /// </remarks>
        public abstract User RepoLoadEntityGraphRecurs(CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets);
        #endregion

        #region RepoLookupByNature
        public abstract List<User> RepoLookupByNature(CallContext cntx, string _Username);
        #endregion

        #region RepoQueryLowerAnnouncements
        /// <summary>
        /// This method retrieves a list of Announcement
        /// objects from OperatorAnnouncements table.
        /// </summary>
        public abstract IEnumerable<Announcement> RepoQueryLowerAnnouncements(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerAnnouncements
        /// <summary>
        /// This method retrieves a list of Announcement
        /// objects from OperatorAnnouncements table.
        /// </summary>
        public abstract IEnumerable<Announcement> RepoQueryAllLowerAnnouncements(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerCommunications
        /// <summary>
        /// This method retrieves a list of Communication
        /// objects from Communications table.
        /// </summary>
        public abstract IEnumerable<Communication> RepoQueryLowerCommunications(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerCommunications
        /// <summary>
        /// This method retrieves a list of Communication
        /// objects from Communications table.
        /// </summary>
        public abstract IEnumerable<Communication> RepoQueryAllLowerCommunications(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerEventCalendar_UserIDs
        /// <summary>
        /// This method retrieves a list of EventCalendar
        /// objects from EventCalendar table.
        /// </summary>
        public abstract IEnumerable<EventCalendar> RepoQueryLowerEventCalendar_UserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerEventCalendar_UserIDs
        /// <summary>
        /// This method retrieves a list of EventCalendar
        /// objects from EventCalendar table.
        /// </summary>
        public abstract IEnumerable<EventCalendar> RepoQueryAllLowerEventCalendar_UserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerEventCalendar_CreatedUserIDs
        /// <summary>
        /// This method retrieves a list of EventCalendar
        /// objects from EventCalendar table.
        /// </summary>
        public abstract IEnumerable<EventCalendar> RepoQueryLowerEventCalendar_CreatedUserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerEventCalendar_CreatedUserIDs
        /// <summary>
        /// This method retrieves a list of EventCalendar
        /// objects from EventCalendar table.
        /// </summary>
        public abstract IEnumerable<EventCalendar> RepoQueryAllLowerEventCalendar_CreatedUserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerMemberNotifications
        /// <summary>
        /// This method retrieves a list of MemberNotification
        /// objects from MemberNotifications table.
        /// </summary>
        public abstract IEnumerable<MemberNotification> RepoQueryLowerMemberNotifications(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerMemberNotifications
        /// <summary>
        /// This method retrieves a list of MemberNotification
        /// objects from MemberNotifications table.
        /// </summary>
        public abstract IEnumerable<MemberNotification> RepoQueryAllLowerMemberNotifications(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerNotificationTaskSchedules
        /// <summary>
        /// This method retrieves a list of NotificationTaskSchedule
        /// objects from NotificationTaskSchedules table.
        /// </summary>
        public abstract IEnumerable<NotificationTaskSchedule> RepoQueryLowerNotificationTaskSchedules(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerNotificationTaskSchedules
        /// <summary>
        /// This method retrieves a list of NotificationTaskSchedule
        /// objects from NotificationTaskSchedules table.
        /// </summary>
        public abstract IEnumerable<NotificationTaskSchedule> RepoQueryAllLowerNotificationTaskSchedules(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerShortMessageAudiences
        /// <summary>
        /// This method retrieves a list of ShortMessageAudience
        /// objects from ShortMessageAudiences table.
        /// </summary>
        public abstract IEnumerable<ShortMessageAudience> RepoQueryLowerShortMessageAudiences(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerShortMessageAudiences
        /// <summary>
        /// This method retrieves a list of ShortMessageAudience
        /// objects from ShortMessageAudiences table.
        /// </summary>
        public abstract IEnumerable<ShortMessageAudience> RepoQueryAllLowerShortMessageAudiences(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerShortMessage_FromIDs
        /// <summary>
        /// This method retrieves a list of ShortMessage
        /// objects from ShortMessages table.
        /// </summary>
        public abstract IEnumerable<ShortMessage> RepoQueryLowerShortMessage_FromIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerShortMessage_FromIDs
        /// <summary>
        /// This method retrieves a list of ShortMessage
        /// objects from ShortMessages table.
        /// </summary>
        public abstract IEnumerable<ShortMessage> RepoQueryAllLowerShortMessage_FromIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerShortMessage_ToIDs
        /// <summary>
        /// This method retrieves a list of ShortMessage
        /// objects from ShortMessages table.
        /// </summary>
        public abstract IEnumerable<ShortMessage> RepoQueryLowerShortMessage_ToIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerShortMessage_ToIDs
        /// <summary>
        /// This method retrieves a list of ShortMessage
        /// objects from ShortMessages table.
        /// </summary>
        public abstract IEnumerable<ShortMessage> RepoQueryAllLowerShortMessage_ToIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerUserAppMembers
        /// <summary>
        /// This method retrieves a list of UserAppMember
        /// objects from UserAppMembers table.
        /// </summary>
        public abstract IEnumerable<UserAppMember> RepoQueryLowerUserAppMembers(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerUserAppMembers
        /// <summary>
        /// This method retrieves a list of UserAppMember
        /// objects from UserAppMembers table.
        /// </summary>
        public abstract IEnumerable<UserAppMember> RepoQueryAllLowerUserAppMembers(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerUserAssociation_FromUserIDs
        /// <summary>
        /// This method retrieves a list of UserAssociation
        /// objects from UserAssociations table.
        /// </summary>
        public abstract IEnumerable<UserAssociation> RepoQueryLowerUserAssociation_FromUserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerUserAssociation_FromUserIDs
        /// <summary>
        /// This method retrieves a list of UserAssociation
        /// objects from UserAssociations table.
        /// </summary>
        public abstract IEnumerable<UserAssociation> RepoQueryAllLowerUserAssociation_FromUserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerUserAssociation_ToUserIDs
        /// <summary>
        /// This method retrieves a list of UserAssociation
        /// objects from UserAssociations table.
        /// </summary>
        public abstract IEnumerable<UserAssociation> RepoQueryLowerUserAssociation_ToUserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerUserAssociation_ToUserIDs
        /// <summary>
        /// This method retrieves a list of UserAssociation
        /// objects from UserAssociations table.
        /// </summary>
        public abstract IEnumerable<UserAssociation> RepoQueryAllLowerUserAssociation_ToUserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerUserAssocInvitation_FromUserIDs
        /// <summary>
        /// This method retrieves a list of UserAssocInvitation
        /// objects from UserAssocInvitationFromUserIDs table.
        /// </summary>
        public abstract IEnumerable<UserAssocInvitation> RepoQueryLowerUserAssocInvitation_FromUserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerUserAssocInvitation_FromUserIDs
        /// <summary>
        /// This method retrieves a list of UserAssocInvitation
        /// objects from UserAssocInvitationFromUserIDs table.
        /// </summary>
        public abstract IEnumerable<UserAssocInvitation> RepoQueryAllLowerUserAssocInvitation_FromUserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerUserAssocInvitation_ToUserIDs
        /// <summary>
        /// This method retrieves a list of UserAssocInvitation
        /// objects from UserAssocInvitationFromUserIDs table.
        /// </summary>
        public abstract IEnumerable<UserAssocInvitation> RepoQueryLowerUserAssocInvitation_ToUserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerUserAssocInvitation_ToUserIDs
        /// <summary>
        /// This method retrieves a list of UserAssocInvitation
        /// objects from UserAssocInvitationFromUserIDs table.
        /// </summary>
        public abstract IEnumerable<UserAssocInvitation> RepoQueryAllLowerUserAssocInvitation_ToUserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerUserDetails
        /// <summary>
        /// This method retrieves a list of UserDetail
        /// objects from UserDetails table.
        /// </summary>
        public abstract IEnumerable<UserDetail> RepoQueryLowerUserDetails(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerUserDetails
        /// <summary>
        /// This method retrieves a list of UserDetail
        /// objects from UserDetails table.
        /// </summary>
        public abstract IEnumerable<UserDetail> RepoQueryAllLowerUserDetails(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerUserGroupMembers
        /// <summary>
        /// This method retrieves a list of UserGroupMember
        /// objects from UserGroupMembers table.
        /// </summary>
        public abstract IEnumerable<UserGroupMember> RepoQueryLowerUserGroupMembers(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerUserGroupMembers
        /// <summary>
        /// This method retrieves a list of UserGroupMember
        /// objects from UserGroupMembers table.
        /// </summary>
        public abstract IEnumerable<UserGroupMember> RepoQueryAllLowerUserGroupMembers(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerUserProfiles
        /// <summary>
        /// This method retrieves a list of UserProfile
        /// objects from UserProfiles table.
        /// </summary>
        public abstract IEnumerable<UserProfile> RepoQueryLowerUserProfiles(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerUserProfiles
        /// <summary>
        /// This method retrieves a list of UserProfile
        /// objects from UserProfiles table.
        /// </summary>
        public abstract IEnumerable<UserProfile> RepoQueryAllLowerUserProfiles(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerUsersInRole_UserIDs
        /// <summary>
        /// This method retrieves a list of UsersInRole
        /// objects from UserRolesUserIDs table.
        /// </summary>
        public abstract IEnumerable<UsersInRole> RepoQueryLowerUsersInRole_UserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerUsersInRole_UserIDs
        /// <summary>
        /// This method retrieves a list of UsersInRole
        /// objects from UserRolesUserIDs table.
        /// </summary>
        public abstract IEnumerable<UsersInRole> RepoQueryAllLowerUsersInRole_UserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerUsersInRole_AdminIDs
        /// <summary>
        /// This method retrieves a list of UsersInRole
        /// objects from UserRolesUserIDs table.
        /// </summary>
        public abstract IEnumerable<UsersInRole> RepoQueryLowerUsersInRole_AdminIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerUsersInRole_AdminIDs
        /// <summary>
        /// This method retrieves a list of UsersInRole
        /// objects from UserRolesUserIDs table.
        /// </summary>
        public abstract IEnumerable<UsersInRole> RepoQueryAllLowerUsersInRole_AdminIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerUsersRoleHistory_UserIDs
        /// <summary>
        /// This method retrieves a list of UsersRoleHistory
        /// objects from UsersRoleHistory table.
        /// </summary>
        public abstract IEnumerable<UsersRoleHistory> RepoQueryLowerUsersRoleHistory_UserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerUsersRoleHistory_UserIDs
        /// <summary>
        /// This method retrieves a list of UsersRoleHistory
        /// objects from UsersRoleHistory table.
        /// </summary>
        public abstract IEnumerable<UsersRoleHistory> RepoQueryAllLowerUsersRoleHistory_UserIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryLowerUsersRoleHistory_OperatorIDs
        /// <summary>
        /// This method retrieves a list of UsersRoleHistory
        /// objects from UsersRoleHistory table.
        /// </summary>
        public abstract IEnumerable<UsersRoleHistory> RepoQueryLowerUsersRoleHistory_OperatorIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryAllLowerUsersRoleHistory_OperatorIDs
        /// <summary>
        /// This method retrieves a list of UsersRoleHistory
        /// objects from UsersRoleHistory table.
        /// </summary>
        public abstract IEnumerable<UsersRoleHistory> RepoQueryAllLowerUsersRoleHistory_OperatorIDs(CallContext cntx, User entity, SortToken queryptr);
        #endregion

        #region RepoQueryPageblock
        /// <summary>
        /// Queries the count of items resulted from filtered queries using repository generator QueryPageBlocks.
        /// </summary>
        /// <remarks>
        /// This method is typically invoked from return object delegate ResultCountFunc after a filtered query
        /// has formed a <see cref="UserPageBlock"/> and some additional request processing must be done.
        /// </remarks>
        /// <param name="cntx">Call context parameter</param>
        /// <param name="queryptr">Expression node pointer represents the order by expression of a query. The query generator finds the right query to use from this expression node.</param>
        public abstract long RepoQueryItemCount(CallContext cntx, SortToken queryptr);

        public abstract IEnumerable<User> RepoQuery(CallContext cntx, SortToken queryptr, Int32? maxcount = null);
        public abstract IEnumerable<User> RepoQueryAll(CallContext cntx, SortToken queryptr, Int32? maxcount = null);

        /// <summary>
        /// This method divides entity data into page blocks
        /// </summary>
        /// <remarks>
        /// This method executes a query against the
        /// User database using an WHERE and ORDER BY clause.
        /// </remarks>
        /// <param name="queryptr">Expression node pointer represents the order by expression of a query. The query generator finds the right query to use from this expression node.</param>
        /// <param name="maxblocks">The maximum blocks 0 or empty, a large number.</param>
        public abstract UserPageBlock RepoGetPageBlocks(CallContext cntx, int pagesize, SortToken queryptr, User prevlast, Int32? maxblocks = null);
        #endregion

        #region RepoGetPageItems

        /// <summary>
        /// This method divides entity data into page blocks
        /// </summary>
        /// <remarks>
        /// This method executes a query against the
        /// User database using an WHERE and ORDER BY clause.
        /// </remarks>
        /// <param name="queryptr">Expression node pointer represents the order by expression of a query. The query generator finds the right query to use from this expression node.</param>
        public abstract IEnumerable<User> RepoGetPageItems(CallContext cntx, int pagesize, SortToken queryptr, User prevlast);
        #endregion

        #region QueryProviders
        public abstract class QueryProviderBase : QueryGenerator
        {
            public override string SetTypeID
            {
                get { return "UserSetDS"; }
            }

            public override string ParentSetTypeID
            {
                get { return "UserSetDS"; }
            }
        }
        public class CurrentTableQueryProvider : QueryGenerator
        {
            public override string SetTypeID
            {
                get { return "UserSetDS"; }
            }

            public override string ParentSetTypeID
            {
                get { return "UserSetDS";}
            }

            public override IExpressionNode CreateParser()
            {
                return null;
            }

            SortToken[] _keys = null;

            public CurrentTableQueryProvider(SortToken[] keys)
            {
                _keys = keys;
            }

            public override QueryGenerator CreateCopy()
            {
                return new CurrentTableQueryProvider(_keys) { p = this.p };
            }

            public override string GetEntityProperty(CallContext cntx, object item, string Name, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                // With a bare name and no token, this provider reports success with an empty
                // property. That lets the expression builder treat "this" as the current row
                // itself.
                suc = true;
                expr = true;
                steps += 1;
                return "";
            }

            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps += 1;
                // The back-track provider adds nothing of its own. It counts one step and hands
                // the property lookup to whichever field comes next in the chain.
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, ref steps, ref term, out expr, out suc);
            }

            public override string GetEntityProperty(CallContext cntx, object item, SortToken Node, Boolean Prefix, ref int steps, ref bool term, out bool expr, out bool suc)
            {
                steps += 1;
                return Node.CurrThenBy.Provider.GetEntityProperty(cntx, item, Node.CurrThenBy, Prefix, ref steps, ref term, out expr, out suc);
            }
        }
        public abstract partial class QueryProvider : QueryProviderBase
        {
            #region Fields
            protected String[] _keys = null;
            protected SortToken[] _skeys = null;
            protected ParameterExpression curr_lambda_para = null;
            protected IExpressionNode LocalFilterExpr = null;
            public IExpressionNode CurrFilterExpr = null;
            public IExpressionNode BuildinFilterExpr = null;
            protected Expression<Func<User, Boolean>> _currFilter = null;
            protected Func<User, bool> _currFilter0 = null;
            public string FilterExprCode = "";
            IEnumerable<User> _source;
            #endregion

            #region Constructors

            public QueryProvider() { }

            #endregion

            #region Properties
            public IEnumerable<User> Source
            {
                set { _source = value; }
                get { return _source; }
            }

            public Boolean IsMainList
            {
                get { return true; }
            }
            #endregion

            #region CreateNewExpr
            public override IExpressionNode CreateParser()
            {
                return new UserFilter();
            }
            #endregion

            #region GenSeqPredicates
            protected virtual IExpressionNode GenSeqPredicates(CallContext cntx, User lastItem, string[] Keys, ParameterExpression d, out Expression<Func<User, Boolean>> pred, out Func<User, bool> pred0, out Boolean suc)
            {
                suc = true;
                pred = null;
                pred0 = null;
                IExpressionNode last_node = null;

                if (lastItem != null)
                {
                    string seqExpr = GetSeqFilterExpression(cntx, lastItem, Keys, out suc);

                    if (!suc)
                        return null;

                    // The cache key combines the last item's ID with its sequence expression, for
                    // example "u1_(...)". Equal keys reuse the compiled predicate, so the
                    // expression text must fully decide the filter.
                    string key = lastItem.ID + "_(" + seqExpr + ")";
                    ArrayList lba = null;

                    // A cached entry is reused only when it was built with this same lambda
                    // parameter. An expression tree built for another ParameterExpression cannot
                    // be joined with this one.
                    lock (SeqFilters)
                    if (!SeqFilters.TryGetValue(key, out lba) || (lba[2] as ParameterExpression) != d)
                    {
                        IExpressionNode l_filter = CreateParser();
                        IExpressionNode last_node2 = ParseBlock(l_filter, seqExpr);

                        if (last_node2 != null && l_filter == last_node2)
                        {
                            ConstantExpression c = Expression.Constant(lastItem);
                            string suc0;
                            // The last item is baked in as a constant, so each predicate belongs
                            // to that one row. This is the reason the item's ID is part of the
                            // cache key.
                            Expression pexpr = last_node2.Output(d, c, false, out suc0);
                            pred = Expression.Lambda<Func<User, bool>>(pexpr, new ParameterExpression[] { d });
                            pred0 = pred.Compile();

                            if (lba == null)
                            {
                                lba = new ArrayList();
                                lba.Add(pred);
                                lba.Add(pred0);
                                lba.Add(d);
                                lba.Add(l_filter);
                                SeqFilters.Clear();
                                SeqFilters.Add(key, lba);
                            }
                            else
                            {
                                // When the entry exists but has a stale parameter, its four slots
                                // are overwritten in place rather than added again. Add would
                                // throw on the key that already exists.
                                lba[0] = pred;
                                lba[1] = pred0;
                                lba[2] = d;
                                lba[3] = l_filter;
                            }
                            last_node = l_filter;
                        }
                        else
                            suc = false;
                    }
                    else
                    {
                        pred = lba[0] as Expression<Func<User, bool>>;
                        pred0 = lba[1] as Func<User, bool>;
                        last_node = lba[3] as IExpressionNode;
                    }

                    // Null together with suc true means there was no previous item, so there is no
                    // paging condition to apply. Null together with suc false means the sequence
                    // expression could not be built or parsed.
                    return last_node;
                }
                else
                    return null;
            }
            #endregion

            #region GenQuery
            public abstract IEnumerable<User> GenQuery(CallContext cntx, User lastItem, out Boolean suc);
            #endregion
        }
        #endregion

        #endregion
    }
    #endregion
}
