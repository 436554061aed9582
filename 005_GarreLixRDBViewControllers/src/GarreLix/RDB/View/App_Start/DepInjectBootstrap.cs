/*
 * Plugs a demo repository family into the membership service and relays each entity change it
 * reports to SignalR clients. RegisterServices assigns the repository and subscribes
 * DataEntityUpdated to its EntityUpdated event, so nothing is relayed until it has run. For each
 * change, the handler checks the clients and peers publication tables from configuration. For each
 * table that enables the entity set, it sends a payload with JSON-serialized entity data to the
 * hub group named after that set. When the DataSourceMonitoring app setting is true, it also sends
 * a shallower summary to every monitor hub client. The config sections and the monitoring flag are
 * read once and then cached in static fields.
 */
using System;
using System.Linq;
using GarreLix.RDB.Data.MembershipPlus;
using Microsoft.AspNet.SignalR;
using GarreLix.RDB.View.SignalRHubs;
using System.Configuration;
using GarreLix.RDB.View.Config;

namespace GarreLix.RDB.View.App_Start
{
    /// <summary>
    /// Encapsulates the Bootstrap class within this application.
    /// </summary>
    public static class DepInjectBootstrap
    {
        #region Private Methods

        #region Setup Singleton Managers
        /// <summary>
        /// Each of these three properties asks GlobalHost.ConnectionManager for a hub context on
        /// every access; nothing is cached in this class. NotificationHub serves the clients table,
        /// DataSyncHub the peers table and MonitorHub the monitoring broadcast.
        /// </summary>
        private static IHubContext NoticeContext { get { return GlobalHost.ConnectionManager.GetHubContext<NotificationHub>(); } }
        private static IHubContext DataSyncContext { get { return GlobalHost.ConnectionManager.GetHubContext<DataSyncHub>(); } }
        private static IHubContext DataMonitorContext { get { return GlobalHost.ConnectionManager.GetHubContext<MonitorHub>(); } }


        #endregion // Setup Singleton Managers 

        #endregion // Private Methods

        /// <summary>
        /// Injects the services into the website.
        /// </summary>
        public static void RegisterServices()
        {
            // Establish repository managers
            MembershipPlusServiceImpl.RepoFamily = new GarreLix.RDB.Data.MembershipPlus.Demo.MembershipPlusRepo();

            // The handler is attached to the repository instance that was just assigned, so the
            // assignment must come first. If RepoFamily is later replaced by other code, the new
            // instance has no subscription from here.
            MembershipPlusServiceImpl.RepoFamily.EntityUpdated += DataEntityUpdated;
        }
        #region Subscription(s), Publication(s)
        /// <summary>
        /// Stays null until ClientsSubConfig is first read, and is then kept for the life of the
        /// process.
        /// </summary>
        private static PublicationConfig _clientsSubConfig = null;
        public static PublicationConfig ClientsSubConfig
        {
            get
            {
                // A null field means either not yet loaded or a missing section. In both cases the
                // section is looked up again, so a missing section costs a configuration lookup on
                // every access.
                if (_clientsSubConfig == null)
                {
                    // The "as" cast gives null when the section is absent or is not a
                    // PublicationConfig, rather than throwing.
                    _clientsSubConfig = ConfigurationManager.GetSection("cud-subscriptions/clients") as PublicationConfig;
                }

                return _clientsSubConfig;
            }
        }

        /// <summary>
        /// Cache for the peers section; it follows the same lazy pattern as _clientsSubConfig.
        /// </summary>
        private static PublicationConfig _peersSubConfig = null;
        public static PublicationConfig PeersSubConfig
        {
            get
            {
                if (_peersSubConfig == null)
                {
                    // This section decides which entity sets are relayed to DataSyncHub,
                    // separately from the clients section.
                    _peersSubConfig = ConfigurationManager.GetSection("cud-subscriptions/peers") as PublicationConfig;
                }

                return _peersSubConfig;
            }
        }
        #endregion // Subscription(s), Publication(s)

        #region Data Source Monitoring Boolean
        /// <summary>
        /// Nullable so that null can mean "not read yet". Once set, the stored true or false is
        /// returned without reading AppSettings again.
        /// </summary>
        private static bool? _dataSourceMonitoring;
        public static bool DataSourceMonitoring
        {
            get
            {
                if (!_dataSourceMonitoring.HasValue)
                {
                    // The value is lower-cased before it is compared, so "True" and "TRUE" both
                    // count as true. Any other text, such as "yes" or "1", gives false, as does an
                    // empty or missing setting.
                    _dataSourceMonitoring = (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["DataSourceMonitoring"]) && ConfigurationManager.AppSettings["DataSourceMonitoring"].ToLower() == "true");
                }

                return _dataSourceMonitoring.Value;
            }
        }
        #endregion // Data Source Monitoring Boolean

