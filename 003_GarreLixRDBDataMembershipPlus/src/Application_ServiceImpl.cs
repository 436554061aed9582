/*
 * Serves Application_ records by handing lambdas to the shared helpers in EntityServiceImplBase.
 * Most reads go through Cached or CachedCount, which hash the operation name, the caller's cache
 * key and the method's key parts into one cache entry. Run wraps each store call: it creates a
 * fresh Application_RepoBase through CreateRepo, opens and closes the connection around the
 * lambda, and sends failures to HandleException. Writes go through AddOrUpdate, Delete or the
 * per-caller Enqueue queue. For each child table keyed by ApplicationID there is a pair of
 * methods: one builds a set descriptor without any store call, and the other loads every child row
 * through the repository.
 */
using System.Collections.Generic;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Service for Application_ records over Application_RepoBase: reads are cached for Application_CacheTime seconds unless
	/// cntx.DirectDataAccess is set, updates can be queued per caller (EntityServiceImplBase).
	/// Subclasses decide in HandleException how errors reach the caller.
	/// </summary>
	public abstract class Application_ServiceImpl : EntityServiceImplBase<Application_RepoBase, Application_>
	{
		/// <summary>
		/// Run calls this on every store call, so each operation gets a new repository built on the
		/// store that Run has just set up.
		/// </summary>
		internal override Application_RepoBase CreateRepo (MembershipPlusRepoBase db)
		{
			return db.CreateApplication_Repo ();
		}

		/// <summary>
		/// The sort tokens and, when a default sorter exists, the entity count under the filter.
		/// </summary>
		public Application_Set GetSetInfo (CallContext cntx, string filter)
		{
			// The whole set info is cached under the filter text. Key(null) and Key("") both give
			// "_", so a null filter and an empty filter map to the same entry.
			return Cached (cntx, "GetSetInfo", Key (filter), () => Run (cntx, repo => {
				Application_Set ss = new Application_Set ();
				List<SortToken> options = Application_RepoBase.GetSortOptions ();
				ss.Sorters = SetSorters (options);
				// Takes options[0] as the default sorter. A non-null filter must parse into
				// exactly the fresh Application_Filter node, or an exception is thrown, which Run
				// passes to HandleException. After a successful parse, InitQuery feeds that node
				// to the provider.
				SortToken defaultTkn = ParseSetFilter (options, new Application_Filter (), filter, (t, f) => (t.Provider as Application_RepoBase.QueryProvider).InitQuery (f));
				// With no sort options there is no default sorter, and the set comes back with its
				// sorters only: no SetFilter and no count.
				if (defaultTkn != null) {
					if (filter != null)
						ss.SetFilter = filter;
					// Counts under the default sorter token, after InitQuery has given it the
					// parsed filter when a filter was passed.
					ss.EntityCount = repo.RepoQueryItemCount (cntx, defaultTkn);
				}
				return ss;
			}));
		}

		public void EnqueueNewOrUpdateEntities (CallContext cntx, Application_Set set, Application_[] entities)
		{
			// Queues the batch under cntx.CallerID. A queued entity that IsEntityTheSame matches
			// gets Application_.MergeChanges applied and is replaced by the new one. The
			// background writer later passes each batch to AddOrUpdateEntities with a new empty
			// set.
			Enqueue (cntx, entities, (a, b) => a.IsEntityTheSame (b), Application_.MergeChanges, (c, es) => AddOrUpdateEntities (c, new Application_Set (), es));
		}

		public ChangeOpResults<Application_UpdateResult> AddOrUpdateEntities (CallContext cntx, Application_Set set, Application_[] entities)
		{
			// A result counts as a conflict when ConflictItem is set. The loop runs in a
			// transaction only when cntx.UpdateTransaction is true. The DisableAddOrUpdateOp check
			// throws before Run starts, so that exception never passes through HandleException.
			return AddOrUpdate (cntx, entities, (repo, e) => repo.RepoAddOrUpdate (cntx, e), r => r.ConflictItem != null);
		}

		public OperationResults DeleteEntities (CallContext cntx, Application_Set set, Application_[] entities)
		{
			// All removals share one transaction, so a failing RepoRemove rolls back the removals
			// made before it. The method returns cntx.OpResults.
			return Delete (cntx, entities, (repo, e) => repo.RepoRemove (cntx, e));
		}

		public Application_PageBlock NextPageBlock (CallContext cntx, Application_Set set, QueryExpresion qexpr, Application_ prevlast)
		{
			// The key joins the set's CacheKey, the query's CacheKey (empty when qexpr is null)
			// and the previous page's last item ("null" for the first page). Each page position is
			// therefore cached separately.
			return Cached (cntx, "NextPageBlock", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageBlocks (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast, set.PageBlockSize)));
		}

		public IEnumerable<Application_> GetPageItems (CallContext cntx, Application_Set set, QueryExpresion qexpr, Application_ prevlast)
		{
			// Uses the same key parts as NextPageBlock, but the operation name differs, so blocks
			// and item lists never share an entry.
			return Cached (cntx, "GetPageItems", Key (set.CacheKey, qexpr?.CacheKey, prevlast == null ? "null" : prevlast.CacheKey),
				() => Run (cntx, repo => repo.RepoGetPageItems (cntx, set.PageSize_, repo.GetRepoQuery (qexpr, set), prevlast)));
		}

		public long QueryEntityCount (CallContext cntx, Application_Set set, QueryExpresion qexpr)
		{
			// Run yields -1 when a failure is not rethrown by HandleException. CachedCount turns
			// only a null cache result into 0.
			return CachedCount (cntx, "QueryEntityCount", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryItemCount (cntx, repo.GetRepoQuery (qexpr, set)), -1L));
		}

		public IEnumerable<Application_> QueryDatabase (CallContext cntx, Application_Set set, QueryExpresion qexpr)
		{
			return Cached (cntx, "QueryDatabase", Key (set.CacheKey, qexpr?.CacheKey),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set))));
		}

		public IEnumerable<Application_> QueryDatabaseLimited (CallContext cntx, Application_Set set, QueryExpresion qexpr, int maxRecords)
		{
			// The limit is part of the key as "max:" plus the number, so limits of 50 and 100 are
			// cached apart from each other.
			return Cached (cntx, "QueryDatabaseLimited", Key (set.CacheKey, qexpr?.CacheKey, "max:" + maxRecords),
				() => Run (cntx, repo => repo.RepoQueryAll (cntx, repo.GetRepoQuery (qexpr, set), maxRecords)));
		}

		public AnnouncementSet MaterializeAnnouncements (CallContext cntx, Application_ entity)
		{
			// Builds only a descriptor, with no store call and no cache. For an entity with ID
			// abc, SetFilter becomes ApplicationID == "abc", and Name appends the Table resource
			// string. Each later Materialize method follows the same pattern for its own child
			// table.
			return new AnnouncementSet () { NameSpace = "dbo", Name = "Announcements " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "Announcement", SetFilter = "ApplicationID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<Announcement> MaterializeAllAnnouncements (CallContext cntx, Application_ entity)
		{
			// Loads all Announcement rows of this application through the repository and caches
			// them by the parent's CacheKey. Each later MaterializeAll method does the same for
			// its own child table.
			return Cached (cntx, "MaterializeAllAnnouncements", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerAnnouncements (cntx, entity, null)));
		}

		public CommunicationSet MaterializeCommunications (CallContext cntx, Application_ entity)
		{
			return new CommunicationSet () { NameSpace = "dbo", Name = "Communications " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "Communication", SetFilter = "ApplicationID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<Communication> MaterializeAllCommunications (CallContext cntx, Application_ entity)
		{
			return Cached (cntx, "MaterializeAllCommunications", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerCommunications (cntx, entity, null)));
		}

		public EventCalendarSet MaterializeEventCalendars (CallContext cntx, Application_ entity)
		{
			return new EventCalendarSet () { NameSpace = "dbo", Name = "EventCalendars " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "EventCalendar", SetFilter = "ApplicationID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<EventCalendar> MaterializeAllEventCalendars (CallContext cntx, Application_ entity)
		{
			return Cached (cntx, "MaterializeAllEventCalendars", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerEventCalendars (cntx, entity, null)));
		}

		public MemberNotificationSet MaterializeMemberNotifications (CallContext cntx, Application_ entity)
		{
			return new MemberNotificationSet () { NameSpace = "dbo", Name = "MemberNotifications " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "MemberNotification", SetFilter = "ApplicationID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<MemberNotification> MaterializeAllMemberNotifications (CallContext cntx, Application_ entity)
		{
			return Cached (cntx, "MaterializeAllMemberNotifications", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerMemberNotifications (cntx, entity, null)));
		}

		public RoleSet MaterializeRoles (CallContext cntx, Application_ entity)
		{
			return new RoleSet () { NameSpace = "dbo", Name = "Roles " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "Role", SetFilter = "ApplicationID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<Role> MaterializeAllRoles (CallContext cntx, Application_ entity)
		{
			return Cached (cntx, "MaterializeAllRoles", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerRoles (cntx, entity, null)));
		}

		public ShortMessageSet MaterializeShortMessages (CallContext cntx, Application_ entity)
		{
			return new ShortMessageSet () { NameSpace = "dbo", Name = "ShortMessages " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "ShortMessage", SetFilter = "ApplicationID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<ShortMessage> MaterializeAllShortMessages (CallContext cntx, Application_ entity)
		{
			return Cached (cntx, "MaterializeAllShortMessages", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerShortMessages (cntx, entity, null)));
		}

		public SignalRHostStateSet MaterializeSignalRHostStates (CallContext cntx, Application_ entity)
		{
			return new SignalRHostStateSet () { NameSpace = "dbo", Name = "SignalRHostStates " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "SignalRHostState", SetFilter = "ApplicationID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<SignalRHostState> MaterializeAllSignalRHostStates (CallContext cntx, Application_ entity)
		{
			return Cached (cntx, "MaterializeAllSignalRHostStates", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerSignalRHostStates (cntx, entity, null)));
		}

		public SignalRMessageSet MaterializeSignalRMessages (CallContext cntx, Application_ entity)
		{
			return new SignalRMessageSet () { NameSpace = "dbo", Name = "SignalRMessages " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "SignalRMessage", SetFilter = "ApplicationID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<SignalRMessage> MaterializeAllSignalRMessages (CallContext cntx, Application_ entity)
		{
			return Cached (cntx, "MaterializeAllSignalRMessages", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerSignalRMessages (cntx, entity, null)));
		}

		public UserAppMemberSet MaterializeUserAppMembers (CallContext cntx, Application_ entity)
		{
			return new UserAppMemberSet () { NameSpace = "dbo", Name = "UserAppMembers " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UserAppMember", SetFilter = "ApplicationID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UserAppMember> MaterializeAllUserAppMembers (CallContext cntx, Application_ entity)
		{
			return Cached (cntx, "MaterializeAllUserAppMembers", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUserAppMembers (cntx, entity, null)));
		}

		public UserDetailSet MaterializeUserDetails (CallContext cntx, Application_ entity)
		{
			return new UserDetailSet () { NameSpace = "dbo", Name = "UserDetails " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UserDetail", SetFilter = "ApplicationID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UserDetail> MaterializeAllUserDetails (CallContext cntx, Application_ entity)
		{
			return Cached (cntx, "MaterializeAllUserDetails", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUserDetails (cntx, entity, null)));
		}

		public UserGroupSet MaterializeUserGroups (CallContext cntx, Application_ entity)
		{
			return new UserGroupSet () { NameSpace = "dbo", Name = "UserGroups " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UserGroup", SetFilter = "ApplicationID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UserGroup> MaterializeAllUserGroups (CallContext cntx, Application_ entity)
		{
			return Cached (cntx, "MaterializeAllUserGroups", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUserGroups (cntx, entity, null)));
		}

		public UserProfileSet MaterializeUserProfiles (CallContext cntx, Application_ entity)
		{
			return new UserProfileSet () { NameSpace = "dbo", Name = "UserProfiles " + Data.MembershipPlus.Resources.StringResources.Table, EntityName = "UserProfile", SetFilter = "ApplicationID == \"" + entity.ID + "\"" };
		}

		public IEnumerable<UserProfile> MaterializeAllUserProfiles (CallContext cntx, Application_ entity)
		{
			return Cached (cntx, "MaterializeAllUserProfiles", Key (entity.CacheKey), () => Run (cntx, repo => repo.RepoQueryAllLowerUserProfiles (cntx, entity, null)));
		}

		public Application_ LoadEntityByKey (CallContext cntx, string _ID)
		{
			// Cached keeps nothing when the repository returns null, so a lookup that finds
			// nothing queries the store again on every call.
			return Cached (cntx, "LoadEntityByKey", Key (_ID), () => Run (cntx, repo => repo.RepoLookupByKey (cntx, _ID)));
		}

		public Application_ LoadEntityGraphRecurs (CallContext cntx, string _ID, EntitySetType[] excludedSets, EntitySetRelation[] futherDrillSets)
		{
			// The graph suffix separates calls with different set lists. For example, null
			// exclusions and a null drill list give "_<ID>::ALL::futher::NONE".
			return Cached (cntx, "LoadEntityGraphRecurs", Key (_ID) + GraphKey (excludedSets, futherDrillSets),
				() => Run (cntx, repo => repo.RepoLoadEntityGraphRecurs (cntx, _ID, excludedSets, futherDrillSets)));
		}

		public List<Application_> LoadEntityByNature (CallContext cntx, string _Name)
		{
			// Looks up by _Name and returns a list, so several records can come back.
			return Cached (cntx, "LoadEntityByNature", Key (_Name), () => Run (cntx, repo => repo.RepoLookupByNature (cntx, _Name)));
		}

		public TokenOptions GetNextSorterOps (CallContext cntx, List<QToken> sorters)
		{
			// Makes no store call and uses no cache. WithLang sets LexicContext.CurrentAcceptLang
			// from the caller, then queries the static sorter options of the repository base.
			return WithLang (cntx, () => Application_RepoBase.NextSorters (sorters));
		}

		public TokenOptions GetNextFilterOps (CallContext cntx, QueryExpresion qexpr, string tkstr)
		{
			// Like GetNextSorterOps, but asks for the next filter tokens allowed after tkstr
			// within the given query expression.
			return WithLang (cntx, () => Application_RepoBase.NextFilters (qexpr, tkstr));
		}
	}
}
