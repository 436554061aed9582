/*
 * Exposes localized text for the query parsers and paging code as static read-only string
 * properties, each backed by a fixed lookup key. Every getter calls
 * GarreLix.RDBTextUtils.GetString with its key and a fallback string, and nothing is stored in
 * this class, so each read repeats the lookup. The properties fall into groups: general hints and
 * messages, one set per comparison or logical parser, string and set predicates, sort words,
 * paging parsers, quote marks and range phrasing. There is no shared state and no required order
 * of calls.
 */
using GarreLix;
namespace GarreLix.RDB.Data.MembershipPlus.Resources {
  /// <summary>
  /// All members are static, so callers read them as StringResources.Name and never need an
  /// instance.
  /// </summary>
  public class StringResources {
    /// <summary>
    /// Each getter passes two arguments: a key string, and a fallback of the form "?[[Name]]" that
    /// repeats the property's own name. A renamed property keeps its old fallback text until that
    /// literal is edited too.
    /// </summary>
    public static string HintQ{get{return(GarreLix.RDBTextUtils.GetString("b31ebfb339eabbd10efdad36545cc16d", "?[[HintQ]]"));}}
		public static string MillisecValHint{get{return(GarreLix.RDBTextUtils.GetString("e7d3bf30dc00decd02cfcd8ce3d7e266", "?[[MillisecValHint]]"));}}
		public static string StrValHint{get{return(GarreLix.RDBTextUtils.GetString("9192034d2c1e4aaf2365c2b2bac4a708", "?[[StrValHint]]"));}}
		/// <summary>
		/// ValueOutRange is a general message that sits beside the hints rather than in any parser
		/// group.
		/// </summary>
		public static string ValueOutRange{get{return(GarreLix.RDBTextUtils.GetString("2633db8d2221682804b90e3870805b14", "?[[ValueOutRange]]"));}}
		public static string NumValHint{get{return(GarreLix.RDBTextUtils.GetString("61d0d05d4073b68620a8999676779029", "?[[NumValHint]]"));}}
		// Common frame work error messages/hints/designmessages
		public static string Table{get{return(GarreLix.RDBTextUtils.GetString("51c45b795d5d18a3e4e0c37e8b20a141", "?[[Table]]"));}}
		/// <summary>
		/// Table and View are bare words grouped with the framework messages. They are looked up
		/// the same way as any other entry.
		/// </summary>
		public static string View{get{return(GarreLix.RDBTextUtils.GetString("4351cfebe4b61d8aa5efa1d020710005", "?[[View]]"));}}
		/// <summary>
		/// Properties whose names end in Fmt, such as InvalidListInfoFmt, hold text that callers
		/// are expected to fill in. The placeholders live in the looked-up text, not in this class.
		/// </summary>
		public static string InvalidListInfoFmt{get{return(GarreLix.RDBTextUtils.GetString("747688e11d499e5eb77c0e6163794865", "?[[InvalidListInfoFmt]]"));}}
		public static string Warning{get{return(GarreLix.RDBTextUtils.GetString("0eaadb4fcb48a0a0ed7bc9868be9fbaa", "?[[Warning]]"));}}
		// queryparsers EqualsParser:
		public static string EqFmt{get{return(GarreLix.RDBTextUtils.GetString("9d06adab042af800c13736b90f2fc603", "?[[EqFmt]]"));}}
		public static string EqBrf{get{return(GarreLix.RDBTextUtils.GetString("df22f17124884fc51f1ac69d610096ac", "?[[EqBrf]]"));}}
		public static string EqOpr{get{return(GarreLix.RDBTextUtils.GetString("3afbcd0d6d3e9380a70a90392259c23a", "?[[EqOpr]]"));}}
		// AndParser
		public static string AndFmt{get{return(GarreLix.RDBTextUtils.GetString("96eb0fb149ef8f563b255de7f0440e56", "?[[AndFmt]]"));}}
		/// <summary>
		/// The AndParser group holds both AndBrf and AndOpr and also OrBrf and OrOpr. Only OrFmt
		/// sits under the OrParser heading.
		/// </summary>
		public static string AndBrf{get{return(GarreLix.RDBTextUtils.GetString("0cc175b9c0f1b6a831c399e269772661", "?[[AndBrf]]"));}}
		/// <summary>
		/// The keys for OrBrf and OrOpr differ only in their final character. Any edit to either
		/// literal must keep the two keys distinct, or both properties return the same text.
		/// </summary>
		public static string OrBrf{get{return(GarreLix.RDBTextUtils.GetString("e81c4e4f2b7b93b481e13a8553c2ae1b", "?[[OrBrf]]"));}}
		public static string AndOpr{get{return(GarreLix.RDBTextUtils.GetString("be5d5d37542d75f93a87094459f76678", "?[[AndOpr]]"));}}
		public static string OrOpr{get{return(GarreLix.RDBTextUtils.GetString("e81c4e4f2b7b93b481e13a8553c2ae1c", "?[[OrOpr]]"));}}
		// OrParser
		public static string OrFmt{get{return(GarreLix.RDBTextUtils.GetString("827109118f56a978ef0b3cfc9e1a28ed", "?[[OrFmt]]"));}}
		// GTParser
		public static string GtFmt{get{return(GarreLix.RDBTextUtils.GetString("ebc12fbbbbb09ae63c51a6c17b2195a8", "?[[GtFmt]]"));}}
		/// <summary>
		/// GtOpr and GtBrf complete the GTParser trio that begins with GtFmt.
		/// </summary>
		public static string GtOpr{get{return(GarreLix.RDBTextUtils.GetString("c76d0d9d8e7195f78eae2443f7406994", "?[[GtOpr]]"));}}
		public static string GtBrf{get{return(GarreLix.RDBTextUtils.GetString("cedf8da05466bb54708268b3c694a78f", "?[[GtBrf]]"));}}
		// GEParser
		public static string GtEqBrf{get{return(GarreLix.RDBTextUtils.GetString("0ba64a0dea00947916dfb6a66866e1ca", "?[[GtEqBrf]]"));}}
		/// <summary>
		/// The GEParser entries use the GtEq prefix. The names do not match the parser name
		/// directly.
		/// </summary>
		public static string GtEqFmt{get{return(GarreLix.RDBTextUtils.GetString("11357c52f0b69ffeed921d662a191cfc", "?[[GtEqFmt]]"));}}
		public static string GtEqOpr{get{return(GarreLix.RDBTextUtils.GetString("740878256ccf09fbb903ab9e295068ee", "?[[GtEqOpr]]"));}}
		// LTParser:
		public static string LtFmt{get{return(GarreLix.RDBTextUtils.GetString("28c676db1e03e901aba05a4c79354db4", "?[[LtFmt]]"));}}
		/// <summary>
		/// The LTParser entries mirror the GTParser set with the Lt prefix.
		/// </summary>
		public static string LtOpr{get{return(GarreLix.RDBTextUtils.GetString("bed162337d2d0ba675cc49eba7398102", "?[[LtOpr]]"));}}
		public static string LtBrf{get{return(GarreLix.RDBTextUtils.GetString("d91af6958918af87d6a057c1cdf5b225", "?[[LtBrf]]"));}}
		// LEParser:
		public static string LtEqBrf{get{return(GarreLix.RDBTextUtils.GetString("d9180594744f870aeefb086982e980bb", "?[[LtEqBrf]]"));}}
		/// <summary>
		/// The LEParser entries use the LtEq prefix, in the same way as the GtEq entries above.
		/// </summary>
		public static string LtEqFmt{get{return(GarreLix.RDBTextUtils.GetString("5f30c4f1eff162ebe5d1409f50416fae", "?[[LtEqFmt]]"));}}
		public static string LtEqOpr{get{return(GarreLix.RDBTextUtils.GetString("ffaa1c1194694890dc451c78ad90e4bc", "?[[LtEqOpr]]"));}}
		// IsNotNullParser:
		public static string IsNotNullFmt{get{return(GarreLix.RDBTextUtils.GetString("4b0d66eef4c502ad4c9e3501e44c59f4", "?[[IsNotNullFmt]]"));}}
		/// <summary>
		/// The IsNotNullParser heading covers both the IsNull and the IsNotNull Fmt, Brf and Opr
		/// entries, six properties in all.
		/// </summary>
		public static string IsNullBrf{get{return(GarreLix.RDBTextUtils.GetString("852438d026c018c4307b916406f98c62", "?[[IsNullBrf]]"));}}
		public static string IsNullFmt{get{return(GarreLix.RDBTextUtils.GetString("37dd0997b3a6c038f2d8ed208a2e7584", "?[[IsNullFmt]]"));}}
		public static string IsNotNullBrf{get{return(GarreLix.RDBTextUtils.GetString("b2d4830d3015c9fcf90487dd43edbb47", "?[[IsNotNullBrf]]"));}}
		public static string IsNotNullOpr{get{return(GarreLix.RDBTextUtils.GetString("8b6b02583cbec5745f51eacfd3347388", "?[[IsNotNullOpr]]"));}}
		public static string IsNullOpr{get{return(GarreLix.RDBTextUtils.GetString("5a6aa2bd1487509e878ff01ee7ed557b", "?[[IsNullOpr]]"));}}
		// NotParser
		public static string NotFmt{get{return(GarreLix.RDBTextUtils.GetString("f46c86b3fee2f405d31c664f5c477452", "?[[NotFmt]]"));}}
		/// <summary>
		/// NotOpr and NotBrf pair with NotFmt for NotParser.
		/// </summary>
		public static string NotOpr{get{return(GarreLix.RDBTextUtils.GetString("d529e941509eb9e9b9cfaeae1fe7ca23", "?[[NotOpr]]"));}}
		public static string NotBrf{get{return(GarreLix.RDBTextUtils.GetString("7e6a2afe551e067a75fafacf47a6d981", "?[[NotBrf]]"));}}
		// NotEqualsParser
		public static string NotEqsBrf{get{return(GarreLix.RDBTextUtils.GetString("d4f917633649a3c47c7ab917fa990146", "?[[NotEqsBrf]]"));}}
		public static string NotEqsFmt{get{return(GarreLix.RDBTextUtils.GetString("a2c8b6d7b70689afbf22f1ab0dfe748c", "?[[NotEqsFmt]]"));}}
		public static string NotEqsOpr{get{return(GarreLix.RDBTextUtils.GetString("faafafae0e9beafb77bfe653316d2bad", "?[[NotEqsOpr]]"));}}
		/// <summary>
		/// OpTypeUnkownFmt is listed under the NotEqualsParser heading, but by its name it is not
		/// part of the NotEqs trio. Keep the misspelled name as is, because callers bind to it.
		/// </summary>
		public static string OpTypeUnkownFmt{get{return(GarreLix.RDBTextUtils.GetString("477ca2e5083740cb4280bf04d52cd84b", "?[[OpTypeUnkownFmt]]"));}}
		// StringPredicate
		public static string ContainsBrf{get{return(GarreLix.RDBTextUtils.GetString("4fdeddb85f44ee6ef00c9c40c2c802fe", "?[[ContainsBrf]]"));}}
		public static string EndsWithFmt{get{return(GarreLix.RDBTextUtils.GetString("ada578aab1bbce54540b2d7efb2f8ff8", "?[[EndsWithFmt]]"));}}
		public static string StartsWithBrf{get{return(GarreLix.RDBTextUtils.GetString("627fcdb6cc9a5e16d657ca6cdef0a6bb", "?[[StartsWithBrf]]"));}}
		public static string EndsWithOpr{get{return(GarreLix.RDBTextUtils.GetString("feb972f0513d4da2670631692d44def9", "?[[EndsWithOpr]]"));}}
		public static string StartsWithOpr{get{return(GarreLix.RDBTextUtils.GetString("6f5d40c8e1c57c9b28be0699384bd2b0", "?[[StartsWithOpr]]"));}}
		public static string ContainsFmt{get{return(GarreLix.RDBTextUtils.GetString("764d3f85d2696c7c1ff006976cb8b7ff", "?[[ContainsFmt]]"));}}
		public static string EndsWithBrf{get{return(GarreLix.RDBTextUtils.GetString("b5f3729e5418905ad2b21ce186b1c01d", "?[[EndsWithBrf]]"));}}
		public static string StartsWithFmt{get{return(GarreLix.RDBTextUtils.GetString("9bc1027eb5b47c958832858203e699c6", "?[[StartsWithFmt]]"));}}
		public static string ContainsOpr{get{return(GarreLix.RDBTextUtils.GetString("857af22f119fefbfa24769ed2ad6d5e7", "?[[ContainsOpr]]"));}}
		/// <summary>
		/// Ascending and Descending follow the StringPredicate entries directly and carry no group
		/// comment of their own.
		/// </summary>
		public static string Ascending{get{return(GarreLix.RDBTextUtils.GetString("cf3fb1ff52ea1eed3347ac5401ee7f0c", "?[[Ascending]]"));}}
		public static string Descending{get{return(GarreLix.RDBTextUtils.GetString("e3cf5ac19407b1a62c6fccaff675a53b", "?[[Descending]]"));}}
		// General paging frame work parsers:
		public static string DBNotFoundFmt{get{return(GarreLix.RDBTextUtils.GetString("95fc0622b6db4b889f3a29b353f2fa3c", "?[[DBNotFoundFmt]]"));}}
		/// <summary>
		/// UTCTimeFmt, PageNoFmt, MemberAccessFmt and BraceFmt are format texts for the general
		/// paging parsers, next to DBNotFoundFmt.
		/// </summary>
		public static string UTCTimeFmt{get{return(GarreLix.RDBTextUtils.GetString("e1d62cad8ed05b612a15c4fc34b05eea", "?[[UTCTimeFmt]]"));}}
		public static string PageNoFmt{get{return(GarreLix.RDBTextUtils.GetString("7ebeaf57cc851eee0900c2539ad3c895", "?[[PageNoFmt]]"));}}
		public static string MemberAccessFmt{get{return(GarreLix.RDBTextUtils.GetString("e5789ea83a65d2cab1dda575b1dd7ac1", "?[[MemberAccessFmt]]"));}}
		public static string BraceFmt{get{return(GarreLix.RDBTextUtils.GetString("0ea8ca7fd31a162240cf23b399d401c2", "?[[BraceFmt]]"));}}
		/// <summary>
		/// ForeignObjNullWarning is a warning text kept with the paging entries.
		/// </summary>
		public static string ForeignObjNullWarning{get{return(GarreLix.RDBTextUtils.GetString("a782e8c37ba1ac862f362525b4c00588", "?[[ForeignObjNullWarning]]"));}}
		// InPredicate
		public static string InOpr{get{return(GarreLix.RDBTextUtils.GetString("13b5bfe96f3e2fe411c9f66f4a582adf", "?[[InOpr]]"));}}
		public static string InFmt{get{return(GarreLix.RDBTextUtils.GetString("bd89ac316aa65d9dbf05f248fb1bcee3", "?[[InFmt]]"));}}
		public static string InBrf{get{return(GarreLix.RDBTextUtils.GetString("8eedf3789f874dd28f3c5cae9e9b64b8", "?[[InBrf]]"));}}
		// Match Predicate
		public static string MatchBrf{get{return(GarreLix.RDBTextUtils.GetString("9af51bff2227316b1d0ae0594c156ee8", "?[[MatchBrf]]"));}}
		public static string MatchFmt{get{return(GarreLix.RDBTextUtils.GetString("f1dad285e068e3d282b86156e8f9dc58", "?[[MatchFmt]]"));}}
		public static string MatchOpr{get{return(GarreLix.RDBTextUtils.GetString("e3cc92c14a5e6dd1a7d94b6ff634d7fc", "?[[MatchOpr]]"));}}
		// FTKeywordsParser
		public static string KeywordsOpr{get{return(GarreLix.RDBTextUtils.GetString("feb137505e88f4f62bede98317f2948e", "?[[KeywordsOpr]]"));}}
		public static string KeywordsFmt{get{return(GarreLix.RDBTextUtils.GetString("3ccd86ff08849a18a3d7ebd19b8678c8", "?[[KeywordsFmt]]"));}}
		public static string KeywordsBrf{get{return(GarreLix.RDBTextUtils.GetString("5feb7b201aeba1d783cc8af349f02832", "?[[KeywordsBrf]]"));}}
		public static string RightCurlBrkt{get{return(GarreLix.RDBTextUtils.GetString("276769324a2d5a6a9051f412bf5089e8", "?[[RightCurlBrkt]]"));}}
		// TakeAllParser
		public static string TakeAllFmt{get{return(GarreLix.RDBTextUtils.GetString("61cdc3a805e9b8295244e37b71259ac0", "?[[TakeAllFmt]]"));}}
		/// <summary>
		/// TakeAllParser and FirstParser each follow the Fmt, Opr and Brf pattern.
		/// </summary>
		public static string TakeAllOpr{get{return(GarreLix.RDBTextUtils.GetString("a181a603769c1f98ad927e7367c7aa51", "?[[TakeAllOpr]]"));}}
		public static string TakeAllBrf{get{return(GarreLix.RDBTextUtils.GetString("a2775fb208ca72c35b0b3cfcb15eb974", "?[[TakeAllBrf]]"));}}
		// FirstParser
		public static string FirstFmt{get{return(GarreLix.RDBTextUtils.GetString("c84cdbb49c3110c6a6d5e08b05bf79ec", "?[[FirstFmt]]"));}}
		public static string FirstBrf{get{return(GarreLix.RDBTextUtils.GetString("303231167c0c42c32c03a6692141c3bf", "?[[FirstBrf]]"));}}
		public static string FirstOpr{get{return(GarreLix.RDBTextUtils.GetString("9d7d12e1a7612fb94e571bbf2f10de22", "?[[FirstOpr]]"));}}
		// AtPageParser
		public static string AtPageBrf{get{return(GarreLix.RDBTextUtils.GetString("da5fe65390ec8468fb634623a598e574", "?[[AtPageBrf]]"));}}
		/// <summary>
		/// The AtPageParser group also carries the PageSize Brf and Fmt entries.
		/// </summary>
		public static string AtPageOpr{get{return(GarreLix.RDBTextUtils.GetString("14dce74a354fe7457942ce06d845a623", "?[[AtPageOpr]]"));}}
		public static string PageSizeBrf{get{return(GarreLix.RDBTextUtils.GetString("50a6a71afb4659b37805cb812efb5829", "?[[PageSizeBrf]]"));}}
		public static string PageSizeFmt{get{return(GarreLix.RDBTextUtils.GetString("ca6d8cc153243153f1bcad93f794dd1f", "?[[PageSizeFmt]]"));}}
		public static string AtPageFmt{get{return(GarreLix.RDBTextUtils.GetString("2a18e848e3f6af73d36c361472896eef", "?[[AtPageFmt]]"));}}
		/// <summary>
		/// MillisecRangeSpec and MillisecValOutOfRange follow the page size entries. They go with
		/// MillisecValHint near the top of the class.
		/// </summary>
		public static string MillisecRangeSpec{get{return(GarreLix.RDBTextUtils.GetString("300f07f6bececc3a24e4c478e4b077c1", "?[[MillisecRangeSpec]]"));}}
		public static string MillisecValOutOfRange{get{return(GarreLix.RDBTextUtils.GetString("ab9639b9dbac4c2cbabd7b6684642e94", "?[[MillisecValOutOfRange]]"));}}
		/// <summary>
		/// NumValNumExtHint and StrValNumExtHint extend the NumValHint and StrValHint entries near
		/// the top.
		/// </summary>
		public static string NumValNumExtHint{get{return(GarreLix.RDBTextUtils.GetString("560a7e9b436bc741feaa0005009dc7c1", "?[[NumValNumExtHint]]"));}}
		public static string StrValNumExtHint{get{return(GarreLix.RDBTextUtils.GetString("7ec32d797851869b3ab45e2f70111d91", "?[[StrValNumExtHint]]"));}}
		public static string AddNewListItemFmt{get{return(GarreLix.RDBTextUtils.GetString("5f96b5f0e95a109129276e5eafcc34fb", "?[[AddNewListItemFmt]]"));}}
		/// <summary>
		/// The four quote entries come in A and B variants for each side, listed in mixed order.
		/// </summary>
		public static string RightQuoteB{get{return(GarreLix.RDBTextUtils.GetString("f1e3a97a36fffaf198abc8029710c4ca", "?[[RightQuoteB]]"));}}
		public static string RightQuoteA{get{return(GarreLix.RDBTextUtils.GetString("999474cbbbcd09ec1264a2810ff8db77", "?[[RightQuoteA]]"));}}
		public static string LeftQuoteA{get{return(GarreLix.RDBTextUtils.GetString("32357afd5adb8881f2452999287018d9", "?[[LeftQuoteA]]"));}}
		public static string LeftQuoteB{get{return(GarreLix.RDBTextUtils.GetString("303cbf4e1c967d22d6b655cf00e0975e", "?[[LeftQuoteB]]"));}}

