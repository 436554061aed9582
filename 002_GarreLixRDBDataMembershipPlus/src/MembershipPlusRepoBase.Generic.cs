/*
 * Abstract base for a membership data store. Subclasses supply connection and transaction handling
 * and one repository factory per entity set, while this class owns a process-wide
 * change-notification hub and a few helpers. OnEntityUpdated takes a copy of the static subscriber
 * table under a lock. It then serializes the changed entity to JSON for each subscriber whose set
 * filter matches, drops subscribers whose delivery threw, and finally raises the local
 * EntityUpdated event. RepoSubscribeToUpdates and RepoUnsubscribeToUpdates edit that same table
 * under the same lock. GetVisualSorterPath turns a chain of sort tokens into display tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Globalization;


using GarreLix;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public abstract class MembershipPlusRepoBase
	{
        #region  Repo Connection
		public abstract MembershipPlusRepoBase CreateNewRepo();
		public abstract void InitOperationContext(CallContext cntx);
		public abstract void OpenRepoConnection(CallContext cntx, string connStr = null);
		public abstract DBInformation GetRepoInformation(CallContext cntx);
		public abstract void RepoCreateDatabase(CallContext cntx);
		public abstract void BeginRepoTransaction(CallContext cntx);
		public abstract void CommitRepoAction(CallContext cntx);
		public abstract void RollbackRepoAction(CallContext cntx);
		public abstract void CloseRepoConnection(CallContext cntx);
		public abstract IRepoSpecs GetRepoSpecs();
		private string _defaultConnectString;
		public string DefaultConnectString
		{
			get { return _defaultConnectString; }
            set { _defaultConnectString = value; }
		}
		/// <summary>
		/// The base returns false, so only a subclass that overrides this reports persistable
		/// users.
		/// </summary>
		public virtual bool IsRepoUserPersistable
		{
            get { return false; }
	    }
		#endregion

		#region  Entity Repositories
		/// <summary>
		/// This list of entity sets matches the cases in GetEntityData one for one. A set type with
		/// no case there serializes to null, so subscribers never receive its changes.
		/// </summary>
		public abstract AnnouncementRepoBase CreateAnnouncementRepo();
		public abstract Application_RepoBase CreateApplication_Repo();
		public abstract CommunicationRepoBase CreateCommunicationRepo();
		public abstract CommunicationTypeRepoBase CreateCommunicationTypeRepo();
		public abstract EventCalendarRepoBase CreateEventCalendarRepo();
		public abstract EventCalendarShareCircleRepoBase CreateEventCalendarShareCircleRepo();
		public abstract EventTypeRepoBase CreateEventTypeRepo();
		public abstract MemberCallbackRepoBase CreateMemberCallbackRepo();
		public abstract MemberNotificationRepoBase CreateMemberNotificationRepo();
		public abstract MemberNotificationTypeRepoBase CreateMemberNotificationTypeRepo();
		public abstract NotificationTaskScheduleRepoBase CreateNotificationTaskScheduleRepo();
		public abstract RoleRepoBase CreateRoleRepo();
		public abstract ShortMessageAttachmentRepoBase CreateShortMessageAttachmentRepo();
		public abstract ShortMessageAudienceRepoBase CreateShortMessageAudienceRepo();
		public abstract ShortMessageRepoBase CreateShortMessageRepo();
		public abstract ShortMessageTypeRepoBase CreateShortMessageTypeRepo();
		public abstract SignalRHostStateRepoBase CreateSignalRHostStateRepo();
		public abstract SignalRMessageRepoBase CreateSignalRMessageRepo();
		public abstract UserAppMemberRepoBase CreateUserAppMemberRepo();
		public abstract UserAssociationRepoBase CreateUserAssociationRepo();
		public abstract UserAssociationTypeRepoBase CreateUserAssociationTypeRepo();
		public abstract UserAssocInvitationRepoBase CreateUserAssocInvitationRepo();
		public abstract UserDetailRepoBase CreateUserDetailRepo();
		public abstract UserGroupAdminRoleRepoBase CreateUserGroupAdminRoleRepo();
		public abstract UserGroupMemberRepoBase CreateUserGroupMemberRepo();
		public abstract UserGroupRepoBase CreateUserGroupRepo();
		public abstract UserGroupTypeRepoBase CreateUserGroupTypeRepo();
		public abstract UserProfileRepoBase CreateUserProfileRepo();
		public abstract UserProfileTypeRepoBase CreateUserProfileTypeRepo();
		public abstract UserRepoBase CreateUserRepo();
		public abstract UsersInRoleRepoBase CreateUsersInRoleRepo();
		public abstract UsersRoleHistoryRepoBase CreateUsersRoleHistoryRepo();
		#endregion

		#region Entity Event Monitoring
        /// <summary>
        /// Raised by OnEntityUpdated after the remote push, synchronously on the caller's thread.
        /// Unlike the subscriber table it is per instance, and an exception from a handler reaches
        /// the caller of OnEntityUpdated, because nothing catches it.
        /// </summary>
        public event Action<EntitySetType, int, IDbEntity> EntityUpdated;
		/// <summary>
		/// One remote subscription: the callback plus an optional filter, where a null types array
		/// accepts every entity set.
		/// </summary>
		internal class ClientCallback {
           public IServiceNotificationCallback callback;
           public EntitySetType[] types;
        }
		/// <summary>
		/// One change bundled with the caller's private copy of the subscriber pairs, which the
		/// push loop shrinks as it goes.
		/// </summary>
		internal class NotificationCallbacks {
			public List<KeyValuePair<string, ClientCallback>> callbacks;
			public EntitySetType SetType;
			/// <summary>
			/// Bit flags that are tested against CallerActionOption values, so one status can carry
			/// more than one action.
			/// </summary>
			public int Status;
			public IDbEntity Entity;
        }
        /// <summary>
        /// Both fields are static, so every repo instance of every subclass in the process shares
        /// one subscriber table, keyed by client id, and every read or write of it happens under
        /// syncRoot.
        /// </summary>
        static object syncRoot = new object();
        static Dictionary<string, ClientCallback> _clientNotifiers = new Dictionary<string, ClientCallback>();
		public void OnEntityUpdated(EntitySetType SetType, int Status, IDbEntity Entity)
		{
			List<KeyValuePair<string, ClientCallback>> callbacks;
			// Only the snapshot is taken under the static lock. Delivery runs synchronously after
			// it is released, so a slow client callback does not block other notifications,
			// subscribe or unsubscribe calls in the process.
			lock (syncRoot) {
				callbacks = null;
				// ToList copies the pairs, so the push loop can remove entries without touching
				// the dictionary, and the dictionary can change while delivery runs.
				callbacks = _clientNotifiers.Select(d => d).ToList();
			}
			// With no subscribers nothing is serialized, and only the local event below is raised.
			if (callbacks.Count > 0) {
			   NotificationCallbacks notification = new NotificationCallbacks();
			   notification.callbacks = callbacks;
			   notification.SetType = SetType;
			   notification.Status = Status;
			   notification.Entity = Entity;
			   pushChangeNotifications(notification);
			}
	            // Local handlers are raised even when no remote client is subscribed, and they
	            // also run outside the lock.
	            if (EntityUpdated != null) 
				EntityUpdated(SetType, Status, Entity);
		}
		/// <summary>
		/// Compacts n.callbacks in place. Each entry that finishes without an exception is removed,
		/// and RemoveAt(i--) steps the index back so the element shifted into slot i is not
		/// skipped. An exception jumps past the removal, so after the loop only failing entries
		/// remain. With three entries where the second throws, the list ends as just that second
		/// entry.
		/// </summary>
		private void pushChangeNotifications(object state)
		{
			NotificationCallbacks n = state as NotificationCallbacks;
			if (n == null) return;
			for (int i = 0; i < n.callbacks.Count; i++)
			{
				try {
                   // A filtered-out subscriber still counts as handled and is removed from the
                   // list, so it is never pruned from the table.
                   if (n.callbacks[i].Value.types == null || 
						 n.callbacks[i].Value.types.Contains(n.SetType)) { 
					   string str = null;
					   // All three flags lead to the same serialization, so any status carrying
					   // Create, Update or MarkForDelete gets a payload. A status with none of
					   // them leaves str null: nothing is sent, but the entry is still treated as
					   // handled. The entity is serialized again for every matching subscriber.
					   if ((n.Status & (int)CallerActionOption.Create) != 0) {
						   str = GetEntityData(n.SetType, n.Entity);
					   } else if ((n.Status & (int)CallerActionOption.Update) != 0) {
						   str = GetEntityData(n.SetType, n.Entity);
					   } else if ((n.Status & (int)CallerActionOption.MarkForDelete) != 0) {
						   str = GetEntityData(n.SetType, n.Entity);
					   }
					   if (str != null)
                          n.callbacks[i].Value.callback.EntityChanged(n.SetType, n.Status, str);
				   }
                   n.callbacks.RemoveAt(i--);
				} catch {}
			}
			// Subscribers whose callback threw are removed from the shared table, so one failure
			// ends that client's subscription. It must subscribe again to receive further changes;
			// an entry it put back while the push ran is kept.
			if (n.callbacks.Count > 0) {
			   lock (syncRoot) {
                  // ContainsKey is checked before the indexer because the client may have
                  // unsubscribed meanwhile, and reading a missing key would throw
                  // KeyNotFoundException.
                  foreach (KeyValuePair<string, ClientCallback> c in n.callbacks)
				    if (_clientNotifiers.ContainsKey(c.Key) && _clientNotifiers[c.Key] == c.Value)
					   _clientNotifiers.Remove(c.Key);
			   }
			}
		}
		/// <summary>
		/// Replaces any existing subscription for the same id. Each call builds a new
		/// ClientCallback, and the reference comparison during pruning relies on that to tell a
		/// fresh subscription from the one that failed. A null sets array subscribes to all sets; a
		/// null clientID makes the dictionary throw ArgumentNullException.
		/// </summary>
		public void RepoSubscribeToUpdates(string clientID, IServiceNotificationCallback callback, 
            EntitySetType[] sets)
        {
            lock (syncRoot)
            {
			   ClientCallback cc = new ClientCallback();
			   cc.callback = callback;
			   cc.types = sets;
               if (!_clientNotifiers.ContainsKey(clientID))
                   _clientNotifiers.Add(clientID, cc);
               else _clientNotifiers[clientID] = cc;
            }
        }
        /// <summary>
        /// Unknown ids are ignored. A push already running on an earlier copy of the table can
        /// still deliver one change to the client after this returns.
        /// </summary>
        public void RepoUnsubscribeToUpdates(string clientID)
        {
            lock (syncRoot)
            {
                if (_clientNotifiers.ContainsKey(clientID))
                    _clientNotifiers.Remove(clientID);
            }
		}
		/// <summary>
		/// Serializes ShallowCopy(false, true) of the entity with a DataContractJsonSerializer for
		/// the concrete type chosen by setType, and returns the bytes decoded as UTF-8. If the
		/// entity is not of that type, the as cast yields null and the ShallowCopy call throws.
		/// Inside the push loop that counts as a failed delivery and unsubscribes the client.
		/// </summary>
		private static string GetEntityData(EntitySetType setType, IDbEntity entity)
		{
            MemoryStream ms;
            DataContractJsonSerializer ser;
			// Set types with no case fall through to the null return, which the push loop treats
			// as nothing to send.
			switch (setType) {
				case EntitySetType.Announcement:
					ser = new DataContractJsonSerializer(typeof(Announcement));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as Announcement).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.Application_:
					ser = new DataContractJsonSerializer(typeof(Application_));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as Application_).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.Communication:
					ser = new DataContractJsonSerializer(typeof(Communication));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as Communication).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.CommunicationType:
					ser = new DataContractJsonSerializer(typeof(CommunicationType));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as CommunicationType).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.EventCalendar:
					ser = new DataContractJsonSerializer(typeof(EventCalendar));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as EventCalendar).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.EventCalendarShareCircle:
					ser = new DataContractJsonSerializer(typeof(EventCalendarShareCircle));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as EventCalendarShareCircle).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.EventType:
					ser = new DataContractJsonSerializer(typeof(EventType));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as EventType).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.MemberCallback:
					ser = new DataContractJsonSerializer(typeof(MemberCallback));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as MemberCallback).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.MemberNotification:
					ser = new DataContractJsonSerializer(typeof(MemberNotification));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as MemberNotification).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.MemberNotificationType:
					ser = new DataContractJsonSerializer(typeof(MemberNotificationType));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as MemberNotificationType).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.NotificationTaskSchedule:
					ser = new DataContractJsonSerializer(typeof(NotificationTaskSchedule));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as NotificationTaskSchedule).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.Role:
					ser = new DataContractJsonSerializer(typeof(Role));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as Role).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.ShortMessageAttachment:
					ser = new DataContractJsonSerializer(typeof(ShortMessageAttachment));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as ShortMessageAttachment).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.ShortMessageAudience:
					ser = new DataContractJsonSerializer(typeof(ShortMessageAudience));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as ShortMessageAudience).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.ShortMessage:
					ser = new DataContractJsonSerializer(typeof(ShortMessage));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as ShortMessage).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.ShortMessageType:
					ser = new DataContractJsonSerializer(typeof(ShortMessageType));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as ShortMessageType).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.SignalRHostState:
					ser = new DataContractJsonSerializer(typeof(SignalRHostState));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as SignalRHostState).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.SignalRMessage:
					ser = new DataContractJsonSerializer(typeof(SignalRMessage));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as SignalRMessage).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.UserAppMember:
					ser = new DataContractJsonSerializer(typeof(UserAppMember));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as UserAppMember).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.UserAssociation:
					ser = new DataContractJsonSerializer(typeof(UserAssociation));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as UserAssociation).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.UserAssociationType:
					ser = new DataContractJsonSerializer(typeof(UserAssociationType));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as UserAssociationType).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.UserAssocInvitation:
					ser = new DataContractJsonSerializer(typeof(UserAssocInvitation));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as UserAssocInvitation).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.UserDetail:
					ser = new DataContractJsonSerializer(typeof(UserDetail));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as UserDetail).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.UserGroupAdminRole:
					ser = new DataContractJsonSerializer(typeof(UserGroupAdminRole));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as UserGroupAdminRole).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.UserGroupMember:
					ser = new DataContractJsonSerializer(typeof(UserGroupMember));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as UserGroupMember).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.UserGroup:
					ser = new DataContractJsonSerializer(typeof(UserGroup));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as UserGroup).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.UserGroupType:
					ser = new DataContractJsonSerializer(typeof(UserGroupType));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as UserGroupType).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.UserProfile:
					ser = new DataContractJsonSerializer(typeof(UserProfile));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as UserProfile).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.UserProfileType:
					ser = new DataContractJsonSerializer(typeof(UserProfileType));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as UserProfileType).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.User:
					ser = new DataContractJsonSerializer(typeof(User));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as User).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.UsersInRole:
					ser = new DataContractJsonSerializer(typeof(UsersInRole));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as UsersInRole).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
				case EntitySetType.UsersRoleHistory:
					ser = new DataContractJsonSerializer(typeof(UsersRoleHistory));
                    ms = new MemoryStream();
					ser.WriteObject(ms, (entity as UsersRoleHistory).ShallowCopy(false, true));
					return Encoding.UTF8.GetString(ms.ToArray());
			}
			return null;
		}
		#endregion Entity Event Monitoring

		#region  Repo Initialize
		/// <summary>
		/// Both are no-ops in the base; only subclasses that keep data in files give them behavior.
		/// </summary>
		public virtual void LoadDatabase(string dataPath)
		{}
		public virtual void SaveDatabase(string dataPath)
		{}
		#endregion
		#region Utilities

		/// <summary>
		/// Formats with the invariant culture, so separators and calendar do not follow the thread
		/// culture. tc is only appended as text after a space; dt is not converted, and its Kind is
		/// not checked against the suffix.
		/// </summary>
		public string FormatRepoDateTime(DateTime dt, string tc = "Utc")
		{
            return (dt.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + tc);
		}
		/// <summary>
		/// Walks root.ForwardPath and builds a flat list of display tokens. Consecutive
		/// entity-access steps fold into one token with a dotted label, and a plain column after
		/// them becomes its own token prefixed with the relation path. Each dotted label is then
		/// rewritten through MemberAccessFmt, and the last token is flagged as the end node.
		/// </summary>
		public SortToken[] GetVisualSorterPath(SortToken root)
		{
			// A null root yields an empty array rather than null.
			if (root == null) return (new SortToken[] { });
			List<SortToken> Nodes = new List<SortToken>();
			List<SortToken> TableNodes = new List<SortToken>();
			SortToken tp = null;
			// Accumulates the labels of entity-access steps, each followed by a dot, so a later
			// plain column is labelled with the full relation path before it.
			string relation = "";
			foreach (SortToken n in root.ForwardPath) {
				SortToken nd = n as SortToken;
				// A current-table marker starts a new token with an empty label. Any pending
				// entity chain that was never closed by a column is dropped from Nodes, and the
				// relation prefix is reset.
				if (nd.Node is CurrTableSortBase) {
					tp = new SortToken();
					tp.DisplayLabel = "";
					foreach (SortToken t in TableNodes)
						Nodes.Remove(t);
					TableNodes.Clear();
					Nodes.Add(tp);
					relation = "";
					continue;
				}
				// A plain step that does not follow an entity access is a standalone column, and
				// it ends any open chain token.
				if (!nd.IsEntityAccess && (nd.PrevBy == null || !nd.PrevBy.IsEntityAccess)) {
					SortToken ta = new SortToken();
				   	ta.DisplayLabel = relation + nd.DisplayLabel;
					ta.CurrDir = nd.CurrDir;
					Nodes.Add(ta);
					tp = null;
					TableNodes.Clear();
				} else {
					// The first step of a chain opens a token and records it as pending in
					// TableNodes until a column closes it.
					if (tp == null) {
					   	tp = new SortToken();
					   	tp.DisplayLabel = nd.DisplayLabel;
						Nodes.Add(tp);
						TableNodes.Add(tp);
				   	} else {
						// Directly after the current-table marker the label is replaced rather
						// than appended, so the empty placeholder label does not gain a leading
						// dot.
						if (nd.Node.PrevBy is CurrTableSortBase)
                           tp.DisplayLabel = nd.DisplayLabel;
						else tp.DisplayLabel = tp.DisplayLabel + "." + nd.DisplayLabel;
					}
                    tp.CurrDir = nd.CurrDir;
                    // A column that ends the chain clears TableNodes, so a later table marker no
                    // longer removes this token. Another entity step extends the relation prefix
                    // instead.
                    if (!nd.IsEntityAccess) TableNodes.Clear();
					else relation = relation + nd.DisplayLabel + ".";
				}
			}
			for (int i = 0; i < Nodes.Count; i++) {
				SortToken s = Nodes[i];
				// Split always returns at least one element, so the Length check holds even for an
				// empty label.
				string[] path = s.DisplayLabel.Split(new char[] { '.' });
				if (path.Length > 0){
					string nt = path[path.Length - 1];
					// Wraps from the innermost segment outward. For the label A.B.C, nt starts as
					// C, then becomes Format(fmt, B, C), then Format(fmt, A, that result).
					for (int j = 0; j < path.Length - 1; j++)
						nt = string.Format(Resources.StringResources.MemberAccessFmt,
							path[path.Length-2 - j], nt);
					s.DisplayLabel = nt;
				}
				// Only the final token in the list is marked as the end node.
				if (i == (Nodes.Count - 1))
					s.IsEndNode = true;
			}
			return (Nodes.ToArray());
		}
		#endregion Utilities
    }
}