        /// <summary>
        /// Event handler for the repository's EntityUpdated. The status argument is treated as bit
        /// flags. The label is chosen from the first bit found in the order Added, Updated,
        /// Deleted. For example, a status with both the Added and Updated bits set is published as
        /// "added". The clients block and the peers block run independently, so one change can
        /// reach both hubs, each with its own GetEntityData call.
        /// </summary>
        private static void DataEntityUpdated(EntitySetType setType, int status, IDbEntity entity)
        {
            // The ContainsKey check comes before the indexer because the indexer would fail for a
            // set that is not listed. Sets that are absent, or mapped to false, are not sent to
            // NotificationHub.
            if (ClientsSubConfig.PublishTable.ContainsKey(setType) && ClientsSubConfig.PublishTable[setType] == true)
            {
                // The group name is the enum member's name; for example, EntitySetType.User gives
                // "User". Only connections in a group with exactly that name receive the message.
                string signal = setType.ToString();

                // Stays null when none of the Added, Updated or Deleted bits is set, and the send
                // below is then skipped.
                dynamic entityContent = null;
                if ((status & (int)EntityOpStatus.Added) != 0)
                {
                    // The key comes from entity.SignatureString. The value is the JSON text from
                    // GetEntityData, which is null for a set it has no case for.
                    entityContent = new { EntitySet = setType.ToString(), EntityKey = entity.SignatureString, EntityOpStatus = "added", EntityValue = GetEntityData(setType, entity) };
                }
                else if ((status & (int)EntityOpStatus.Updated) != 0)
                {
                    entityContent = new { EntitySet = setType.ToString(), EntityKey = entity.SignatureString, EntityOpStatus = "updated", EntityValue = GetEntityData(setType, entity) };
                }
                else if ((status & (int)EntityOpStatus.Deleted) != 0)
                {
                    entityContent = new { EntitySet = setType.ToString(), EntityKey = entity.SignatureString, EntityOpStatus = "deleted", EntityValue = GetEntityData(setType, entity) };
                }

                if (entityContent != null)
                {
                    // Through the dynamic proxy, this calls a client-side function named
                    // entityChanged on every connection in the group.
                    NoticeContext.Clients.Group(signal).entityChanged(entityContent);
                }
            }

            // Mirrors the clients block above. It reads the peers table and sends the same payload
            // shape to DataSyncHub.
            if (PeersSubConfig.PublishTable.ContainsKey(setType) && PeersSubConfig.PublishTable[setType] == true)
            {
                string signal = setType.ToString();

                // As in the clients block, this stays null when none of the three handled bits is
                // set.
                dynamic entityContent = null;
                if ((status & (int)EntityOpStatus.Added) != 0)
                {
                    entityContent = new { EntitySet = setType.ToString(), EntityKey = entity.SignatureString, EntityOpStatus = "added", EntityValue = GetEntityData(setType, entity) };
                }
                else if ((status & (int)EntityOpStatus.Updated) != 0)
                {
                    entityContent = new { EntitySet = setType.ToString(), EntityKey = entity.SignatureString, EntityOpStatus = "updated", EntityValue = GetEntityData(setType, entity) };
                }
                else if ((status & (int)EntityOpStatus.Deleted) != 0)
                {
                    entityContent = new { EntitySet = setType.ToString(), EntityKey = entity.SignatureString, EntityOpStatus = "deleted", EntityValue = GetEntityData(setType, entity) };
                }

                if (entityContent != null)
                {
                    // This group is named after the entity set just as in the clients block, but
                    // it belongs to DataSyncHub, so its members are separate.
                    DataSyncContext.Clients.Group(signal).entityChanged(entityContent);
                }
            }

            // Monitoring does not check either publication table, so when it is on, every reported
            // change is broadcast.
            if (DataSourceMonitoring)
            {
                // The monitor payload is built from this copy rather than from the entity itself.
                // Both its key and its value come from the copy.
                var shallowEntity = entity.ShallowCopy(true);
                // Unlike the published payloads, this one lists every matching flag name through
                // GetStatus, such as "Added|Updated", and uses ToString of the copy instead of
                // JSON.
                var monitorEntity = new
                {
                    EntitySet = setType.ToString(),
                    EntityKey = shallowEntity.SignatureString,
                    EntityOpStatus = GetStatus(status),
                    EntityValue = shallowEntity.ToString()
                };

                // Clients.All reaches every connection on MonitorHub; no group membership is
                // needed.
                DataMonitorContext.Clients.All.entityChanged(monitorEntity);
            }
        }

        /// <summary>
        /// Builds a "|"-separated list of every EntityOpStatus name whose bits overlap the given
        /// status. For example, if status has the Added and Updated bits set, the
        /// result is "Added|Updated". A status of zero gives an empty string. A
        /// member whose value is zero is never listed, because masking with it gives zero.
        /// </summary>
        private static string GetStatus(int status)
        {
            // Starts empty, so the separator test below can tell whether a name has already been
            // added.
            string retval = "";

            // Names are visited in the order Enum.GetNames returns them, and that order sets the
            // order of names in the result.
            foreach (var eos in Enum.GetNames(typeof(EntityOpStatus)))
            {
                // Each name is parsed back to its member so its numeric value can be masked
                // against status.
                var item = Enum.Parse(typeof(EntityOpStatus), eos);

                if ((status & (int)item) != 0)
                {
                    // The "|" separator goes in front of every name except the first. For example,
                    // matching names Added then Updated give "Added", then "Added|Updated".
                    retval += ((retval == "") ? "" : "|") + eos;
                }
            }

            return retval;
        }