		/// <summary>
		/// The range entries form a grid: four two-letter combinations of E and I. Each combination
		/// has a Range and an OutRange form, and each form has a Word and a Tip version, giving
		/// sixteen properties.
		/// </summary>
		public static string OpRangeEIWord{get{return(GarreLix.RDBTextUtils.GetString("b6a8820538b489c8b7826d936650385c", "?[[OpRangeEIWord]]"));}}
		public static string OpRangeIIWord{get{return(GarreLix.RDBTextUtils.GetString("ae8e01b072aca46f6b0f5e5eeb3bce63", "?[[OpRangeIIWord]]"));}}
		public static string OpRangeEEWord{get{return(GarreLix.RDBTextUtils.GetString("2bc368376d299912d2cf499dcb798d19", "?[[OpRangeEEWord]]"));}}
		public static string OpRangeIEWord{get{return(GarreLix.RDBTextUtils.GetString("1d0fcafc29b6b0451e6082180d84429e", "?[[OpRangeIEWord]]"));}}
		public static string OpOutRangeIIWord{get{return(GarreLix.RDBTextUtils.GetString("369d8a5a6309a21d01a6155107928b9e", "?[[OpOutRangeIIWord]]"));}}
		public static string OpOutRangeEEWord{get{return(GarreLix.RDBTextUtils.GetString("b3a1eb0a61b7e956324352e7ad0ff0e0", "?[[OpOutRangeEEWord]]"));}}
		public static string OpOutRangeEIWord{get{return(GarreLix.RDBTextUtils.GetString("5c162fe2bfae537a76cecdf907754579", "?[[OpOutRangeEIWord]]"));}}
		public static string OpOutRangeIEWord{get{return(GarreLix.RDBTextUtils.GetString("b840a63db42b5ecfc1afc0eb5963fbaf", "?[[OpOutRangeIEWord]]"));}}
		/// <summary>
		/// The Tip versions repeat the same eight Range and OutRange combinations as the Word
		/// versions above, in a different order.
		/// </summary>
		public static string OpOutRangeIETip{get{return(GarreLix.RDBTextUtils.GetString("e4ee75233c6057b5698f143a90563048", "?[[OpOutRangeIETip]]"));}}
		public static string OpRangeIETip{get{return(GarreLix.RDBTextUtils.GetString("4a6a0a78d761fa8988a6df02938e17a2", "?[[OpRangeIETip]]"));}}
		public static string OpOutRangeEITip{get{return(GarreLix.RDBTextUtils.GetString("523c8b33351f5ec9b14a278d8c8457a3", "?[[OpOutRangeEITip]]"));}}
		public static string OpOutRangeIITip{get{return(GarreLix.RDBTextUtils.GetString("9471f7aa65a1203c373e22f0bbd98fc0", "?[[OpOutRangeIITip]]"));}}
		public static string OpOutRangeEETip{get{return(GarreLix.RDBTextUtils.GetString("1c0c2bebefeaea2cce435c102d2a488e", "?[[OpOutRangeEETip]]"));}}
		public static string OpRangeEETip{get{return(GarreLix.RDBTextUtils.GetString("20ccb8ae2879ffc93b28af2db187736c", "?[[OpRangeEETip]]"));}}
		public static string OpRangeIITip{get{return(GarreLix.RDBTextUtils.GetString("3afb00f8fc9a83ff3eb2f0c1278dfe8a", "?[[OpRangeIITip]]"));}}
		public static string OpRangeEITip{get{return(GarreLix.RDBTextUtils.GetString("f95b74262310395fea52f114bd868ff8", "?[[OpRangeEITip]]"));}}

		/// <summary>
		/// Three negated string-operator words pair with the Contains, StartsWith and EndsWith
		/// entries.
		/// </summary>
		public static string OpNotContainWord{get{return(GarreLix.RDBTextUtils.GetString("c3772a57279333a6fffec227ae91c471", "?[[OpNotContainWord]]"));}}
		public static string OpNotStartWithWord{get{return(GarreLix.RDBTextUtils.GetString("9c2c82f8ff1478a227bf9ba4cba9b3d7", "?[[OpNotStartWithWord]]"));}}
		public static string OpNotEndWithWord{get{return(GarreLix.RDBTextUtils.GetString("8d9efbd67f1ac3d0040988653c5803e6", "?[[OpNotEndWithWord]]"));}}

		/// <summary>
		/// QueryValueErrorMsgWord is the last entry and stands alone.
		/// </summary>
		public static string QueryValueErrorMsgWord{get{return(GarreLix.RDBTextUtils.GetString("0e6a4cf6c0776ee20fb231de9b54a556", "?[[QueryValueErrorMsgWord]]"));}}
	}
}
