/*
 * Provides a query-expression node that captures one free-text keyword term, and a Lucene-backed
 * searcher that turns such a query into a list of record IDs. The parser hands matching and
 * parsing to a StringPredicate and keeps the resulting text as its term. The searcher lazily opens
 * an index under the current index directory, searches the "Description" field and reads each
 * hit's stored "ID" value. Search results are cached per query and paging key. The reader, the
 * searcher, the query parser, the indexerclosed flag and the cache are shared by all three search
 * methods. A directory change or CloseReader empties the cache and forces the next search to
 * reopen the index.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;

using System.Web;
using System.Web.Hosting;


using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Version = Lucene.Net.Util.LuceneVersion;

using GarreLix.RDB.Data.MembershipPlus.Resources;

namespace GarreLix.RDB.Data.MembershipPlus {
	/// <summary>
	/// This parser offers no property or operator options and starts in the Term stage.
	/// </summary>
	public class UserDetailLuceneQueryParser : LuceneQueryParserBase {
		private string _termExpr;
		public UserDetailLuceneQueryParser () { State = LuceneQueryParserBase.Stage.Term; }
		public override string [] PropertyOpts { get { return new string [0]; } }
		public override string [] OpOpts { get { return new string [0]; } }

		protected override bool IsNotEmpty { get { return (!string.IsNullOrEmpty (TermExpr)); } }
		protected override List<string> SelectedProperties {
		 get { return null;  }
		}

		protected string TermExpr { get { return _termExpr; } set { _termExpr = value; } }
		/// <summary>
		/// The copy takes SpaceTrigger and LoadOptionsAsync but not TermExpr, so a new node starts
		/// out empty.
		/// </summary>
		public override IExpressionNode CreateNew () {

		 var abc = new UserDetailLuceneQueryParser () { SpaceTrigger = SpaceTrigger, LoadOptionsAsync = LoadOptionsAsync };
		 return abc; 
		}

		/// <summary>
		/// Matching is handed to a StringPredicate in the Value state, and that predicate's
		/// MatchState is copied back whether or not the match succeeds.
		/// </summary>
		protected override bool MatchKeywordExpr (int pos, string TokenStr, out List<TextToken> Hits, out string Hints) {
			Hits = new List<TextToken> ();
			Hints = "";
			var kpred = new StringPredicate () { State = TextToken.Kind.Value };
			bool b = kpred.MatchOps (pos, TokenStr, out Hits, out Hints);
			MatchState = kpred.MatchState;
			return b;
		}

		protected override bool ParseKeywordExpr (int pos, string InStr, TextToken NextToken, out int offset,
							  out List<TextToken> Tokens, out int failPos) {
			offset = pos; Tokens = null; failPos = pos;
			// ExitState 100 and Parent_ link the predicate back to this node. On success, the last
			// token is tagged with state 100, which assumes the predicate returned at least one
			// token.
			var kpred = new StringPredicate () { State = TextToken.Kind.Value, ExitState = 100, Parent_ = this };
			if (kpred.ParseExpr (pos, InStr, NextToken, out offset, out Tokens, out failPos)) {
				MatchState = kpred.MatchState;
				TermExpr = kpred.Value;
				SetToken (Tokens [Tokens.Count - 1], this, 100, NextToken);
				return true;
			}
			MatchState = kpred.MatchState;
			return false;
		}

		/// <summary>
		/// Output ignores d, p and translatestr and returns the raw term as a constant.
		/// </summary>
		public override Expression Output (Expression d, Expression p, bool translatestr, out string expr) {
			expr = TermExpr;
			return Expression.Constant (TermExpr);
		}

		public override void ToSql (CallContext cntx, IRepoSpecs rspecs, SqlQueryExpr sqlexpr, SetRefTree joins, Object entity, bool translatestr, out string expr) {
			expr = TermExpr;
			// The term text is appended verbatim to FilterExpr. Joins and entity are not used.
			sqlexpr.FilterExpr.Append (expr);
		}


	} // class UserDetailLuceneQueryParser

	public class UserDetailLuceneSearcher : UserDetailRepoBase.ITextIndexProvider {
		private UserDetailLuceneQueryParser _parser = new UserDetailLuceneQueryParser ();
		/// <summary>
		/// The setter casts with "as", so a parser of any other type leaves _parser null.
		/// </summary>
		public DataParserBase Parser { get { return _parser; } set {
				_parser = value as UserDetailLuceneQueryParser;
			} }
		private string _currdir = null;
		
		
		/// <summary>
		/// Until a value is set, the path defaults to App_Data/MembershipPlus/Indices under the
		/// application's physical path.
		/// </summary>
		public string CurrIndexDir { get {
				if (_currdir == null) {
					var seprtr = Path.DirectorySeparatorChar;
					_currdir = Path.Combine (HostingEnvironment.ApplicationPhysicalPath, "App_Data" + seprtr + "MembershipPlus" + seprtr + "Indices");
				}
				return _currdir;
		 } set {
				if (value != _currdir) {
					// index dir changed
					_currdir = value;
					// The reader is disposed here only when the new directory is null or lacks the
					// subdirectory. Otherwise the flag set on the next line makes SetupIndexer
					// dispose it and reopen from the new path.
					if (value == null || !System.IO.Directory.Exists (Path.Combine (_currdir, subdir))) {
						if (IReader != null) {
							IReader.Dispose ();
							IReader = null;
							indexerclosed = true;
						}
					}
					// clear buffered index readers.
					indexerclosed = true;
					cache.Clear ();
				}
		 } }

		IndexReader IReader = null;
		IndexSearcher searcher = null;
		QueryParser qparser = null;

		private string subdir {
			get {
				return "UserDetails";

		 }
		}

		int? _max_fullindex_items = null;
		/// <summary>
		/// The setting is read once. A missing or unparsable value falls back to 1000 items.
		/// </summary>
		int max_fullindex_items { get {
				if (!_max_fullindex_items.HasValue) {                    
		 if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["MaxFullindexItems"])) {
						 int i;
					if (Int32.TryParse (System.Configuration.ConfigurationManager.AppSettings["MaxFullindexItems"], out i)) 
							_max_fullindex_items = i;
						else _max_fullindex_items = 1000;
					} else _max_fullindex_items = 1000;
				}
				return _max_fullindex_items.Value;
		} }
		bool indexerclosed = true;

		// cached search results:
		Dictionary<string, List<string>> cache = new Dictionary<string, List<string>> ();
		/// <summary>
		/// Results are cached under the raw query text. An empty list is cached too when
		/// SetupIndexer returns false.
		/// </summary>
		public List<string> SearchAll (CallContext cntx, string query) {
			List<string> res;
			if (!cache.TryGetValue (query, out res)) {
				res = new List<string> ();
				if (SetupIndexer (cntx)) {
					Query fquery = qparser.Parse (query);
					TopScoreDocCollector collector = TopScoreDocCollector.Create (max_fullindex_items, true);
					searcher.Search (fquery, collector);
					ScoreDoc [] hits = collector.GetTopDocs ().ScoreDocs;

					for (int i = 0; i < hits.Length; i++) {
						Document doc = searcher.Doc (hits [i].Doc);
						res.Add (doc.Get ("ID"));
					}
				}
				cache.Add (query, res);
			}
			return res;
		}

		public List<string> SearchFirst (CallContext cntx, string query, int number) {
			List<string> res;
			// The "first-" and "block-" prefixes keep these entries apart from SearchAll entries
			// that use the bare query. For example, number 5 with query "x" is stored under
			// "first-5-x".
			string cachename = "first-" + number + "-" + query;
			if (!cache.TryGetValue (cachename, out res)) {
				res = new List<string> ();
				if (SetupIndexer (cntx)) {
					Query fquery = qparser.Parse (query);
					TopScoreDocCollector collector = TopScoreDocCollector.Create (number, true);
					searcher.Search (fquery, collector);
					ScoreDoc [] hits = collector.GetTopDocs ().ScoreDocs;

					for (int i = 0; i < hits.Length; i++) {
						Document doc = searcher.Doc (hits [i].Doc);
						res.Add (doc.Get ("ID"));
					}
				}
				cache.Add (cachename, res);
			}
			return res;
		}

		public List<string> SearchBlock (CallContext cntx, string query, int ipage, int pagesize) {
			// Page 0 comes from SearchAll, so it is capped by max_fullindex_items as well as by
			// pagesize.
			if (ipage == 0) return SearchAll (cntx,query).Take (pagesize).ToList ();

			List<string> res;
			string cachename = "block-" + ipage + "-" + pagesize + "-" + query;
			if (!cache.TryGetValue (cachename, out res)) {
				res = new List<string> ();
				if (SetupIndexer (cntx)) {
					Query fquery = qparser.Parse (query);
					// The collector keeps the top (ipage+1)*pagesize hits, and the loop skips the
					// first ipage*pagesize. For example, ipage 2 with pagesize 10 collects 30 hits
					// and returns hits 20 to 29.
					TopScoreDocCollector collector = TopScoreDocCollector.Create ((ipage + 1) * pagesize, true);
					searcher.Search (fquery, collector);

					ScoreDoc [] hits = collector.GetTopDocs ().ScoreDocs;

					for (int i = 0; i < hits.Length; i++) {
						if (i < ipage * pagesize) continue;
						Document doc = searcher.Doc (hits [i].Doc);
						res.Add (doc.Get ("ID"));
					}
				}
				cache.Add (cachename, res);
			}
			return res;
		}

		public void ClearCache () { cache.Clear (); }
		/// <summary>
		/// Unlike ClearCache, this also releases the reader and sets the flag, so the next search
		/// reopens the index.
		/// </summary>
		public void CloseReader () {
			cache.Clear ();
			if (IReader != null) {
				IReader.Dispose ();
				IReader = null;
			}
			indexerclosed = true;
		}


		/// <summary>
		/// When a reader is open and the flag is clear, this returns true at once. If the directory
		/// exists but the flag is clear while the reader is null, nothing is opened and false is
		/// returned. A missing directory with the flag set throws.
		/// </summary>
		private bool SetupIndexer (CallContext cntx) {
			if (IReader == null || indexerclosed) {
				if (System.IO.Directory.Exists (Path.Combine (CurrIndexDir, subdir))) {
					if (IReader != null) { IReader.Dispose (); IReader = null; }
					if (indexerclosed) {
						try {
							Lucene.Net.Store.Directory directory = FSDirectory.Open (new DirectoryInfo (Path.Combine (CurrIndexDir, subdir)));
							IReader = DirectoryReader.Open (directory);
							searcher = new IndexSearcher (IReader);
							// Query text that names no field is searched against "Description",
							// using StandardAnalyzer.
							qparser = new QueryParser (Version.LUCENE_48, "Description",
												 new StandardAnalyzer (Version.LUCENE_48));

							
							indexerclosed = false;
							return true;
						} catch (Exception e) {
							// The flag stays set, so a later call retries the open. The original
							// error is kept as the inner exception.
							indexerclosed = true;
							throw new Exception ("Failed to load indices ...", e);
						}
					}
					return false;
				} else { // no indexes built.
					if (indexerclosed) throw new Exception ("Search indices have not been built!");					
					indexerclosed = false;
					return false;
				}
			}
			return true;
		}

	} // class UserDetailLuceneSearcher

} // namespace GarreLix.RDB.Data.MembershipPlus