        /// <summary>
        /// Serializes the entity to a JSON string using DataContractJsonSerializer with the
        /// concrete type that matches setType. The serializer needs the exact type to apply that
        /// type's data contract. Each case casts entity to that type and serializes
        /// ShallowCopy(false, true) of it rather than the entity itself. It then decodes the
        /// stream's bytes as UTF-8. A set type with no case falls through and returns null.
        /// </summary>
        private static string GetEntityData(EntitySetType setType, IDbEntity entity)
        {
            // Declared once, typed through null casts, and assigned inside whichever case matches.
            var jsonSzr = (null as System.Runtime.Serialization.Json.DataContractJsonSerializer);
            var mstrm = (null as System.IO.MemoryStream);

            switch (setType)
            {
                case EntitySetType.Announcement:
                    // A new serializer is built on every call, for the one type this case handles.
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Announcement));
                    // A fresh stream per call; it is used only as an in-memory buffer for the JSON
                    // bytes.
                    mstrm = new System.IO.MemoryStream();

                    // The cast assumes setType and the runtime type of entity agree. Adding a set
                    // means adding a case that pairs the enum member with its entity type.
                    jsonSzr.WriteObject(mstrm, (entity as Announcement).ShallowCopy(false, true));

                    // ToArray copies just the bytes that were written, and they are decoded as
                    // UTF-8 to give the string that goes into EntityValue.
                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.Application_:
                    // The entity type is Application_ with the trailing underscore, and it pairs
                    // with EntitySetType.Application_.
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Application_));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as Application_).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                // From here on, each case repeats the same three steps—build the serializer, write
                // the copy, decode the bytes—and differs only in the entity type.
                case EntitySetType.Communication:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Communication));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as Communication).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.CommunicationType:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(CommunicationType));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as CommunicationType).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.EventCalendar:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(EventCalendar));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as EventCalendar).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.EventCalendarShareCircle:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(EventCalendarShareCircle));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as EventCalendarShareCircle).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.EventType:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(EventType));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as EventType).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.MemberCallback:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(MemberCallback));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as MemberCallback).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                // MemberNotification and MemberNotificationType are separate cases with separate
                // serializer types. The payload for one never uses the other's contract.
                case EntitySetType.MemberNotification:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(MemberNotification));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as MemberNotification).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.MemberNotificationType:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(MemberNotificationType));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as MemberNotificationType).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.NotificationTaskSchedule:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(NotificationTaskSchedule));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as NotificationTaskSchedule).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.Role:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Role));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as Role).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.ShortMessageAttachment:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ShortMessageAttachment));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as ShortMessageAttachment).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.ShortMessageAudience:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ShortMessageAudience));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as ShortMessageAudience).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.ShortMessage:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ShortMessage));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as ShortMessage).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.ShortMessageType:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(ShortMessageType));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as ShortMessageType).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                // The SignalR-related sets are serialized the same way as the membership entities
                // whenever a publication table enables them.
                case EntitySetType.SignalRHostState:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(SignalRHostState));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as SignalRHostState).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.SignalRMessage:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(SignalRMessage));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as SignalRMessage).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.UserAppMember:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(UserAppMember));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as UserAppMember).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.UserAssociation:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(UserAssociation));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as UserAssociation).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.UserAssociationType:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(UserAssociationType));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as UserAssociationType).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.UserAssocInvitation:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(UserAssocInvitation));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as UserAssocInvitation).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.UserDetail:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(UserDetail));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as UserDetail).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.UserGroupAdminRole:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(UserGroupAdminRole));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as UserGroupAdminRole).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.UserGroupMember:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(UserGroupMember));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as UserGroupMember).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.UserGroup:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(UserGroup));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as UserGroup).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.UserGroupType:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(UserGroupType));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as UserGroupType).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.UserProfile:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(UserProfile));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as UserProfile).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.UserProfileType:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(UserProfileType));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as UserProfileType).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                // EntitySetType.User maps to the User entity type. Its JSON is what clients in the
                // "User" group receive as EntityValue.
                case EntitySetType.User:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(User));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as User).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.UsersInRole:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(UsersInRole));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as UsersInRole).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
                case EntitySetType.UsersRoleHistory:
                    jsonSzr = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(UsersRoleHistory));
                    mstrm = new System.IO.MemoryStream();

                    jsonSzr.WriteObject(mstrm, (entity as UsersRoleHistory).ShallowCopy(false, true));

                    return System.Text.Encoding.UTF8.GetString(mstrm.ToArray());
            }

            // Reached only when setType matches none of the cases above. The caller still sends
            // the payload, with EntityValue set to null.
            return null;
        }
    }
}
