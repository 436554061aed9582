/*
 * Describes which conditions a filter over Announcement rows can offer. It also turns a filter
 * that reaches through one of the three references into a LINQ expression or into SQL joins. The
 * constructor fills a list of PredicateMap options: one per column, plus a dotted lead entry and
 * an object predicate for each reference. When a dotted lead such as "UserRef." is chosen,
 * GetFilter creates and caches a nested filter for the referenced entity. ChainTrans or
 * SqlChainTrans later descends into the first cached nested filter, checked in the order
 * Application_Ref, UserGroupRef, UserRef. Both translations also build readable text when
 * translatestr is true, and an empty string otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreLix.RDB.Data.MembershipPlus
{
	/// <summary>
	/// Keeps two option lists: the full list, and a reduced one that Options switches to once a
	/// unary operator is involved.
	/// </summary>
	public class AnnouncementFilter: FilterExpr
	{
	
		/// <summary>
		/// Builds a top-level filter (MemberOpts false), so the sub-expression and Not options are
		/// included; both CreateNew overloads go through here.
		/// </summary>
		public AnnouncementFilter()
			:
			this(false)
		{
		}
		
		/// <summary>
		/// Full option list: every column, every reference and, for top-level filters only, "(" and
		/// "!".
		/// </summary>
		private List<PredicateMap> _options ;
	
		/// <summary>
		/// Nested filters for the three references stay null until GetFilter first receives the
		/// matching lead; the translation methods test them in this declaration order.
		/// </summary>
		private Application_Filter __Application_Ref= null;
		private   UserGroupFilter __UserGroupRef= null;
		private   UserFilter __UserRef= null;
		
		protected System.Type EntityType = null;
	
		/// <summary>
		/// GetFilter passes MemberOpts true for a filter reached through a parent's reference. Such
		/// a filter omits the "(" and "!" entries, its _alterOptions stays empty, and the flag is
		/// kept in MemberAccess.
		/// </summary>
		public AnnouncementFilter(bool MemberOpts)
		{
			_options = new List<PredicateMap>();
			EntityType = typeof(Announcement);
			
	
			PredicateMap p;
	
			// Key column, compared as a string but tagged as a GUID with a non-null
			// uniqueidentifier database type.
			StringPredicate pd = new StringPredicate("dbo",//SchemaName
				"Announcements",				//EntityName
				typeof(Announcement),			//EntityType
				typeof(string),					//PredType
				"ID",			//PropName
				"ID",
			false,
			false);
			pd.xType_ = "GUID";
			pd.dbType_ = "UniqueIdentifier NOT NULL";
			pd.Parent_ = this;
			p = new PredicateMap("dbo", "Announcements", "ID", "ID", pd);
			_options.Add(p);
			
			// Dates are treated as DateTimeKind.Utc; CreatedDate is a plain DateTime, while
			// ExpireDate and LastModified below are DateTime?.
			DateTimePredicate pd_153 = new DateTimePredicate("dbo",//SchemaName
				"Announcements",				//EntityName
				typeof(Announcement),			//EntityType
				typeof(DateTime),					//PredType
				"CreatedDate",			//PropName
				"CreatedDate",
			false,
			false,
			DateTimeKind.Utc);
			pd_153.Parent_ = this;
			p = new PredicateMap("dbo", "Announcements", "CreatedDate", "CreatedDate", pd_153);
			_options.Add(p);
			
			// Typed text becomes an int through Int32.Parse: "12" gives 12, while text such as
			// "1.5" or "" makes the parser throw FormatException.
			NumericPredicate pd_154 = new NumericPredicate("dbo",//SchemaName
				"Announcements",				//EntityName
				typeof(Announcement),			//EntityType
				typeof(int),					//PredType
				"DispOrder",			//PropName
				"DispOrder",
			false,
			false, new ValueParser(v => (object) Int32.Parse(v)));
			pd_154.Parent_ = this;
			p = new PredicateMap("dbo", "Announcements", "DispOrder", "DispOrder", pd_154);
			_options.Add(p);
			
			// The pd variable is reused, but each column gets its own new StringPredicate, so
			// earlier PredicateMap entries keep their own instances.
			pd = new StringPredicate("dbo",//SchemaName
				"Announcements",				//EntityName
				typeof(Announcement),			//EntityType
				typeof(string),					//PredType
				"Title",			//PropName
				"Title",
			false,
			false);
			pd.xType_ = "String";
			pd.dbType_ = "NVarChar";
			pd.Parent_ = this;
			p = new PredicateMap("dbo", "Announcements", "Title", "Title", pd);
			_options.Add(p);
			
			// The two nullable date columns pass true for both flags, where CreatedDate passes
			// false.
			DateTimePredicate pd_155 = new DateTimePredicate("dbo",//SchemaName
				"Announcements",				//EntityName
				typeof(Announcement),			//EntityType
				typeof(DateTime?),					//PredType
				"ExpireDate",			//PropName
				"ExpireDate",
			true,
			true,
			DateTimeKind.Utc);
			pd_155.Parent_ = this;
			p = new PredicateMap("dbo", "Announcements", "ExpireDate", "ExpireDate", pd_155);
			_options.Add(p);
			
			DateTimePredicate pd_156 = new DateTimePredicate("dbo",//SchemaName
				"Announcements",				//EntityName
				typeof(Announcement),			//EntityType
				typeof(DateTime?),					//PredType
				"LastModified",			//PropName
				"LastModified",
			true,
			true,
			DateTimeKind.Utc);
			pd_156.Parent_ = this;
			p = new PredicateMap("dbo", "Announcements", "LastModified", "LastModified", pd_156);
			_options.Add(p);
			
			// ApplicationID, CreatedUserID and GroupID are nullable uniqueidentifiers; they are
			// the local keys behind the three reference properties added further down.
			pd = new StringPredicate("dbo",//SchemaName
				"Announcements",				//EntityName
				typeof(Announcement),			//EntityType
				typeof(string),					//PredType
				"ApplicationID",			//PropName
				"ApplicationID",
			true,
			false);
			pd.xType_ = "GUID";
			pd.dbType_ = "UniqueIdentifier NULL";
			pd.Parent_ = this;
			p = new PredicateMap("dbo", "Announcements", "ApplicationID", "ApplicationID", pd);
			_options.Add(p);
			
			pd = new StringPredicate("dbo",//SchemaName
				"Announcements",				//EntityName
				typeof(Announcement),			//EntityType
				typeof(string),					//PredType
				"CreatedUserID",			//PropName
				"CreatedUserID",
			true,
			false);
			pd.xType_ = "GUID";
			pd.dbType_ = "UniqueIdentifier NULL";
			pd.Parent_ = this;
			p = new PredicateMap("dbo", "Announcements", "CreatedUserID", "CreatedUserID", pd);
			_options.Add(p);
			
			pd = new StringPredicate("dbo",//SchemaName
				"Announcements",				//EntityName
				typeof(Announcement),			//EntityType
				typeof(string),					//PredType
				"GroupID",			//PropName
				"GroupID",
			true,
			false);
			pd.xType_ = "GUID";
			pd.dbType_ = "UniqueIdentifier NULL";
			pd.Parent_ = this;
			p = new PredicateMap("dbo", "Announcements", "GroupID", "GroupID", pd);
			_options.Add(p);
			// Member Navigation Property Option
			
			p = new PredicateMap("dbo", "Announcements", "Application_RefDot", "Application_Ref.");
			// Its text "Application_Ref." is a lead that IsParentAccess accepts and that GetFilter
			// answers with a nested Application_Filter; this entry carries no predicate of its
			// own.
			_options.Add(p);
			
			// Links the Application_Ref navigation to the local key ApplicationID, the same column
			// SqlChainTrans uses as CurrKeys_ for the join.
			ObjectPredicate pd_157 = new ObjectPredicate("dbo",//SchemaName
				"Announcements",				//EntityName
				typeof(Announcement),			//EntityType
				typeof(Application_),			//PredType
				"Application_Ref",			//PropName
				"Application_Ref", "ApplicationID", // Local Key
				"ApplicationID",
			true,
			false);
			pd_157.Parent_ = this;
			p = new PredicateMap("dbo", "Announcements", "Application_Ref", "Application_Ref", pd_157);
			_options.Add(p);
			
			// Member Navigation Property Option
			
			p = new PredicateMap("dbo", "Announcements", "UserGroupRefDot", "UserGroupRef.");
			// Same lead-plus-object-predicate pair for UserGroupRef, whose local key is GroupID.
			_options.Add(p);
			
			ObjectPredicate pd_158 = new ObjectPredicate("dbo",//SchemaName
				"Announcements",				//EntityName
				typeof(Announcement),			//EntityType
				typeof(UserGroup),			//PredType
				"UserGroupRef",			//PropName
				"UserGroupRef", "GroupID", // Local Key
				"GroupID",
			true,
			false);
			pd_158.Parent_ = this;
			p = new PredicateMap("dbo", "Announcements", "UserGroupRef", "UserGroupRef", pd_158);
			_options.Add(p);
			
			// Member Navigation Property Option
			
			p = new PredicateMap("dbo", "Announcements", "UserRefDot", "UserRef.");
			// UserRef is keyed by CreatedUserID rather than by a column named after the reference.
			_options.Add(p);
			
			ObjectPredicate pd_159 = new ObjectPredicate("dbo",//SchemaName
				"Announcements",				//EntityName
				typeof(Announcement),			//EntityType
				typeof(User),			//PredType
				"UserRef",			//PropName
				"UserRef", "CreatedUserID", // Local Key
				"CreatedUserID",
			true,
			false);
			pd_159.Parent_ = this;
			p = new PredicateMap("dbo", "Announcements", "UserRef", "UserRef", pd_159);
			_options.Add(p);
			// Grouping and negation are offered only by a top-level filter, never inside a member
			// filter.
			if (!MemberOpts)
			{
                p = new PredicateMap("dbo", "Announcements", "", "(");
                p.Description = "Sub-expression";
                _options.Add(p);
			}
			if (!MemberOpts)
			{
                p = new PredicateMap("dbo", "Announcements", "", "!");
                p.Description = "Not";
                _options.Add(p);
			}
            // Reduced list returned by Options once a unary operator applies: it holds only "("
            // for a top-level filter and is empty for a member filter.
            _alterOptions = new List<PredicateMap>();
			if (!MemberOpts)
			{
                p = new PredicateMap("dbo", "Announcements", "", "(");
                p.Description = "Sub-expression";
                _alterOptions.Add(p);
			}

            MemberAccess = MemberOpts;
		}
      
     /// <summary>
     /// Wrappers over the nested-filter fields; GetFilter assigns them lazily and the translation
     /// methods read them.
     /// </summary>
     protected Application_Filter _Application_Ref {get {return __Application_Ref;} set {__Application_Ref = value;}}
     protected UserGroupFilter _UserGroupRef {get {return __UserGroupRef;} set {__UserGroupRef = value;}}
     protected UserFilter _UserRef {get {return __UserRef;} set {__UserRef = value;}}
	

		 /// <summary>
		 /// The copy carries over only EOF. It starts with no nested filters and, through the
		 /// parameterless constructor, gets the top-level option set even when this instance is a
		 /// member filter.
		 /// </summary>
		 public override IExpressionNode CreateNew()
		 {
		     return new AnnouncementFilter() {EOF = EOF};
		 }

		 /// <summary>
		 /// Like CreateNew(), but also sets IsHost from the argument.
		 /// </summary>
		 public override FilterExpr CreateNew(bool host)
		 {
		     return new AnnouncementFilter() {IsHost = host, EOF = EOF};
		 }

		 public override List<PredicateMap> Options
		   {
              get {
		            // With a child unary operator, or with an operator on this node when it is not
		            // a group, the caller gets _alterOptions; otherwise it gets the full column
		            // and reference list.
		            if(childUop != null || ((Uop != null) && !IsGroup))
		                return  _alterOptions ;
		            else
				        return _options;
              }
		   }


		    /// <summary>
		    /// True for exactly the three dotted leads GetFilter handles; any other string,
		    /// including plain column names, gives false.
		    /// </summary>
		    public override bool IsParentAccess(string Lead)
		    {
		      return (Lead == "Application_Ref." ||
		      Lead == "UserGroupRef." ||
		      Lead == "UserRef.")
		       ;
		    }

            /// <summary>
            /// Returns the cached nested filter for a dotted lead, creating it on first use with
            /// MemberOpts true and OutterExpr pointing back here. Repeated calls return the same
            /// instance, so later conditions build on it. Unknown leads give null.
            /// </summary>
            public override IExpressionNode GetFilter(string Lead)
		    {                 
				switch (Lead)
				{
					case "Application_Ref.":
					{
                       if (this._Application_Ref == null)
                       {
                       		_Application_Ref = new Application_Filter(true);
                            _Application_Ref.OutterExpr = this;
                       }
						return _Application_Ref;
					}
					case "UserGroupRef.":
					{
                       if (this._UserGroupRef == null)
                       {
                       		_UserGroupRef = new UserGroupFilter(true);
                            _UserGroupRef.OutterExpr = this;
                       }
						return _UserGroupRef;
					}
					case "UserRef.":
					{
                       if (this._UserRef == null)
                       {
                       		_UserRef = new UserFilter(true);
                            _UserRef.OutterExpr = this;
                       }
						return _UserRef;
					}
				}
				return null;
		    }


        /// <summary>
        /// d is the expression for the current Announcement; p, when non-null, is moved into the
        /// chosen reference alongside it. Only the first non-null nested filter is translated, and
        /// when there is none the base class handles the node.
        /// </summary>
        public override System.Linq.Expressions.Expression  ChainTrans(System.Linq.Expressions.Expression d, System.Linq.Expressions.Expression p, bool translatestr, out string strexpr)
		{
		   System.Linq.Expressions.Expression op;
		   System.Linq.Expressions.BinaryExpression chain;
		   if (_Application_Ref != null)
		   {	if (p != null) p = System.Linq.Expressions.Expression.PropertyOrField(p, "Application_Ref");	
			   // AndAlso short-circuits, so the nested condition runs only when d.Application_Ref
			   // is not null. Without this test, evaluating in memory against an Announcement that
			   // lacks the reference would throw NullReferenceException.
			   chain = System.Linq.Expressions.Expression.NotEqual(System.Linq.Expressions.Expression.PropertyOrField(d, "Application_Ref"),System.Linq.Expressions.Expression.Constant(null));
			   op = _Application_Ref.Output(System.Linq.Expressions.Expression.PropertyOrField(d, "Application_Ref"), p, translatestr, out strexpr);
			   // The nested text is wrapped with MemberAccessFmt and the translated reference
			   // name; when translatestr is false, strexpr is set to empty.
			   strexpr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt,LexicContext.TranslateResource("Application_Ref"),strexpr) : "";
			   return System.Linq.Expressions.Expression.AndAlso(chain, op);
			} else
		   if (_UserGroupRef != null)
		   {	if (p != null) p = System.Linq.Expressions.Expression.PropertyOrField(p, "UserGroupRef");	
			   // Same null guard and nesting for UserGroupRef.
			   chain = System.Linq.Expressions.Expression.NotEqual(System.Linq.Expressions.Expression.PropertyOrField(d, "UserGroupRef"),System.Linq.Expressions.Expression.Constant(null));
			   op = _UserGroupRef.Output(System.Linq.Expressions.Expression.PropertyOrField(d, "UserGroupRef"), p, translatestr, out strexpr);
			   strexpr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt,LexicContext.TranslateResource("UserGroupRef"),strexpr) : "";
			   return System.Linq.Expressions.Expression.AndAlso(chain, op);
			} else
		   if (_UserRef != null)
		   {	if (p != null) p = System.Linq.Expressions.Expression.PropertyOrField(p, "UserRef");	
			   // Same null guard and nesting for UserRef.
			   chain = System.Linq.Expressions.Expression.NotEqual(System.Linq.Expressions.Expression.PropertyOrField(d, "UserRef"),System.Linq.Expressions.Expression.Constant(null));
			   op = _UserRef.Output(System.Linq.Expressions.Expression.PropertyOrField(d, "UserRef"), p, translatestr, out strexpr);
			   strexpr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt,LexicContext.TranslateResource("UserRef"),strexpr) : "";
			   return System.Linq.Expressions.Expression.AndAlso(chain, op);
			} else
             return base.ChainTrans(d, p, translatestr, out strexpr);
		}
		
	
        /// <summary>
        /// Builds SQL instead of LINQ, choosing the first non-null nested filter in the same order
        /// as ChainTrans. It ensures a SetRefInfo join node from Announcements to the referenced
        /// table exists at the current position and makes that node current while the nested filter
        /// emits SQL. It then restores the previous position.
        /// </summary>
        public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
		{
           AnnouncementRepoBase repo;
		   Announcement theEntity = entity as Announcement;
		   if (_Application_Ref != null)
		   {   joins.UniqueRequired = false;
		       // The Announcement repository both loads missing references and is stored as the
		       // join node's SetRef.
		       repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateAnnouncementRepo();
               if (theEntity != null)
               { 
               // When an entity is supplied with a foreign key set but its reference not loaded,
               // the reference is loaded so the nested filter receives an actual object; a null
               // key leaves the reference null.
               if (theEntity.ApplicationID != null && theEntity.Application_Ref == null)
                 theEntity.Application_Ref = repo.LoadUpperApplication_Ref(cntx,theEntity);
               }
    	   	   SetRefInfo  newref = null;
    	   	   SetRefInfo currentjoins;
	   	       
	   	       string psrstr;
		       // With no current join node, the node hangs off the roots; otherwise it hangs off
		       // the current node's children. Nodes are looked up by MemberRef and reused, keeping
		       // one node per reference, since SingleOrDefault would throw if two matched.
		       if (joins.CurrentRef == null)
		       {
                  newref = joins.RefRoots.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
                  if (newref == null)
                  {
                      newref = new SetRefInfo();
                      newref.JointSetPath_ = rspecs.mapSchema("dbo");
                      newref.JointSetName_ = "Applications";
                      // Join condition: Applications.ID equals Announcements.ApplicationID, with
                      // both schema paths mapped through rspecs.
                      newref.JointKeys_ = new []{"ID"};
                      newref.CurrSetPath_ = rspecs.mapSchema("dbo");
                      newref.CurrSetName_ = "Announcements";
                      newref.CurrKeys_ = new []{"ApplicationID"};
                  	  newref.MemberRef = "_Application_Ref_";
                      joins.RefRoots.Add(newref);
                  }
		       } else
		       {
                  newref = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_Application_Ref_").SingleOrDefault();
                  if (newref == null)
                  {
                      newref = new SetRefInfo();
                      newref.JointSetPath_ = rspecs.mapSchema("dbo");
                      newref.JointSetName_ = "Applications";
                      newref.JointKeys_ = new []{"ID"};
                      newref.CurrSetPath_ = rspecs.mapSchema("dbo");
                      newref.CurrSetName_ = "Announcements";
                      newref.CurrKeys_ = new []{"ApplicationID"};
                      newref.MemberRef = "_Application_Ref_";
                      joins.CurrentRef.ChildRefs.Add(newref);
                      // Only child nodes get a ParentRef; root nodes keep it null.
                      newref.ParentRef = joins.CurrentRef;
                  }
		       }
	  		   // The previous position is saved and restored after the nested call, so that later
	  		   // sibling references attach at this level rather than beneath this reference.
	  		   currentjoins = joins.CurrentRef;
		       joins.CurrentRef = newref;
               newref.SetRef = repo;
               // Columns emitted by the nested filter are qualified with this node's path, joined
               // with "_", followed by a dot.
               sqlexpr.CurrentPath = newref.GetRefPath("_") + ".";
               sqlexpr.PathAppended = true;
               // The nested filter receives the loaded reference as its entity, or null when no
               // Announcement was supplied.
               _Application_Ref.ToSql(cntx, rspecs, sqlexpr,  joins, theEntity != null ? theEntity.Application_Ref : null, translatestr, out psrstr);
			   expr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt,LexicContext.TranslateResource("Application_Ref"),psrstr) : "";
               joins.CurrentRef = currentjoins;
		   } else
		   if (_UserGroupRef != null)
		   {   joins.UniqueRequired = false;
		       repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateAnnouncementRepo();
               if (theEntity != null)
               { 
               // GroupID is the key tested here, as it is the local key of UserGroupRef.
               if (theEntity.GroupID != null && theEntity.UserGroupRef == null)
                 theEntity.UserGroupRef = repo.LoadUpperUserGroupRef(cntx,theEntity);
               }
    	   	   SetRefInfo  newref = null;
    	   	   SetRefInfo currentjoins;
	   	       
	   	       string psrstr;
		       if (joins.CurrentRef == null)
		       {
                  newref = joins.RefRoots.Where(d => d.MemberRef == "_UserGroupRef_").SingleOrDefault();
                  if (newref == null)
                  {
                      newref = new SetRefInfo();
                      newref.JointSetPath_ = rspecs.mapSchema("dbo");
                      newref.JointSetName_ = "UserGroups";
                      newref.JointKeys_ = new []{"ID"};
                      newref.CurrSetPath_ = rspecs.mapSchema("dbo");
                      newref.CurrSetName_ = "Announcements";
                      newref.CurrKeys_ = new []{"GroupID"};
                  	  newref.MemberRef = "_UserGroupRef_";
                      joins.RefRoots.Add(newref);
                  }
		       } else
		       {
                  newref = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserGroupRef_").SingleOrDefault();
                  if (newref == null)
                  {
                      newref = new SetRefInfo();
                      newref.JointSetPath_ = rspecs.mapSchema("dbo");
                      newref.JointSetName_ = "UserGroups";
                      newref.JointKeys_ = new []{"ID"};
                      newref.CurrSetPath_ = rspecs.mapSchema("dbo");
                      newref.CurrSetName_ = "Announcements";
                      newref.CurrKeys_ = new []{"GroupID"};
                      newref.MemberRef = "_UserGroupRef_";
                      joins.CurrentRef.ChildRefs.Add(newref);
                      newref.ParentRef = joins.CurrentRef;
                  }
		       }
	  		   currentjoins = joins.CurrentRef;
		       joins.CurrentRef = newref;
               newref.SetRef = repo;
               sqlexpr.CurrentPath = newref.GetRefPath("_") + ".";
               sqlexpr.PathAppended = true;
               _UserGroupRef.ToSql(cntx, rspecs, sqlexpr,  joins, theEntity != null ? theEntity.UserGroupRef : null, translatestr, out psrstr);
			   expr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt,LexicContext.TranslateResource("UserGroupRef"),psrstr) : "";
               joins.CurrentRef = currentjoins;
		   } else
		   if (_UserRef != null)
		   {   joins.UniqueRequired = false;
		       repo = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateAnnouncementRepo();
               if (theEntity != null)
               { 
               // CreatedUserID is the key tested here, as it is the local key of UserRef.
               if (theEntity.CreatedUserID != null && theEntity.UserRef == null)
                 theEntity.UserRef = repo.LoadUpperUserRef(cntx,theEntity);
               }
    	   	   SetRefInfo  newref = null;
    	   	   SetRefInfo currentjoins;
	   	       
	   	       string psrstr;
		       if (joins.CurrentRef == null)
		       {
                  newref = joins.RefRoots.Where(d => d.MemberRef == "_UserRef_").SingleOrDefault();
                  if (newref == null)
                  {
                      newref = new SetRefInfo();
                      newref.JointSetPath_ = rspecs.mapSchema("dbo");
                      newref.JointSetName_ = "Users";
                      newref.JointKeys_ = new []{"ID"};
                      newref.CurrSetPath_ = rspecs.mapSchema("dbo");
                      newref.CurrSetName_ = "Announcements";
                      newref.CurrKeys_ = new []{"CreatedUserID"};
                  	  newref.MemberRef = "_UserRef_";
                      joins.RefRoots.Add(newref);
                  }
		       } else
		       {
                  newref = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_UserRef_").SingleOrDefault();
                  if (newref == null)
                  {
                      newref = new SetRefInfo();
                      newref.JointSetPath_ = rspecs.mapSchema("dbo");
                      newref.JointSetName_ = "Users";
                      newref.JointKeys_ = new []{"ID"};
                      newref.CurrSetPath_ = rspecs.mapSchema("dbo");
                      newref.CurrSetName_ = "Announcements";
                      newref.CurrKeys_ = new []{"CreatedUserID"};
                      newref.MemberRef = "_UserRef_";
                      joins.CurrentRef.ChildRefs.Add(newref);
                      newref.ParentRef = joins.CurrentRef;
                  }
		       }
	  		   currentjoins = joins.CurrentRef;
		       joins.CurrentRef = newref;
               newref.SetRef = repo;
               sqlexpr.CurrentPath = newref.GetRefPath("_") + ".";
               sqlexpr.PathAppended = true;
               _UserRef.ToSql(cntx, rspecs, sqlexpr,  joins, theEntity != null ? theEntity.UserRef : null, translatestr, out psrstr);
			   expr = translatestr ? string.Format(Resources.StringResources.MemberAccessFmt,LexicContext.TranslateResource("UserRef"),psrstr) : "";
               joins.CurrentRef = currentjoins;
		   } else
		    base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
		}




	}
	
}
