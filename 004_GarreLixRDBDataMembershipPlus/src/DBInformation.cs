/*
 * Describes a membership database as one serializable data contract. It holds two loaded and
 * persistable flags, a fixed list of nine root entity descriptors and one entity set property per
 * root entity. The root list is built on its first read and then cached, so every later read
 * returns the same array. Each set getter creates an empty set when its field is null, so callers
 * always get an object back without having to create the sets first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace GarreLix.RDB.Data.MembershipPlus
{
    [Serializable]
    [DataContract]
    public class DBInformation
    {
        /// <summary>
        /// Both flags start false and nothing in this class changes them, so only callers or
        /// deserialization set them.
        /// </summary>
        private bool _isDBUserPersistable = false;
        private bool _isDBUserLoaded = false;

        [DataMember]
        public bool IsDBUserPersistable
        {
            get { return _isDBUserPersistable; }
            set { _isDBUserPersistable = value; }
        }

        [DataMember]
        public bool IsDBUserLoaded
        {
            get { return _isDBUserLoaded; }
            set { _isDBUserLoaded = value; }
        }


        /// <summary>
        /// Read-only: the only way to fill the descriptor list is the lazy build in this getter.
        /// </summary>
        [DataMember]
        public RootEntityInfo[] RootEntities
        {
            get
            {
                // A null cache means the list has not been built yet, so it is built now and
                // stored below.
                if(_rootEntities == null)
                {
                    // fKeysInfo is a reusable buffer for one entry's foreign keys. It is copied
                    // into that entry's Fkeys with ToArray() and then cleared before the next
                    // entry.
                    List<RootEntityInfo> rEnts = new List<RootEntityInfo>();
                    List<RootFKInfo> fKeysInfo = new List<RootFKInfo>();
                    RootEntityInfo rEntInfo;


                    // No foreign keys are added before any ToArray() call. Each of the nine
                    // entries therefore gets a zero-length Fkeys array rather than null, and each
                    // is marked TrueRoot. The Clear() calls keep the buffer empty for the next
                    // entry.
                    rEntInfo = new RootEntityInfo(){ EntityName = "Application_", TrueRoot = true, Fkeys = fKeysInfo.ToArray() };fKeysInfo.Clear();
                        rEnts.Add(rEntInfo);
	                    rEntInfo = new RootEntityInfo(){ EntityName = "CommunicationType", TrueRoot = true, Fkeys = fKeysInfo.ToArray() };fKeysInfo.Clear();
                        rEnts.Add(rEntInfo);
	                    rEntInfo = new RootEntityInfo(){ EntityName = "EventType", TrueRoot = true, Fkeys = fKeysInfo.ToArray() };fKeysInfo.Clear();
                        rEnts.Add(rEntInfo);
	                    rEntInfo = new RootEntityInfo(){ EntityName = "MemberNotificationType", TrueRoot = true, Fkeys = fKeysInfo.ToArray() };fKeysInfo.Clear();
                        rEnts.Add(rEntInfo);
	                    rEntInfo = new RootEntityInfo(){ EntityName = "ShortMessageType", TrueRoot = true, Fkeys = fKeysInfo.ToArray() };fKeysInfo.Clear();
                        rEnts.Add(rEntInfo);
	                    rEntInfo = new RootEntityInfo(){ EntityName = "UserAssociationType", TrueRoot = true, Fkeys = fKeysInfo.ToArray() };fKeysInfo.Clear();
                        rEnts.Add(rEntInfo);
	                    rEntInfo = new RootEntityInfo(){ EntityName = "UserGroupType", TrueRoot = true, Fkeys = fKeysInfo.ToArray() };fKeysInfo.Clear();
                        rEnts.Add(rEntInfo);
	                    rEntInfo = new RootEntityInfo(){ EntityName = "UserProfileType", TrueRoot = true, Fkeys = fKeysInfo.ToArray() };fKeysInfo.Clear();
                        rEnts.Add(rEntInfo);
	                    rEntInfo = new RootEntityInfo(){ EntityName = "User", TrueRoot = true, Fkeys = fKeysInfo.ToArray() };fKeysInfo.Clear();
                        rEnts.Add(rEntInfo);


                    // After this line _rootEntities is non-null, so later reads skip the build.
                    // Changes made to an element of the returned array are seen by every later
                    // caller.
                    _rootEntities = rEnts.ToArray();
                }

                return _rootEntities;
            }
        }

        /// <summary>
        /// Cache for RootEntities. It stays null until the first read of that property.
        /// </summary>
        private RootEntityInfo[] _rootEntities = null;


            /// <summary>
            /// Backing fields for the entity sets, one per root entity name listed above. Each
            /// stays null until its property is first read or assigned.
            /// </summary>
            private Application_Set _Application_s = null;
	    	private CommunicationTypeSet _CommunicationTypes = null;
	    	private EventTypeSet _EventTypes = null;
	    	private MemberNotificationTypeSet _MemberNotificationTypes = null;
	    	private ShortMessageTypeSet _ShortMessageTypes = null;
	    	private UserAssociationTypeSet _UserAssociationTypes = null;
	    	private UserGroupTypeSet _UserGroupTypes = null;
	    	private UserProfileTypeSet _UserProfileTypes = null;
	    	private UserSet _Users = null;

            [DataMember]
            public Application_Set Application_s
            {
                get
                {
                    // Lazy creation means this getter never returns null. If null is assigned
                    // through the setter, the next read replaces it with a new empty set, so
                    // earlier contents are not recovered.
                    if(_Application_s == null ) _Application_s = new Application_Set();
                    return _Application_s;
                }
                // The setter stores the given instance as it is, so the caller and this object
                // then share the same set.
                set { _Application_s = value; }
            }
        

            [DataMember]
            public CommunicationTypeSet CommunicationTypes
            {
                get
                {
                    if(_CommunicationTypes == null ) _CommunicationTypes = new CommunicationTypeSet();
                    return _CommunicationTypes;
                }
                set { _CommunicationTypes = value; }
            }
        

            [DataMember]
            public EventTypeSet EventTypes
            {
                get
                {
                    if(_EventTypes == null ) _EventTypes = new EventTypeSet();
                    return _EventTypes;
                }
                set { _EventTypes = value; }
            }
        

            [DataMember]
            public MemberNotificationTypeSet MemberNotificationTypes
            {
                get
                {
                    if(_MemberNotificationTypes == null ) _MemberNotificationTypes = new MemberNotificationTypeSet();
                    return _MemberNotificationTypes;
                }
                set { _MemberNotificationTypes = value; }
            }
        

            [DataMember]
            public ShortMessageTypeSet ShortMessageTypes
            {
                get
                {
                    if(_ShortMessageTypes == null ) _ShortMessageTypes = new ShortMessageTypeSet();
                    return _ShortMessageTypes;
                }
                set { _ShortMessageTypes = value; }
            }
        

            [DataMember]
            public UserAssociationTypeSet UserAssociationTypes
            {
                get
                {
                    if(_UserAssociationTypes == null ) _UserAssociationTypes = new UserAssociationTypeSet();
                    return _UserAssociationTypes;
                }
                set { _UserAssociationTypes = value; }
            }
        

            [DataMember]
            public UserGroupTypeSet UserGroupTypes
            {
                get
                {
                    if(_UserGroupTypes == null ) _UserGroupTypes = new UserGroupTypeSet();
                    return _UserGroupTypes;
                }
                set { _UserGroupTypes = value; }
            }
        

            [DataMember]
            public UserProfileTypeSet UserProfileTypes
            {
                get
                {
                    if(_UserProfileTypes == null ) _UserProfileTypes = new UserProfileTypeSet();
                    return _UserProfileTypes;
                }
                set { _UserProfileTypes = value; }
            }
        

            [DataMember]
            public UserSet Users
            {
                get
                {
                    // Same lazy pattern as the other sets: the first read of Users with no set
                    // assigned creates an empty UserSet and keeps it for later reads.
                    if(_Users == null ) _Users = new UserSet();
                    return _Users;
                }
                set { _Users = value; }
            }
        
    }
}
