using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using GarreLix.RDB.Data;

namespace GarreLix.RDB.Data.MembershipPlus {
    /// <summary>
    /// A stored message record with two [Key] properties, ID and TimeStamp. CacheKey,
    /// DistinctString and IsEntityIdentical use ID, while IsEntityTheSame and SignatureString use
    /// TimeStamp.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SignalRMessage : IDbEntity {
        bool _isPersisted = false;
        bool _startAutoUpdating = false;
        int _updateIndex = -1;
        string _distinctString = null;
        /// <summary>
        /// Public field without DataMember, so its value is not sent.
        /// </summary>
        public bool IsOperationHandled = false; 
        #region public Properties of this class 
        /*
         * IDbEntity interface implmentations 
         */
        public string CacheKey {
          get {
            // Only ID goes into the key, so an unsaved record with the default ID 0 gives "0".
            return ID.ToString();
          }
        }

        [DataMember]
        public bool IsPersisted { get { return _isPersisted; } set { _isPersisted = value; } }
        public bool StartAutoUpdating { get { return _startAutoUpdating; } set { _startAutoUpdating = value; } }
        [DataMember]
        public int UpdateIndex { get { return _updateIndex; } set { _updateIndex = value; } }
        public string SignatureString {
          get {
            string s = "";
            s = s + "TimeStamp = " + TimeStamp + "\r\n";
            // Trim drops the trailing line break, so TimeStamp 42 gives "TimeStamp = 42".
            return s.Trim();
          }
        }
        [DataMember]
        public string DistinctString {
          get {
            // Worked out once and cached. Later changes to ID do not refresh it unless the setter
            // is used; ID 7 gives "ID = 7".
            if (_distinctString == null) _distinctString = GetDistinctString();
            return _distinctString;
          }
          set { _distinctString = value; }
        }
        string GetDistinctString() {
          return string.Format("ID = {0}", ID);
        }
        [DataMember]
        public bool IsEntityChanged { get { return _isEntityChanged; } set { _isEntityChanged = value; } }
        [DataMember]
        public bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }
        /*
         * End of IDbEntity interface implmentations 
         */
        #endregion

        #region private data members related to this class
        /*
         * The private data members of SignalRMessage class
         */ 
        bool _isEntityChanged = true;
        bool _isDeleted = false;
        
        long _ID=0;
        byte[] _MesssageData=null;
        long _TimeStamp=0;
        string _ApplicationID=null;

        Application_ _Application_Ref=null;
        /// <summary>
        /// A delegate that is called when reference to the referenced object
        /// is queried.
        /// This property should be used by parties that will transfer the SignalRMessage
        /// object from one place to another across network.
        /// </summary>
        public Func<Application_> DelLoadApplication_Ref = null;
        /// <summary>
        /// A delegate that is always called automatically by referencing object, if it is going 
        /// to be loaded and property is not already loaded before.
        /// </summary>
        public Func<Application_> AutoLoadApplication_Ref = null;
        #endregion

        #region Constructors of this class
        /// <summary>
        /// The default constructor is provided as a requirement of
        /// the database persistance framework.<br/>
        /// Also it is used with the Deserializarion constructor.
        /// </summary>
        public SignalRMessage() { }

        /// <summary>
        /// This constructor is usefull for serialization 
        /// of objects in .NET framework.<br/>
        /// </summary>
        /// <param name="info">A serialization info object</param>
        /// <param name="context">A streaming serialziation context</param>
        public SignalRMessage(SerializationInfo info, StreamingContext context) {
          // Pairs with GetObjectData: reads back the JSON bytes stored under "data" and copies
          // their fields onto this instance.
          DataContractJsonSerializer jSer = new DataContractJsonSerializer(typeof(SignalRMessage));
          MemoryStream ms = new MemoryStream();
          byte[] bytes = (byte[])info.GetValue("data", typeof(byte[]));
          ms.Write(bytes, 0, bytes.Length); ms.Position = 0;
          SignalRMessage obj = jSer.ReadObject(ms) as SignalRMessage;
          // Must be false before MergeChanges, which copies nothing into a target that is already
          // persisted. MergeChanges then takes IsPersisted from the read object.
          IsPersisted = false;
          StartAutoUpdating = false;
          SignalRMessage.MergeChanges(obj, this);
          StartAutoUpdating = true;
        }
        /// <summary>
        /// This method is also used in .NET serialization. <br/>
        /// Don't call it directly.
        /// </summary>
        /// <param name="info">A serialization info object</param>
        /// <param name="context">A streaming serialziation context</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
          DataContractJsonSerializer jSer = new DataContractJsonSerializer(typeof(SignalRMessage));
          MemoryStream ms = new MemoryStream();
          // Writes a ShallowCopy, so delegates and the loaded Application_ reference are not
          // written, and IsEntityChanged is written as false.
          jSer.WriteObject(ms, ShallowCopy());
          info.AddValue("data", ms.ToArray(), typeof(byte[]));
        }
        #endregion

        /*
         * The public Properties of this class are going to be added here.
         */

        
        [Key]
        [DataMember(IsRequired=false)]
        [Editable(false)]
        public long ID {
          get { return _ID; }
          set {
            if (_ID != value) {
              _ID = value;
            }
          }
        }

        [DataMember(IsRequired=true)]
        [Required]
        [Editable(false)]
        public byte[] MesssageData {
          get { return _MesssageData; }
          set {
            // Compares array references, so an equal array held in a different instance still
            // replaces the stored one.
            if (_MesssageData != value) {
              _MesssageData = value;
            }
          }
        }

        [Key]
        [DataMember(IsRequired=true)]
        [Required]
        [Editable(false)]
        public long TimeStamp {
          get { return _TimeStamp; }
          set {
            if (_TimeStamp != value) {
              _TimeStamp = value;
            }
          }
        }

        /// <summary>
        /// <para>The value of a scalar property that gets/sets the reference to a parent Application_ object.</para>
        /// <para>
        /// No description is available in scheme definitions for this property.
        /// </para>
        /// </summary>
        [DataMember(IsRequired=false)]
        [Editable(false)]
        public string ApplicationID {
          get { return _ApplicationID; }
          set {
            if (_ApplicationID != value) {
              _ApplicationID = value;
            }
          }
        }
        /// <summary>
        /// A reference property to load the parent entity based on bond on Application_ property.
        /// <para>
        /// No description is available.
        /// </para>
        /// </summary>
        [DataMember]
        public Application_ Application_Ref {
          get {
            // Returns null whenever ApplicationID is null, even if a reference was assigned.
            if (ApplicationID == null)
              return null;

            // Auto-loads only while nothing is held. A delegate that returns null is called again
            // on the next read.
            if (_Application_Ref == null &&
                AutoLoadApplication_Ref != null)
              _Application_Ref = AutoLoadApplication_Ref();
           
            return _Application_Ref;
          }
          set {
            _Application_Ref = value;
          }
        }
                /// <summary>
        /// This method calls delegates to load referenced property
        /// and assign its value to appropriate data member.
        /// </summary>
        public void LoadApplication_Ref() {
         // Uses DelLoadApplication_Ref, not the auto-load delegate, and does nothing without an
         // ApplicationID or when a reference is already loaded.
         if (ApplicationID == null
              || _Application_Ref != null)
            return;

          if (DelLoadApplication_Ref != null)
            _Application_Ref = DelLoadApplication_Ref();
          return;
        }



        /// <summary>
        /// This method checks to see if two SignalRMessage objects are there for the same record.
        /// </summary>
        public bool IsEntityIdentical(SignalRMessage other) {
            if (other == null)
                return false;
            // Only ID counts; TimeStamp is ignored here.
            if (ID != other.ID)
              return false;

            return true;
        }
        /// <summary>
        /// This method checks to see if two SignalRMessage objects are identical in database.
        /// </summary>
        public bool IsEntityTheSame(SignalRMessage other) {
            if (other == null)
                return false;

            // Only TimeStamp counts; ID is ignored here.
            return  TimeStamp == other.TimeStamp;
        }

        

        
        /// <summary>
        /// <para>
        /// This method merges changes from a source to a destination object.
        /// </para>
        /// </summary>
        public static void MergeChanges(SignalRMessage from, SignalRMessage to) {
            // Leaves a persisted target untouched. Otherwise it copies the stored fields, sharing
            // the same MesssageData array. It leaves the target's cached DistinctString and
            // Application_ reference as they were.
            if (to.IsPersisted)
                return;

            to.IsPersisted = from.IsPersisted;
            to.ID = from.ID;
            to.MesssageData = from.MesssageData;
            to.TimeStamp = from.TimeStamp;
            to.ApplicationID = from.ApplicationID;
        }

        public void UpdateChanges(SignalRMessage newdata) {
          int _diffs = 0;

          IsEntityChanged = (int)_diffs > 0 ? true : false;
        }

        /// <summary>
        /// This is a candidate method to remove. 
        /// </summary>
        public void NormalizeValues() {
          StartAutoUpdating = false;
          // Turns a null payload into an empty array so the required MesssageData is never null
          // after this call.
          if (MesssageData == null) MesssageData = new byte[0];
          StartAutoUpdating = true;
        }
        #region IDbEntity Interface Implementations

        IDbEntity IDbEntity.ShallowCopy(bool preserveState) {
          // The interface path always passes false for allData.
          return ShallowCopy(false, preserveState);
        }
        /// <summary>
        /// Shares the MesssageData array with the copy. It does not copy the delegates or the
        /// loaded Application_ reference. DistinctString is rebuilt from the current ID. Unless
        /// preserveState is true, the copy is marked unchanged.
        /// </summary>
        public SignalRMessage ShallowCopy(bool allData = false, bool preserveState = false) {
          SignalRMessage obj = new SignalRMessage();
         
          obj.StartAutoUpdating = false;
          obj.ID = ID;
          obj.MesssageData = MesssageData;
          obj.TimeStamp = TimeStamp;
          obj.ApplicationID = ApplicationID;

          obj.DistinctString = GetDistinctString();
          obj.IsPersisted = IsPersisted;

          if (preserveState)
            obj.IsEntityChanged = IsEntityChanged;
          else
            obj.IsEntityChanged = false;
          obj.StartAutoUpdating = true;
          return obj;
        }
        #endregion

        public override string ToString() {

          var __builder__ = new System.Text.StringBuilder();

          __builder__.Append("\r\n----===== [[SignalRMessage]] =====----\r\n" + "  ID = " + ID + "\r\n" +
                                    "  MesssageData = " + Utilities.HexDump(MesssageData) + "\r\n" +
                                    "  TimeStamp = " + TimeStamp + "");
          __builder__.Append(" (natural id)");
          __builder__.Append("\r\n" + "  ApplicationID = '" + (ApplicationID == null ? "null" : ApplicationID) + "'" + "\r\n");
          return __builder__.ToString();
        }
    }
}
