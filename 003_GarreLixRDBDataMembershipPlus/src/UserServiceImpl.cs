/*
 * Serves User records and the many record sets whose foreign-key columns point at a user.
 * Repository calls are wrapped in Run, and most reads in Cached or CachedCount, keyed by method
 * name and the shaping arguments. Each Materialize method builds an unqueried set description
 * whose SetFilter compares one column with the user's quoted string ID. Its MaterializeAll partner
 * loads those child records at once through a RepoQueryAllLower call, cached per user. Where two
 * columns reference User, as UserID and CreatedUserID do on EventCalendar, each column gets its
 * own pair, and distinct method-name strings keep their cache entries apart.
 */
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for User records over UserRepoBase: reads are cached for UserCacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class UserServiceImpl : EntityServiceImplBase<UserRepoBase, User>
	{
		/// <summary>
		/// Gives the base class a UserRepoBase from the shared MembershipPlusRepoBase; the Run
		/// lambdas below receive that type.
		/// </summary>
		internal override UserRepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateUserRepo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public UserSet GetSetInfo (CallContext cntx, string filter)
		{
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				UserSet ss = new UserSet ();
				List<SortToken> options = UserRepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				// The callback casts each token's Provider to UserRepoBase.QueryProvider before
				// InitQuery. ParseSetFilter alone decides whether a default sort token, and hence
				// a count, exists.
				SortToken defaultTkn = ParseSetFilter (options, new UserFilter (), filter, (t, f) => (t.Provider as UserRepoBase.QueryProvider).InitQuery (f));
				if (defaultTkn != null) {
					if (filter != null)
						ss.SetFilter = filter;
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, UserSet set, User[] entities)
		{
			// A queued User is matched to an earlier queued one with IsEntityTheSame and folded in
			// with User.MergeChanges. The flush callback uses the context it is handed, c, rather
			// than cntx, together with a new UserSet.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), User.MergeChanges, (c, es) => AddOrUpdateEntities (c, new UserSet (), es));
		}

		public ChangeOpResults<UserUpdateResult> AddOrUpdateEntities (CallContext cntx, UserSet set, User[] entities)
		{
			// Each entity is written by RepoAddOrUpdate using the cntx captured by the lambda. The
			// predicate marks results whose ConflictItem is non-null.
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, UserSet set, User[] entities)
		{
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public UserPageBlock NextPageBlock (CallContext cntx, UserSet set, QueryExpresion qexpr, User prevlast)
		{
			// Blocks continue after prevlast. The key folds in set.CacheKey, the expression key
			// (null through ?. when qexpr is null) and prevlast's key or the literal "null".
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<User> GetPageItems (CallContext cntx, UserSet set, QueryExpresion qexpr, User prevlast)
		{
			// Returns one page of PageSize_ items after prevlast. It uses the same key shape as
			// NextPageBlock, but its own method name keeps the entries separate.
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, UserSet set, QueryExpresion qexpr)
		{
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<User> QueryDatabase (CallContext cntx, UserSet set, QueryExpresion qexpr)
		{
			// Unlimited except by the expression and set; QueryDatabaseLimited below adds a record
			// cap, and the cap becomes part of its key.
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<User> QueryDatabaseLimited (CallContext cntx, UserSet set, QueryExpresion qexpr, int maxRecords)
		{
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public AnnouncementSet MaterializeAnnouncements (CallContext cntx, User entity)
		{
			// Announcements link to a user through CreatedUserID, and the quotes are embedded
			// because User IDs are strings. An ID of abc gives CreatedUserID == "abc". The display
			// name is the plural entity name, a space, and the localized Table resource.
			return new AnnouncementSet () { NameSpace = "dbo", Name = "Announcements " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "Announcement", SetFilter = "CreatedUserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<Announcement> MaterializeAllAnnouncements (CallContext cntx, User entity)
		{
			// Loads every matching Announcement in one call. The key is only entity.CacheKey, so
			// the method-name string is what separates this entry from the other MaterializeAll
			// lists for the same user.
			return Cached (cntx, "MaterializeAllAnnouncements", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerAnnouncements (cntx, entity, null)));
		}

		public CommunicationSet MaterializeCommunications (CallContext cntx, User entity)
		{
			// Communications match on UserID. As with every set built here, no query runs in this
			// method and nothing is cached.
			return new CommunicationSet () { NameSpace = "dbo", Name = "Communications " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "Communication", SetFilter = "UserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<Communication> MaterializeAllCommunications (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllCommunications", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerCommunications (cntx, entity, null)));
		}

		public EventCalendarSet MaterializeEventCalendar_UserIDs (CallContext cntx, User entity)
		{
			// EventCalendar is reached by two columns: this set filters on UserID, and
			// MaterializeEventCalendar_CreatedUserIDs filters the same table on CreatedUserID.
			return new EventCalendarSet () { NameSpace = "dbo", Name = "EventCalendars " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "EventCalendar", SetFilter = "UserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<EventCalendar> MaterializeAllEventCalendar_UserIDs (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllEventCalendar_UserIDs", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerEventCalendar_UserIDs (cntx, entity, null)));
		}

		public EventCalendarSet MaterializeEventCalendar_CreatedUserIDs (CallContext cntx, User entity)
		{
			return new EventCalendarSet () { NameSpace = "dbo", Name = "EventCalendars " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "EventCalendar", SetFilter = "CreatedUserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<EventCalendar> MaterializeAllEventCalendar_CreatedUserIDs (CallContext cntx, User entity)
		{
			// Uses a different cache name from MaterializeAllEventCalendar_UserIDs, so the two
			// calendar lists for one user never share an entry even though both keys are
			// entity.CacheKey.
			return Cached (cntx, "MaterializeAllEventCalendar_CreatedUserIDs", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerEventCalendar_CreatedUserIDs (cntx, entity, null)));
		}

		public MemberNotificationSet MaterializeMemberNotifications (CallContext cntx, User entity)
		{
			// MemberNotifications match on UserID, and NameSpace is "dbo" in every set this class
			// builds.
			return new MemberNotificationSet () { NameSpace = "dbo", Name = "MemberNotifications " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "MemberNotification", SetFilter = "UserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<MemberNotification> MaterializeAllMemberNotifications (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllMemberNotifications", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerMemberNotifications (cntx, entity, null)));
		}

		public NotificationTaskScheduleSet MaterializeNotificationTaskSchedules (CallContext cntx, User entity)
		{
			// NotificationTaskSchedules refer to the user through AssignerID, not UserID.
			return new NotificationTaskScheduleSet () { NameSpace = "dbo", Name = "NotificationTaskSchedules " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "NotificationTaskSchedule", SetFilter = "AssignerID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<NotificationTaskSchedule> MaterializeAllNotificationTaskSchedules (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllNotificationTaskSchedules", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerNotificationTaskSchedules (cntx, entity, null)));
		}

		public ShortMessageAudienceSet MaterializeShortMessageAudiences (CallContext cntx, User entity)
		{
			return new ShortMessageAudienceSet () { NameSpace = "dbo", Name = "ShortMessageAudiences " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "ShortMessageAudience", SetFilter = "UserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<ShortMessageAudience> MaterializeAllShortMessageAudiences (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllShortMessageAudiences", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerShortMessageAudiences (cntx, entity, null)));
		}

		public ShortMessageSet MaterializeShortMessage_FromIDs (CallContext cntx, User entity)
		{
			// ShortMessage has two columns that hold a user ID: this set uses FromID and
			// MaterializeShortMessage_ToIDs uses ToID.
			return new ShortMessageSet () { NameSpace = "dbo", Name = "ShortMessages " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "ShortMessage", SetFilter = "FromID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<ShortMessage> MaterializeAllShortMessage_FromIDs (CallContext cntx, User entity)
		{
			// The null third argument is passed unchanged to the repository, as in every
			// MaterializeAll method here.
			return Cached (cntx, "MaterializeAllShortMessage_FromIDs", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerShortMessage_FromIDs (cntx, entity, null)));
		}

		public ShortMessageSet MaterializeShortMessage_ToIDs (CallContext cntx, User entity)
		{
			return new ShortMessageSet () { NameSpace = "dbo", Name = "ShortMessages " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "ShortMessage", SetFilter = "ToID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<ShortMessage> MaterializeAllShortMessage_ToIDs (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllShortMessage_ToIDs", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerShortMessage_ToIDs (cntx, entity, null)));
		}

		public UserAppMemberSet MaterializeUserAppMembers (CallContext cntx, User entity)
		{
			// UserAppMembers match on UserID, giving a filter such as UserID == "abc" for ID abc.
			return new UserAppMemberSet () { NameSpace = "dbo", Name = "UserAppMembers " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UserAppMember", SetFilter = "UserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UserAppMember> MaterializeAllUserAppMembers (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllUserAppMembers", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUserAppMembers (cntx, entity, null)));
		}

		public UserAssociationSet MaterializeUserAssociation_FromUserIDs (CallContext cntx, User entity)
		{
			// UserAssociation is filtered on FromUserID here and on ToUserID in the _ToUserIDs
			// pair, so each column yields its own set.
			return new UserAssociationSet () { NameSpace = "dbo", Name = "UserAssociations " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UserAssociation", SetFilter = "FromUserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UserAssociation> MaterializeAllUserAssociation_FromUserIDs (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllUserAssociation_FromUserIDs", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUserAssociation_FromUserIDs (cntx, entity, null)));
		}

		public UserAssociationSet MaterializeUserAssociation_ToUserIDs (CallContext cntx, User entity)
		{
			return new UserAssociationSet () { NameSpace = "dbo", Name = "UserAssociations " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UserAssociation", SetFilter = "ToUserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UserAssociation> MaterializeAllUserAssociation_ToUserIDs (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllUserAssociation_ToUserIDs", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUserAssociation_ToUserIDs (cntx, entity, null)));
		}

		public UserAssocInvitationSet MaterializeUserAssocInvitation_FromUserIDs (CallContext cntx, User entity)
		{
			// UserAssocInvitation follows the same two-column pattern as UserAssociation:
			// FromUserID here, ToUserID in the next pair.
			return new UserAssocInvitationSet () { NameSpace = "dbo", Name = "UserAssocInvitations " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UserAssocInvitation", SetFilter = "FromUserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UserAssocInvitation> MaterializeAllUserAssocInvitation_FromUserIDs (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllUserAssocInvitation_FromUserIDs", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUserAssocInvitation_FromUserIDs (cntx, entity, null)));
		}

		public UserAssocInvitationSet MaterializeUserAssocInvitation_ToUserIDs (CallContext cntx, User entity)
		{
			return new UserAssocInvitationSet () { NameSpace = "dbo", Name = "UserAssocInvitations " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UserAssocInvitation", SetFilter = "ToUserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UserAssocInvitation> MaterializeAllUserAssocInvitation_ToUserIDs (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllUserAssocInvitation_ToUserIDs", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUserAssocInvitation_ToUserIDs (cntx, entity, null)));
		}

		public UserDetailSet MaterializeUserDetails (CallContext cntx, User entity)
		{
			// UserDetails, UserGroupMembers and UserProfiles below all match on UserID and differ
			// only in set type and entity name.
			return new UserDetailSet () { NameSpace = "dbo", Name = "UserDetails " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UserDetail", SetFilter = "UserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UserDetail> MaterializeAllUserDetails (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllUserDetails", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUserDetails (cntx, entity, null)));
		}

		public UserGroupMemberSet MaterializeUserGroupMembers (CallContext cntx, User entity)
		{
			return new UserGroupMemberSet () { NameSpace = "dbo", Name = "UserGroupMembers " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UserGroupMember", SetFilter = "UserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UserGroupMember> MaterializeAllUserGroupMembers (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllUserGroupMembers", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUserGroupMembers (cntx, entity, null)));
		}

		public UserProfileSet MaterializeUserProfiles (CallContext cntx, User entity)
		{
			return new UserProfileSet () { NameSpace = "dbo", Name = "UserProfiles " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UserProfile", SetFilter = "UserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UserProfile> MaterializeAllUserProfiles (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllUserProfiles", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUserProfiles (cntx, entity, null)));
		}

		public UsersInRoleSet MaterializeUsersInRole_UserIDs (CallContext cntx, User entity)
		{
			// UsersInRole rows hold a user ID in two columns: UserID here, and AdminID in
			// MaterializeUsersInRole_AdminIDs.
			return new UsersInRoleSet () { NameSpace = "dbo", Name = "UsersInRoles " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UsersInRole", SetFilter = "UserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UsersInRole> MaterializeAllUsersInRole_UserIDs (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllUsersInRole_UserIDs", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUsersInRole_UserIDs (cntx, entity, null)));
		}

		public UsersInRoleSet MaterializeUsersInRole_AdminIDs (CallContext cntx, User entity)
		{
			return new UsersInRoleSet () { NameSpace = "dbo", Name = "UsersInRoles " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UsersInRole", SetFilter = "AdminID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UsersInRole> MaterializeAllUsersInRole_AdminIDs (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllUsersInRole_AdminIDs", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUsersInRole_AdminIDs (cntx, entity, null)));
		}

		public UsersRoleHistorySet MaterializeUsersRoleHistory_UserIDs (CallContext cntx, User entity)
		{
			// The display name appends "s" to the entity name, giving UsersRoleHistorys, before
			// the localized Table text.
			return new UsersRoleHistorySet () { NameSpace = "dbo", Name = "UsersRoleHistorys " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UsersRoleHistory", SetFilter = "UserID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UsersRoleHistory> MaterializeAllUsersRoleHistory_UserIDs (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllUsersRoleHistory_UserIDs", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUsersRoleHistory_UserIDs (cntx, entity, null)));
		}

		public UsersRoleHistorySet MaterializeUsersRoleHistory_OperatorIDs (CallContext cntx, User entity)
		{
			// The second UsersRoleHistory column holding a user ID is OperatorID.
			return new UsersRoleHistorySet () { NameSpace = "dbo", Name = "UsersRoleHistorys " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UsersRoleHistory", SetFilter = "OperatorID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UsersRoleHistory> MaterializeAllUsersRoleHistory_OperatorIDs (CallContext cntx, User entity)
		{
			return Cached (cntx, "MaterializeAllUsersRoleHistory_OperatorIDs", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUsersRoleHistory_OperatorIDs (cntx, entity, null)));
		}

		public User LoadEntityByKey (CallContext cntx, string _ID)
		{
			// Primary-key lookup by the string ID, cached per ID.
			return Cached (cntx, "LoadEntityByKey", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _ID)));
		}

		public User LoadEntityGraphRecurs (CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// Appending GraphKey keeps loads with different excluded or drill-down sets in
			// separate cache entries.
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_ID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _ID, excludedSets, futherDrillSets)));
		}

		public List<User> LoadEntityByNature (CallContext cntx, string _Username)
		{
			// Looks up by _Username rather than by ID and returns a list, cached per username.
			return Cached (cntx, "LoadEntityByNature", Key (_Username), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _Username)));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			// Sorter and filter suggestions are not cached; they are computed by static
			// UserRepoBase methods inside WithLang.
			return WithLang (cntx, () => UserRepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			return WithLang (cntx, () => UserRepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
