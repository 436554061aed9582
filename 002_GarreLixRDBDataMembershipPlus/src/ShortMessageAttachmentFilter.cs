/*
 * Describes which columns and relations of a ShortMessageAttachment a query filter can use, and
 * turns a term that walks into the parent short message into both a LINQ expression and a SQL
 * join. The constructor fills two option lists, and Options chooses between them by the node's
 * operator state. GetFilter hands out a single lazily built ShortMessageFilter for the
 * "ShortMessageRef." lead. Once that child exists, ChainTrans and SqlChainTrans route translation
 * through it; before that, they fall back to the base class.
 */
using System;
using System.Collections.Generic; //List<>
using System.Linq;
using System.Data;
using System.Data.Common; //DbConnection
using System.Linq.Expressions; //Expression
using System.Text.RegularExpressions; //Regex
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus
{
	public class ShortMessageAttachmentFilter: FilterExpr
	{
		/// <summary>
		/// Full option list: one entry per column, then the navigation lead, then the "(" and "!"
		/// entries unless the filter is in member-access mode.
		/// </summary>
		private List<PredicateMap> _options;
		        public ShortMessageAttachmentFilter(): this(false) {}
		/// <summary>
		/// Child filter for the parent message. It stays null until GetFilter is asked for
		/// "ShortMessageRef.", and once it is non-null both translation methods take the join path.
		/// </summary>
		protected ShortMessageFilter _ShortMessageRef { get { return __ShortMessageRef; } set { __ShortMessageRef = value; } }
		private ShortMessageFilter __ShortMessageRef = null;
		protected System.Type EntityType = null;
		
		/// <summary>
		/// When MemberOpts is true, the "(" and "!" entries are left out and the alternate list
		/// stays empty; the flag is also stored in MemberAccess.
		/// </summary>
		public ShortMessageAttachmentFilter(bool MemberOpts)
		{
			_options = new List<PredicateMap>();
			EntityType = typeof(ShortMessageAttachment);
			PredicateMap popt;
			StringPredicate spred =
			new StringPredicate("dbo", "ShortMessageAttachments", typeof(ShortMessageAttachment),
			typeof(string), "ID", "ID", false ,false );
			// Key columns are exposed as GUID strings with a non-null uniqueidentifier database
			// type; Parent_ ties each predicate back to this filter.
			spred.xType_ = "GUID"; spred.dbType_ = "UniqueIdentifier NOT NULL"; spred.Parent_ = this;
			popt = new PredicateMap("dbo", "ShortMessageAttachments", "ID", "ID", spred);
			_options.Add(popt);
			DateTimePredicate dpred =
			new DateTimePredicate("dbo", "ShortMessageAttachments",  typeof(ShortMessageAttachment),
			typeof(DateTime?), "DataLastModified", "DataLastModified", true, true, System.DateTimeKind.Utc);
			
			dpred.Parent_ = this;
			popt = new PredicateMap("dbo", "ShortMessageAttachments", "DataLastModified", "DataLastModified", dpred);
			_options.Add(popt);
			spred =
			new StringPredicate("dbo", "ShortMessageAttachments", typeof(ShortMessageAttachment),
			typeof(string), "DataLink", "DataLink", true ,false );
			spred.xType_ = "String"; spred.dbType_ = "NVarChar"; spred.Parent_ = this;
			popt = new PredicateMap("dbo", "ShortMessageAttachments", "DataLink", "DataLink", spred);
			_options.Add(popt);
			spred =
			new StringPredicate("dbo", "ShortMessageAttachments", typeof(ShortMessageAttachment),
			typeof(string), "DataMimeType", "DataMimeType", true ,false );
			spred.xType_ = "String"; spred.dbType_ = "VarChar"; spred.Parent_ = this;
			popt = new PredicateMap("dbo", "ShortMessageAttachments", "DataMimeType", "DataMimeType", spred);
			_options.Add(popt);
			spred =
			new StringPredicate("dbo", "ShortMessageAttachments", typeof(ShortMessageAttachment),
			typeof(string), "MessageID", "MessageID", false ,false );
			spred.xType_ = "GUID"; spred.dbType_ = "UniqueIdentifier NOT NULL"; spred.Parent_ = this;
			popt = new PredicateMap("dbo", "ShortMessageAttachments", "MessageID", "MessageID", spred);
			_options.Add(popt);
			// A navigation entry carries no predicate: choosing "ShortMessageRef." leads through
			// GetFilter to the parent message filter instead of comparing a value.
			popt = new PredicateMap("dbo", "ShortMessageAttachments", "ShortMessageRefDot", "ShortMessageRef.", null);
			_options.Add(popt);
			
			if( !MemberOpts )
			{
				popt = new PredicateMap("dbo", "ShortMessageAttachments", "", "(", null);
				popt.Description = "Sub-expression";
				_options.Add(popt);
			}
			
			if( !MemberOpts )
			{
				popt = new PredicateMap("dbo", "ShortMessageAttachments", "", "!", null);
				popt.Description = "Not";
				_options.Add(popt);
			}
			// Options returns this list in place of the full one while an operator is pending; it
			// holds only the sub-expression opener, or nothing in member-access mode.
			_alterOptions = new List<PredicateMap>();
			if( !MemberOpts )
			{
				popt = new PredicateMap("dbo", "ShortMessageAttachments", "", "(", null);
				popt.Description = "Sub-expression";
				_alterOptions.Add(popt);
			}
			this.MemberAccess = MemberOpts;
		}

		public override IExpressionNode CreateNew()
		{
			// The copy keeps only the EOF setting and is always built in non-member mode, so it
			// offers "(" and "!".
			return new ShortMessageAttachmentFilter() { EOF = this.EOF };
		}
		
		public override FilterExpr CreateNew(bool host)
		{
			return new ShortMessageAttachmentFilter() { IsHost = host, EOF = this.EOF };
		}
		
		public override List<PredicateMap> Options 
		{
			get
			{
				// A pending operator on the child, or on this node when it is not a group, narrows
				// the choices to the alternate list.
				if( childUop != null || ( this.Uop != null && !IsGroup ) ) return _alterOptions;
				return _options;
			}
		}
		
		public override bool IsParentAccess(string Lead)
		{
			return Lead == "ShortMessageRef.";
		}
		
		public override IExpressionNode GetFilter(string Lead)
		{
			// Repeated calls with the same lead return the same child, so terms added through it
			// gather in one filter; any other lead returns null.
			switch(Lead)
			{
				case "ShortMessageRef.":
				if(_ShortMessageRef == null)
				{
					// Built in member mode, so it offers no grouping or negation of its own;
					// OutterExpr links it back to this filter.
					_ShortMessageRef = new ShortMessageFilter( true );
					_ShortMessageRef.OutterExpr = this;
				}
				return _ShortMessageRef;
				
			}
			return null;
		}

		public override Expression ChainTrans(Expression d, Expression p, bool translatestr, out string strexpr)
		{
			if( _ShortMessageRef != null )
			{
				// Both the parameter and the data expression step into ShortMessageRef, so the
				// child builds its predicate against the parent message object.
				if( p != null ) p = Expression.PropertyOrField(p, "ShortMessageRef");
				string t;
				Expression q = _ShortMessageRef.Output( Expression.PropertyOrField(d, "ShortMessageRef"), p, translatestr, out t );
				// The readable text wraps the child's text with the translated member name; it is
				// empty when translatestr is false.
				strexpr = (translatestr) ? String.Format( Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessageRef"), t ) : "";
				return q;
			}
			return base.ChainTrans(d, p, translatestr, out strexpr);
		}
		
		public override void SqlChainTrans(CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, object entity, bool translatestr, out string expr)
		{
			if( _ShortMessageRef != null )
			{
				joins.UniqueRequired = false;
				// The context must be a MembershipPlusRepoBase; otherwise the as-cast yields null
				// and this call throws.
				ShortMessageAttachmentRepoBase refMan = (cntx.CurrentDBContext as MembershipPlusRepoBase).CreateShortMessageAttachmentRepo();
				ShortMessageAttachment joinEnt = entity as ShortMessageAttachment;
				if( joinEnt != null )
				{
					// When an entity is supplied, its parent message is loaded on demand, so the
					// child's ToSql receives it.
					if( joinEnt.ShortMessageRef == null ) joinEnt.ShortMessageRef = refMan.LoadUpperShortMessageRef(cntx, joinEnt);
				}
				
				
				SetRefInfo setRef;
				// At top level the join hangs off the tree roots; otherwise it hangs under the
				// current reference. Looking it up by MemberRef first lets repeated terms reuse
				// one join.
				if( joins.CurrentRef == null )
				{
					setRef = joins.RefRoots.Where(d => d.MemberRef == "_ShortMessageRef_").SingleOrDefault();
					if( setRef == null )
					{
						// Join condition: ShortMessages.ID equals
						// ShortMessageAttachments.MessageID, with schema names mapped through
						// rspecs.
						setRef = new SetRefInfo()
						{ JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "ShortMessages", JointKeys_ = new string[]{ "ID" }
						, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "ShortMessageAttachments", CurrKeys_ = new string[]{ "MessageID" }
						, MemberRef = "_ShortMessageRef_" };
						joins.RefRoots.Add(setRef);
					}
				}
				else
				{
					setRef = joins.CurrentRef.ChildRefs.Where(d => d.MemberRef == "_ShortMessageRef_").SingleOrDefault();
					if( setRef == null )
					{
						setRef = new SetRefInfo()
						{ JointSetPath_ = rspecs.mapSchema("dbo"), JointSetName_ = "ShortMessages", JointKeys_ = new string[]{ "ID" }
						, CurrSetPath_ = rspecs.mapSchema("dbo"), CurrSetName_ = "ShortMessageAttachments", CurrKeys_ = new string[]{ "MessageID" }
						, MemberRef = "_ShortMessageRef_" };
						joins.CurrentRef.ChildRefs.Add(setRef);
						setRef.ParentRef = joins.CurrentRef;
					}
				}
				// The outer reference is kept and restored after the child is translated; without
				// this, later sibling terms would land under this join.
				SetRefInfo saveRef = joins.CurrentRef;
				
				
				
				joins.CurrentRef = setRef;
				setRef.SetRef = refMan;
				// Column names written by the child are prefixed with this join's path, built with
				// "_" separators and a trailing dot.
				sqlexpr.CurrentPath = setRef.GetRefPath("_")+".";
				sqlexpr.PathAppended = true;
				string t;
				_ShortMessageRef.ToSql( cntx, rspecs, sqlexpr, joins, (joinEnt != null)?joinEnt.ShortMessageRef:null, translatestr, out t );
				expr = (translatestr) ? String.Format( Resources.StringResources.MemberAccessFmt, LexicContext.TranslateResource("ShortMessageRef"), t ) : "";
				joins.CurrentRef = saveRef;
				return;
			}
			// No parent navigation was requested, so the plain column terms go to the base class.
			base.SqlChainTrans(cntx, rspecs, sqlexpr, joins, entity, translatestr, out expr);
		}
		
	} //End of class ShortMessageAttachmentFilter
	
} //End of namespace GarreLix.RDB.Data.MembershipPlus
